/*
 * Shows a modal open or save file dialog with a title, an optional starting folder and one of a
 * fixed set of extension filters, then returns the path the user chose. Both methods map
 * DialogFilterContents to a filter string through the same switch, so a new enum member needs a
 * case in each of them.
 */
using System.Windows.Forms;

namespace Alleza.Tool
{
	/// <summary>
	/// AstFileDialogManager の概要の説明
	/// </summary>
	public class AstFileDialogManager
	{
		/// --------------------------------------------------------------------
		/// <summary>
		///	指定したフィルターのファイルを参照するファイルオープン
		///	ダイアログを表示して開くファイルのパスを返す
		/// </summary>
		/// <param name="title">ダイアログのタイトル</param>
		/// <param name="filter">フィルター</param>
		/// <param name="initialDirectory">初期ディレクトリ</param>
		/// --------------------------------------------------------------------
		public static string GetOpenFileName(string title, DialogFilterContents filter, string initialDirectory)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			
			dlg.Title = title;
			DialogFilterContents contents = filter;

			// Only the listed members set Filter; any other value leaves the dialog's default
			// filter in place.
			switch (contents)
			{
				case DialogFilterContents.AllFile:
					// An empty filter string adds no filter entries, so every file is listed.
					dlg.Filter = "";
					break;
				case DialogFilterContents.MdbFile:
					dlg.Filter = "データファイル(*.mdb)|*.mdb";
					break;
				case DialogFilterContents.CsvFile:
					dlg.Filter = "CSVファイル(*.csv)|*.csv";
					break;
				case DialogFilterContents.ExeFile:
					dlg.Filter = "Exeファイル(*.exe)|*.exe";
					break;
				case DialogFilterContents.LzhFile:
					dlg.Filter = "LZHファイル(*.lzh)|*.lzh";
					break;
				case DialogFilterContents.ZipFile:
					dlg.Filter = "Zipファイル(*.zip)|*.zip";
					break;
			}
			// An empty string keeps the dialog's default starting folder instead of setting one.
			if (initialDirectory != "")
			{
				dlg.InitialDirectory = initialDirectory;
			}
			// The DialogResult is not checked; on cancel FileName keeps its initial empty value,
			// so callers detect a cancel by an empty return.
			dlg.ShowDialog();
			
			return dlg.FileName;
		}

		/// --------------------------------------------------------------------
		/// <summary>
		///	指定したフィルターのファイルを参照するファイル保存
		///	ダイアログを表示して保存するファイルのパスを返す
		/// </summary>
		/// <param name="title">ダイアログのタイトル</param>
		/// <param name="filter">フィルター</param>
		/// <param name="initialDirectory">初期ディレクトリ</param>
		/// --------------------------------------------------------------------
		public static string GetSaveFileName(string title, DialogFilterContents filter, string initialDirectory)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			
			dlg.Title = title;
			DialogFilterContents contents = filter;

			switch (contents)
			{
				case DialogFilterContents.AllFile:
					dlg.Filter = "";
					break;
				case DialogFilterContents.MdbFile:
					dlg.Filter = "データファイル(*.mdb)|*.mdb";
					break;
				case DialogFilterContents.CsvFile:
					dlg.Filter = "CSVファイル(*.csv)|*.csv";
					break;
				case DialogFilterContents.ExeFile:
					dlg.Filter = "Exeファイル(*.exe)|*.exe";
					break;
				case DialogFilterContents.LzhFile:
					dlg.Filter = "LZHファイル(*.lzh)|*.lzh";
					break;
				case DialogFilterContents.ZipFile:
					dlg.Filter = "Zipファイル(*.zip)|*.zip";
					break;
			}
			// As in GetOpenFileName, an empty string keeps the default starting folder.
			if (initialDirectory != "")
			{
				dlg.InitialDirectory = initialDirectory;
			}
			// As with the open dialog, a cancelled dialog returns an empty FileName.
			dlg.ShowDialog();
			
			return dlg.FileName;
		}

		/// --------------------------------------------------------------------
		/// <summary>
		///		ダイアログのフィルター種類
		/// </summary>
		/// <remarks>
		/// 2001/03/19 Ver1.1.0 . ZipFile を追加
		/// </remarks>
		/// --------------------------------------------------------------------
		public enum DialogFilterContents
		{
			/// <summary>
			/// Both switches read these members by name, so reordering them changes no filter.
			/// </summary>
			AllFile,		// すべてのファイルを対象とする
			MdbFile,		// Microsoft Access のデータベースファイル
			CsvFile,		// Microsoft Excel のCSVファイル
			ExeFile,		// Exe ファイル
			LzhFile,		// Lzh ファイル
			ZipFile			// Zip ファイル
		};

	}
}
