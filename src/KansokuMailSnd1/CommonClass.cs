/*
 * Holds application-wide settings as static fields. Constructing an instance fills in the name and
 * the file paths, each in the folder of the executing assembly, so one instance must be created
 * before these fields are read.
 */
using System.IO;
using System.Reflection;

namespace KansokuMailSnd1
{
	/// <summary>
	/// 共通クラス
	/// </summary>
	public class CommonClass
	{
		// アプリケーションパス
		public static string AppPath;

		// アプリケーション名
		public static string AppName;

		// フォルダ構成データ設定ファイル名
		public static string FolderSetFile;

		// メールテンプレート情報ファイル名
		public static string MailSetFile;

		// 送信情報ファイル名
		public static string SendSetFile;

		// 起動設定情報ファイル名
		public static string StartSetFile;

		// 暗号化フォルダ構成ファイル名
		public static string CryptFile;

		// ヘルプファイル名
		public static string HelpFile;

		// 送信管理ファイル名
		public static string DaySetFile;

		// 集計メールのレポート設定(未設定の場合は集計メールを送信しない)
		public static string SendExcelSheetName;
		/// <summary>
		/// The constructor does not set these report fields, so they stay null until they are
		/// assigned.
		/// </summary>
		public static string ReportManagementDir;
		public static string ReportSetName;
		public static string SentCountCell;
		public static string SentCountDayCell;
		public static string SentCountCell2;
		public static string SentCountCell3;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public CommonClass()
		{
			// アプリケーション名を観測メール送信に設定
			AppName = "観測メール-送信";

			// アプリケーションパスの取得
			AppPath = GetAppPath();

			// 各ファイル名にアプリケーションパスを付加
			// フォルダ構成データ設定ファイル名
			FolderSetFile = AppPath + "dataset.xml";

			// メールテンプレート情報ファイル名
			MailSetFile = AppPath + "mailset.xml";

			// 送信情報ファイル名
			SendSetFile = AppPath + "sendset.xml";

			// 起動設定情報ファイル名
			StartSetFile = AppPath + "start.xml";

			// 暗号化フォルダ構成ファイル名
			CryptFile = AppPath + "folderstruct.xml.enc";

			// ヘルプファイル名
			HelpFile = AppPath + "KansokuMailSnd_Hlp.chm";

			// 送信管理ファイル名
			DaySetFile = AppPath + "dayset.xml";
		}

		/// <summary>
		/// アプリケーションパスの取得
		/// </summary>
		private string GetAppPath()
		{
			string		strTemp;
			// Location is the file path of the assembly containing this code, and DirectoryName is
			// its folder.
			FileInfo	info = new FileInfo(Assembly.GetExecutingAssembly().Location);
			
			strTemp = info.DirectoryName;
			
			// フォルダ区切り文字が最後に付いていない場合は付加する
			if(strTemp.Substring(strTemp.Length - 1, 1) != Path.DirectorySeparatorChar.ToString())
			{
				// A folder such as C:\App becomes C:\App\, while a root such as C:\ already ends
				// with the separator and is left unchanged.
				strTemp = strTemp + Path.DirectorySeparatorChar;
			}
		
			return strTemp;
		}

	}
}
