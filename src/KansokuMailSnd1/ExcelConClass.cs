using ClosedXML.Excel;

namespace KansokuMailSnd1
{
	/// <summary>
	/// Reads and writes Excel workbooks. Excel itself is a host program that can't run
	/// here, so the work is handed on to ClosedXML.
	/// </summary>
	public class ExcelConClass
	{
		private XLWorkbook m_book;
		private IXLWorksheet m_sheet;
		private IXLCell m_cell;

		/// <summary>
		/// Opens an existing workbook
		/// </summary>
		/// <param name="path">path of the workbook</param>
		public void OpenExists(string path)
		{
			m_book = new XLWorkbook(path);
		}

		/// <summary>
		/// Selects a sheet
		/// </summary>
		/// <param name="name">sheet name</param>
		public void SelectSheet(string name)
		{
			m_sheet = m_book.Worksheet(name);
		}

		/// <summary>
		/// Selects a cell of the selected sheet
		/// </summary>
		/// <param name="address">cell address, such as "A1"</param>
		public void SelectCell(string address)
		{
			m_cell = m_sheet.Cell(address);
		}

		/// <summary>
		/// Writes into the selected cell
		/// </summary>
		/// <param name="value">value to write</param>
		public void InputExcel(string value)
		{
			m_cell.Value = value;
		}

		/// <summary>
		/// Reads the selected cell as text; a formula is recalculated first
		/// </summary>
		/// <returns>the cell's value as text</returns>
		public string InputExcel()
		{
			return m_cell.GetString();
		}

		/// <summary>
		/// Releases the workbook without saving it
		/// </summary>
		public void Close()
		{
			m_book.Dispose();
			m_book = null;
			m_sheet = null;
			m_cell = null;
		}
	}
}
