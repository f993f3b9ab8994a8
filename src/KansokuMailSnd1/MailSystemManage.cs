/*
 * Collects files from two configured folders, optionally from date-named subfolders reaching back
 * to the last successful send, zips each folder's files and mails them along with an encrypted
 * copy of the folder settings. Send calls RtnAllFileName for each path, which records the found
 * paths in movefile1 and movefile2. Movefiles later copies and deletes, or only deletes, exactly
 * those paths, so Send must run first on the same instance. MailSendExec returns 0 on success or a
 * code from 101 to 111, and only on success stores today's date as CompletionDate. RtnDatesNum
 * reads that date on the next run to decide how many past days to scan.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Web.Mail;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;

namespace KansokuMailSnd1
{
	//**	メールシステム管理クラス	**//
	public class MailSystemManage
	{
		/// <summary>
		/// The three settings objects are read once in the constructor and then shared by every
		/// method, so changes saved elsewhere are not seen by an existing instance.
		/// </summary>
		internal SendSettingClass sendsetting;
		internal MailSettingClass mailsetting;
		internal FolderSettingClass foldersetting;
		/// <summary>
		/// Holds a copy of the paths found under Path1 by RtnAllFileName; Send resets it to null
		/// when zipping fails, which makes Movefiles leave those files alone.
		/// </summary>
		private string[] movefile1;
		private string[] movefile2;
		
		//***	コンストラクタ	***//
		public MailSystemManage()
		{
			//	各種設定情報クラスのインスタンス生成
			this.sendsetting = SendSetDlg.SendSetting_Read();
			this.mailsetting = MailSetDlg.MailSetting_Read();
			this.foldersetting = FolderSetDlg.FolderSetting_Read();

			this.movefile1 = null;
			this.movefile2 = null;
		}

		//***	日付生成用文字列を返す	***//
		internal string PathDateStr(byte kind)
		{
			string rtnstr;
			if(kind == 1)	rtnstr = "yymmdd";
			else if(kind == 2)	rtnstr = "yymm";
			else if(kind == 3)	rtnstr = "mmdd";
			else	rtnstr = "";
			return rtnstr;
		}

		//***	メール送信	***//
		private int MailSendExec(string[] zipfilename)
		{
			//	メール送信可能かどうか判定
			if(!this.SendInfoCheck())	return 101;

			//	メールクラスのインスタンス生成
			MailSendClass mailsend = new MailSendClass();
			// The subject is the SendId in brackets followed by the current long date and time;
			// the body is the SendId alone.
			mailsend.From = this.mailsetting.Address;
			mailsend.To = this.sendsetting.ToAddress;
			string sbj = "[" + this.sendsetting.SendId + "] ";
			sbj += System.DateTime.Now.ToLongDateString() + " " + System.DateTime.Now.ToLongTimeString();
			mailsend.Subject = sbj;
			mailsend.Body = this.sendsetting.SendId;

			//	各フォルダ設定をクリプトファイルに書き込み
			FolderStructSetting crypset = new FolderStructSetting(this.foldersetting);
			// The folder settings are encrypted with SendPass and attached before any zip; if
			// encryption fails, 104 is returned and nothing is sent.
			if(!CryptoClass.Encrypt(crypset, CommonClass.CryptFile, this.sendsetting.SendPass))
				return 104;
			//	暗号化ファイルを添付ファイル登録
			mailsend.AddAttachments(CommonClass.CryptFile);

			//	圧縮ファイルを添付ファイル登録
			try
			{
				// A null list means no archive was built, and the mail still goes out with only
				// the encrypted settings file.
				if(zipfilename != null)
				{
					foreach(string filename in zipfilename)
					{
						mailsend.AddAttachments(filename);
					}
				}
			}
			catch(System.Exception)
			{
				return 102;
			}

			//	ＳＭＴＰ認証設定チェックあり
			if(this.mailsetting.IsPop)
			{
				// When IsPop is set, PopIn runs with the POP settings before the SMTP send; a
				// false result returns 103.
				mailsend.PopServer = this.mailsetting.PopServer;
				mailsend.PopPort = this.mailsetting.PopPort;
				mailsend.PopUser = this.mailsetting.PopUser;
				mailsend.PopPass = this.mailsetting.PopPass;
				if(!mailsend.PopIn())	return 103;
			}

			//	メールサーバ設定
			mailsend.SmtpServer = this.mailsetting.SmtpServer;
			mailsend.SmtpPort = this.mailsetting.SmtpPort;
			//	メール送信
			try
			{
				// Any exception while sending returns 111 without updating CompletionDate, so the
				// next run scans the same days again.
				mailsend.SendMessage();
			}
			catch(System.Exception)
			{
				return 111;
			}

			//	完了日時を記録する
			this.foldersetting.CompletionDate = String.Format("{0:d}", System.DateTime.Today);
			FolderSetDlg.FolderSetting_Write(this.foldersetting);

			return 0;
		}

		//***	メール送信可能かどうか判定　***//
		private bool SendInfoCheck()
		{
			//	送信メールサーバ設定チェック
			if(this.mailsetting.SmtpServer == "")	return false;
			// Ports must be positive and server, user and address must be non-empty; PopPass is
			// not checked, so an empty password passes.
			if(this.mailsetting.SmtpPort < 1)	return false;
			//	送信先アドレスチェック
			if(this.sendsetting.ToAddress == "")  return false;

			//	ＳＭＴＰ認証設定チェックあり
			if(this.mailsetting.IsPop)
			{
				//	ＰＯＰサーバ設定チェック
				if(this.mailsetting.PopServer == "")	return false;
				if(this.mailsetting.PopPort < 1)	return false;
				if(this.mailsetting.PopUser == "")	return false;
			}

			return true;
		}

		//***	日付生成用文字列を返す	***//
		private string RtnDateStr(byte kind, int pastday)
		{
			//	日付オブジェクトの取得
			DateTime dt = DateTime.Now;
			// pastday counts back from now, so 0 is today and 2 is two days earlier. Kind 1 gives
			// six digits (year, month, day), kind 2 gives four (year, month), and any other kind,
			// including 3, gives four (month, day).
			dt = dt.AddDays(-1 * pastday);

			//	日付ファイル名生成
			string rtnstr;
			if(kind == 1)	rtnstr = dt.ToString("yyMMdd");
			else if(kind == 2)	rtnstr = dt.ToString("yyMM");
			else rtnstr = dt.ToString("MMdd");

			return rtnstr;
		}

		//***	ファイルフォルダビュー(返り値はファイルのパス)	***//
		private string[] RtnFileView(string path, byte kind, int pastday, string extension)
		{
			//	パスがないならnullを返却
			if(! Directory.Exists(path))	return null;

			// Kind 0 lists the base folder itself. Any other kind appends the date folder name,
			// and a missing date folder returns null rather than an empty array.
			if(kind != 0)
			{
				string dtstr = this.RtnDateStr(kind, pastday);
				if(path.Substring(path.Length-1, 1) != "\\")	path += "\\";
				path = path + dtstr;
				//	指定日付のディレクトリが見つからない場合は終わり
			}
			if(Directory.Exists(path))
			{
				//	拡張子の指定がある場合は拡張子で絞込み
				if(extension != "")
				{
					// The extension setting is passed unchanged as the GetFiles search pattern;
					// only the top folder is searched, and full paths are returned.
					return Directory.GetFiles(path, extension);
				}
				//	拡張子の指定がない場合
				else
				{
					return Directory.GetFiles(path);
				}
			}
			return null;
		}

		//***	比較対象となる全ファイル名取得 ***//
		//**		指定実行日時から遡って全方法組み合わせを取得	**//
		private string[] RtnAllFileName(int daynum, int pathnum)
		{
			//	指定パス情報をローカルに持つ
			string path;
			// pathnum 2 selects the Path2 settings, and any other value selects Path1.
			byte date;
			string extension;
			//	Pathの選択
			if(pathnum == 2)
			{
				path = this.foldersetting.Path2;
				date = this.foldersetting.Path2_Date;
				extension = this.foldersetting.Extension2;				
			}
			else
			{
				path = this.foldersetting.Path1;
				date = this.foldersetting.Path1_Date;
				extension = this.foldersetting.Extension1;								
			}

			//	戻り値用ファイルパス配列
			string[] rtnstr = null;

			switch(date)
			{
					//	指定日付なし
				case 0:	
					// With no date folders, daynum is ignored and only the base folder is listed.
					rtnstr = this.RtnFileView(path, date, 0, extension);
					break;
					//	指定日付あり
				default:
					//**　事前にファイル検索必要な全日付取得	**//
					string[] strdt = new string[daynum + 1];
					//	日付ファイル名を作成
					for(int i = 0; i <= daynum; i++)	strdt[i] = this.RtnDateStr(date, i);
					// Day offsets that produce the same folder name are collapsed. For example,
					// with kind 2 and daynum 3 inside one month, offsets 0 to 3 all yield the same
					// string, so only offset 0 remains. Offset 0 is seeded first, so the loop's i
					// = 0 pass always finds a match.
					ArrayList alst = new ArrayList();
					int intnum = 0;
					alst.Add(0);
					intnum++;
					//	文字列比較で違う日付を別途配列に登録
					for(int i = 0; i <= daynum; i++)
					{
						bool isdifdt = true;
						for(int j = 0; j < intnum; j++)
						{
							if(strdt[(int)alst[j]] == strdt[i])	isdifdt = false;
						}
						if(isdifdt)
						{
							alst.Add(i);
							intnum++;
						}
					}
					//	ファイル検索必要な全日付
					int[] intdtarr = new int[intnum];
					for(int i = 0; i < intdtarr.Length; i++)	intdtarr[i] = (int)alst[i];

					//*** 検索必要な全日付からファイル名取得 ***//
					int alfilecntall = 0;
					// Each distinct folder is listed once; a missing folder gives null and adds
					// nothing to the total count.
					string[][] strarrarr = new string[intdtarr.Length][];
					for(int i = 0; i < intdtarr.Length; i++)
					{
						//**	ファイル情報取得	**//
						strarrarr[i] = this.RtnFileView(path, date, intdtarr[i], extension);
						if(strarrarr[i] != null)	alfilecntall += strarrarr[i].Length;
					}
					//	ファイル情報あり
					if(alfilecntall != 0)
					{
						//	全日付でのファイル情報取得
						rtnstr = new string[alfilecntall];
						// The results are flattened in offset order, today's folder first.
						int cnt = 0;
						for(int i = 0; i < intdtarr.Length; i++)
						{
							if(strarrarr[i] != null)
							{
								for(int j = 0; j < strarrarr[i].Length; j++)
								{
									rtnstr[cnt] = strarrarr[i][j];
									cnt++;
								}
							}
						}
					}
					break;
			}

			//	全日付でのファイル情報取得
			if(rtnstr != null)	
			{
				//	メール添付し終わった後のファイル移動用
				if(pathnum == 1)
				{
					// The list is stored only when files were found, so a null result leaves the
					// previous value of the field as it was.
					this.movefile1 = null;
					this.movefile1 = new string[rtnstr.Length];
					Array.Copy(rtnstr, this.movefile1, rtnstr.Length);					
				}
				else
				{
					this.movefile2 = null;
					this.movefile2 = new string[rtnstr.Length];
					Array.Copy(rtnstr, this.movefile2, rtnstr.Length);										
				}
			}
			return rtnstr;
		}

		//***	メール送信処理を統括して管理	***//
		internal int Send()
		{
			//	添付ファイル格納パス
			string zipfile1 = CommonClass.AppPath + "data1.zip";
			string zipfile2 = CommonClass.AppPath + "data2.zip";

			//	圧縮ファイルの削除
			try
			{
				File.Delete(zipfile1);
				File.Delete(zipfile2);
			}
			catch(System.Exception)
			{
				MessageBox.Show("zipファイルエラー", CommonClass.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return -1;
			}

			//	zipファイルありカウンタ
			int zipcount = 0;
			//	一旦Arrayに格納
			ArrayList zipalst = new ArrayList();
			//	検出日数
			int daynum = this.RtnDatesNum();

			//	パス１
			//	添付フォルダ１ファイル名取得
			string[] pathfile1 = this.RtnAllFileName(daynum, 1);
			// The archive is counted and queued only when ZipCompress returns true.
			if(pathfile1 != null)
			{
				//	ファイル圧縮
				bool isZip1 = ZipArchive.ZipCompress(zipfile1, pathfile1, true);
				if(isZip1)
				{
					zipcount++;
					zipalst.Add(zipfile1);
				}
				//	添付できなかったファイルは移動・削除しない
				else	this.movefile1 = null;
			}

			//	パス２
			//	添付フォルダ２ファイル名取得
			string[] pathfile2 = this.RtnAllFileName(daynum, 2);

			if(pathfile2 != null)
			{
				//	ファイル圧縮
				bool isZip2 = ZipArchive.ZipCompress(zipfile2, pathfile2, true);
				if(isZip2)
				{
					zipcount++;
					zipalst.Add(zipfile2);
				}
				//	添付できなかったファイルは移動・削除しない
				else	this.movefile2 = null;
			}

			//	メール送信
			int rtnexc;
			//	圧縮ファイルリストを作成してメール配信
			if(zipcount != 0)
			{
				// zipalst holds only archives that were built, with zipfile1 before zipfile2.
				string[] setzipfile = new string[zipcount];
				for(int i = 0; i < zipcount; i++)
				{
					setzipfile[i] = (string)zipalst[i];
				}
				rtnexc = this.MailSendExec(setzipfile);
			}
			//	圧縮ファイルを添付ファイルとしないでメール配信
			else	rtnexc = this.MailSendExec(null);
			// MailSendExec's code is returned unchanged; Send never calls Movefiles itself.
			return rtnexc;
		}

		//***	ファイルをディレクトリに保存し終わったら移動、削除を行う	***//
		internal int Movefiles()
		{
			// AfterExec 1 copies then deletes, 2 deletes, and 3 does nothing. Any other value also
			// returns 1000. Success is 1001 or 1002, and failure is 1101 or 1102.
			int rtnmove = 1000;
			switch(this.foldersetting.AfterExec)
			{
				case 1:
					//	ファイルの移動
					try
					{
						//	パス１が存在する場合
						if(this.movefile1 != null)
						{
							//	移動先のパスを確認
							string affilepath1 = this.foldersetting.AfterPath1;
							// A missing destination returns 1101 before any file of this path is
							// touched.
							if(! Directory.Exists(affilepath1))	return 1101;

							foreach(string mvefilename in this.movefile1)
							{
								//	移動先のパス取得
								string afpath = this.foldersetting.AfterPath1;
								//	１の場合は日付ディレクトリも作る
								if(this.foldersetting.Path1_Date != 0)
								{
									//	最後がフォルダ区切り文字であるかを判定して、違うなら追加
									if(afpath.Substring(afpath.Length-1, 1) != "\\")	afpath += "\\";
									// For dated sources, the file's parent folder name is
									// recreated under AfterPath1. For example, base\sub\f.txt is
									// copied to AfterPath1\sub\f.txt, and an existing file there
									// is overwritten.
									afpath = afpath + this.RtnSubDirName(mvefilename);
									if(! Directory.Exists(afpath))	Directory.CreateDirectory(afpath);
									//	ファイル名付き指定
									string movedir = afpath + "\\" + Path.GetFileName(mvefilename);
									//	ファイル移動
									File.Copy(mvefilename, movedir, true);
								}
								//	なければ指定の場所にそのまま保存する
								else
								{
									//	最後がフォルダ区切り文字であるかを判定して、違うなら追加
									if(afpath.Substring(afpath.Length-1, 1) != "\\")	afpath += "\\";
									//	ファイル名付き指定
									string movedir = afpath + Path.GetFileName(mvefilename);
									//	ファイル移動
									File.Copy(mvefilename, movedir, true);
								}
							}
							//	ファイル削除(エラーは発生しない)
							foreach(string rmvefilename in this.movefile1)
							{
								// Deletion starts only after every copy for this path has
								// succeeded; an exception during copying jumps to the catch and
								// leaves all originals of the path in place.
								File.Delete(rmvefilename);
							}
						}

						//	パス２が存在する場合
						if(this.movefile2 != null)
						{
							//	移動先のパスを確認
							string affilepath2 = this.foldersetting.AfterPath2;
							// When this returns 1101, the Path1 files may already have been copied
							// and deleted.
							if(! Directory.Exists(affilepath2))	return 1101;

							foreach(string mvefilename in this.movefile2)
							{
								//	移動先のパス取得
								string afpath = this.foldersetting.AfterPath2;
								//	２の場合は日付ディレクトリも作る
								if(this.foldersetting.Path2_Date != 0)
								{
									//	最後がフォルダ区切り文字であるかを判定して、違うなら追加
									if(afpath.Substring(afpath.Length-1, 1) != "\\")	afpath += "\\";
									afpath = afpath + this.RtnSubDirName(mvefilename);
									if(! Directory.Exists(afpath))	Directory.CreateDirectory(afpath);
									//	ファイル名付き指定
									string movedir = afpath + "\\" + Path.GetFileName(mvefilename);
									//	ファイル移動
									File.Copy(mvefilename, movedir, true);
								}
								//	なければ指定の場所にそのまま保存する
								else
								{
									//	最後がフォルダ区切り文字であるかを判定して、違うなら追加
									if(afpath.Substring(afpath.Length-1, 1) != "\\")	afpath += "\\";
									//	ファイル名付き指定
									string movedir = afpath + Path.GetFileName(mvefilename);
									//	ファイル移動
									File.Copy(mvefilename, movedir, true);
								}
							}
							//	ファイル削除(エラーは発生しない)
							foreach(string rmvefilename in this.movefile2)
							{
								File.Delete(rmvefilename);
							}
						}
						// Reached only when both paths have been processed without an exception.
						rtnmove = 1001;
					}
					catch(System.Exception)
					{
						// Any exception ends processing; work already done on earlier files is not
						// undone.
						rtnmove = 1101;
						return rtnmove;
					}
					break;

				case 2:
					//	ファイルの削除
					try
					{
						//	パス１が存在する場合
						if(this.movefile1 != null)
						{
							//	ファイルを削除
							foreach(string filename1 in this.movefile1)
							{
								// Deletion stops at the first failure, and files deleted before it
								// stay deleted.
								File.Delete(filename1);
							}
						}
						//	パス２が存在する場合
						if(this.movefile2 != null)
						{
							//	ファイルを削除
							foreach(string filename2 in this.movefile2)
							{
								File.Delete(filename2);
							}
						}
						rtnmove = 1002;
					}
					catch(UnauthorizedAccessException)
					{
						// All three catches return the same 1102 code.
						rtnmove = 1102;
						return rtnmove;
					}
					catch(System.IO.IOException)
					{
						rtnmove = 1102;
						return rtnmove;
					}
					catch(System.Exception)
					{
						rtnmove = 1102;
						return rtnmove;
					}
					break;

				case 3:
					//	何もしない
					rtnmove = 1000;
					break;
			}
			return rtnmove;
		}

		//***	完了日時と今日の差分を計算する	***//
		private int RtnDatesNum()
		{
			//	初めて送信する場合は＋１日
			if(this.foldersetting.CompletionDate == "")	return 1;

			DateTime cmpdt;
			try
			{
				// The stored date is parsed with the current culture; an unreadable value is
				// treated like a first send and returns 1.
				cmpdt = DateTime.Parse(this.foldersetting.CompletionDate);
			}
			catch
			{
				return 1;
			}
			// Whole days between the completion date and today. For example, a completion three
			// days ago gives 3, so offsets 0 to 3 are scanned, including the completion day again.
			// The result is clamped to 0 to 30, so at most 31 offsets are scanned, and a future
			// date gives 0, which means today only.
			TimeSpan ts = DateTime.Today - cmpdt;
			int rtndays = ts.Days;
			//	万が一のために０日から３０日の範囲に絞り込む
			if(rtndays > 30) rtndays = 30;
			else if(rtndays < 0) rtndays = 0;
			return rtndays;
		}

		//***	パスからフォルダ名だけを返す	***//
		private string RtnSubDirName(string filename)
		{
			// Returns only the immediate parent folder's name; for base\sub\f.txt it returns sub.
			string pathfile = Path.GetDirectoryName(filename);
			DirectoryInfo di = new DirectoryInfo(pathfile);
			string rtndirname = di.Name;
			return rtndirname;
		}

	}
}
