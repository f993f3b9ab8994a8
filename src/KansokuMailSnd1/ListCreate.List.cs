using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;

namespace KansokuMailSnd1
{
	/// <summary>
	/// The part of ListCreate that reads the records of the send sheet and draws them as a list.
	/// A record is one row of the send sheet: record 0 is row 1, and its cells run from column A
	/// to the first empty cell, column A holding the record's day.
	/// </summary>
	public partial class ListCreate
	{
		private const int RowHeight = 20;
		private const int ColWidth = 80;

		private ArrayList _records = new ArrayList();	// string[] per record
		private Housekeeping _Housekeeping = new Housekeeping();

		/// <summary>
		/// Keeps the period index, so that the shading keeps its parity across periods.
		/// </summary>
		public void SetKIindex(int kiindex)
		{
			_kiindex = kiindex;
		}

		/// <summary>
		/// Reads the records start (inclusive) to end (exclusive) of the send sheet.
		/// </summary>
		/// <returns>false when the workbook or the sheet can't be read</returns>
		public bool GetList(int start, int end)
		{
			_records.Clear();
			ExcelConClass econ = new ExcelConClass();
			try
			{
				econ.OpenExists(CommonClass.ReportSetName);
				econ.SelectSheet(CommonClass.SendExcelSheetName);
				for (int row = start + 1; row <= end; row++)
				{
					ArrayList cells = new ArrayList();
					for (int col = 1; ; col++)
					{
						econ.SelectCell(ColumnName(col) + row.ToString());
						string text = econ.InputExcel();
						if (text == "")
							break;
						cells.Add(text);
					}
					_records.Add((string[])cells.ToArray(typeof(string)));
				}
				econ.Close();
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Draws the records read by GetList as a list, one row a record.
		/// </summary>
		/// <param name="colcount">columns drawn of each record</param>
		/// <param name="format">number format of the cells that hold a number, such as "0"</param>
		/// <param name="bmparay">bitmap to draw on; null makes a new one sized to the list</param>
		public void CreateList(int colcount, string format, Bitmap bmparay)
		{
			MyMaxCol = colcount;
			MyMaxRow = _records.Count;
			bmp = bmparay;
			if (bmp == null)
				bmp = new Bitmap(Math.Max(1, colcount * ColWidth), Math.Max(1, _records.Count * RowHeight));

			using (Graphics g = Graphics.FromImage(bmp))
			using (Font font = new Font(FontFamily.GenericSansSerif, 9))
			{
				g.Clear(Color.White);
				for (int i = 0; i < _records.Count; i++)
				{
					string[] cells = (string[])_records[i];
					_dayindex = DayOf(cells);
					// Rows of one day share a shade; the shade flips with the parity of the day.
					if ((_dayindex + _kiindex) % 2 == 0)
						g.FillRectangle(Brushes.LightGray, 0, i * RowHeight, colcount * ColWidth, RowHeight);
					for (int col = 0; col < colcount; col++)
					{
						Rectangle rect = new Rectangle(col * ColWidth, i * RowHeight, ColWidth - 1, RowHeight - 1);
						g.DrawRectangle(Pens.Black, rect);
						if (col >= cells.Length)
							continue;
						string text = cells[col];
						double number;
						if (double.TryParse(text, out number))
							text = number.ToString(format);
						g.DrawString(text, font, Brushes.Black, rect);
					}
				}
			}
		}

		/// <summary>
		/// Saves the drawn list as a BMP file.
		/// </summary>
		public void bmpoutPut(string path)
		{
			filepath = path;
			bmp.Save(filepath, ImageFormat.Bmp);
		}

		private void maxPage(int page)
		{
			MyMaxPage = page;
		}

		/// <summary>Day of the first record read</summary>
		private int FirstRecordDay
		{
			get { return (_records.Count == 0) ? 0 : DayOf((string[])_records[0]); }
		}

		/// <summary>Day of the last record read</summary>
		private int LastRecordDay
		{
			get { return (_records.Count == 0) ? 0 : DayOf((string[])_records[_records.Count - 1]); }
		}

		private static int DayOf(string[] cells)
		{
			int day;
			if (cells.Length == 0 || !int.TryParse(cells[0], out day))
				return 0;
			return day;
		}

		private static string ColumnName(int col)
		{
			string name = "";
			for (; col > 0; col = (col - 1) / 26)
				name = (char)('A' + (col - 1) % 26) + name;
			return name;
		}

		/// <summary>
		/// Page bookkeeping of the list: one page a day.
		/// </summary>
		private class Housekeeping
		{
			public int GetMaxPage(int firstday, int lastday)
			{
				return (lastday < firstday) ? 0 : lastday - firstday + 1;
			}
		}
	}
}
