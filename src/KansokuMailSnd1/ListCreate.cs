/*
 * Part of a partial class that stores the year and month a list is built for, plus row, column and
 * page maximums. CreateList hands the value _Housekeeping.GetMaxPage gives for FirstRecordDay and
 * LastRecordDay straight to maxPage.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace KansokuMailSnd1
{
	public partial class ListCreate
	{
														//assemble args
		private int _year=0;							//年
		private int _month=0;							//月

		private string filepath;						//できたリストを保存するファイルパス
    
														//塗りつぶし用データ
		private int _dayindex;							//偶数か奇数かを分けるのに利用する日数
		#region	kouki
		private int _kiindex;							//期を超えても偶数奇数の同一性を見るために

		private ArrayList _cikilist;		//千査の期の配列
		private Bitmap bmp;								//excel download image

		private		int myMaxRow;
		private		int myMaxCol;
		private		int myMaxPage;

		public int MyMaxRow
		{	get{return(myMaxRow);}	set{myMaxRow=value;}	}
		#region 未使用
		public int MyMaxCol
		{
			get{return(myMaxCol);}set{myMaxCol=value;}
		}

		public int MyMaxPage
		{	get{return(myMaxPage);}	set{myMaxPage=value;}	}

		/// <summary>
		/// Sets all three maximums at once, going through their properties.
		/// </summary>
		public void SqlMaxMethod(int row ,int col ,int page)
		{
			MyMaxRow = row;
			MyMaxCol = col;
			MyMaxPage = page;
		}
		#endregion
		#endregion

		/// <summary>
		/// Sets only year and month; both stay 0 until this is called.
		/// </summary>
		public void SetIndex(int year,int month)
		{
			_year = year;
			_month = month;
		}

		public void CreateList()
		{
			maxPage(_Housekeeping.GetMaxPage(FirstRecordDay,LastRecordDay ));
		}

		public ListCreate()
		{
		}
	}
}
