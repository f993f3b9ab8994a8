/*
 * Holds one DaySetClass and one MonthSetClass behind getter properties and setter methods. The
 * constructor creates both, so the getters return objects until a setter replaces them.
 * DaySetClass mirrors DayTable's day number and two sent flags, and MonthSetClass holds a first
 * and a last year. SetMgr derives from CommonClass.
 */
using System.Xml.Serialization;
using System.Windows.Forms;

namespace KansokuMailSnd1
{  
	public class SetMgr : CommonClass 
	{
		#region private menber variables
		private DaySetClass dsc;							//送信管理ファイル
		private MonthSetClass msc;							//期管理ファイル
		#endregion

		#region property
		public DaySetClass getDSC
		{
			get { return dsc; }
		}

		public MonthSetClass getMSC
		{
			get { return msc; }
		}

		public void setDSC(DaySetClass temp)
		{
			dsc = temp;
		}
		public void setMSC(MonthSetClass temp)
		{
			msc = temp;
		}
		#endregion

		//コンストラクタ
		public SetMgr()
		{
			msc = new MonthSetClass();
			dsc = new DaySetClass();
		}
	}

														//期管理ファイルクラス
														//指定した西暦～西暦を期とするファイル
	public class MonthSetClass
	{
		#region private menber variables
		/// <summary>
		/// Both years are stored as given; nothing here checks that firstyear comes before
		/// lastyear.
		/// </summary>
		private int m_firstyear;
		private int m_lastyear;
		#endregion

		#region property
		public int firstyear
		{
			get { return m_firstyear; }
			set { m_firstyear = value; }
		}

		public int lastyear
		{
			get { return m_lastyear; }
			set { m_lastyear = value; }
		}
		#endregion
	}

														//送信管理ファイルクラス
														//送信日をintで記録する　送信が済んだかどうかのフラグ
	public class DaySetClass
	{
		#region private menber variables
		private int m_dayint;
		private bool m_issentonce;
		private bool m_issentevery;
		#endregion

		#region property
		public int dayint
		{
			get { return m_dayint; }
			set { m_dayint = value; }
		}
		public bool issentonce	//once
		{
			get { return m_issentonce; }
			set { m_issentonce = value; }
		}
		public bool issentevery	//一時間毎
		{
			get { return m_issentevery; }
			set { m_issentevery = value; }
		}
		#endregion

		//コンストラクタ
		public DaySetClass()
		{
			// Both flags start false, the same as in DayTable's constructor.
			m_issentonce = false;
			m_issentevery = false;
		}
	}

}
