/*
 * Runs whole send jobs against local fake SMTP and POP3 servers. Each test writes mail, send and
 * folder settings, starts the main form and triggers a send from the test button or the timer. It
 * then checks the mail received, the history lines and what became of the source files. The
 * constructor resets the shipped settings and lays out a temp tree: dated subfolders under p1,
 * mixed files under p2 and two move targets. Dispose resets the settings again and removes the
 * tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Alleza.Mail;
using KansokuMailSnd1;
using KansokuMail.Tests.Helpers;
using Xunit;
using static KansokuMail.Tests.Helpers.FormTestHelper;

namespace KansokuMail.Tests
{
	public class SendJobTests : IDisposable
	{
		private readonly string root = Path.Combine(Path.GetTempPath(), "send-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Folder names in yyMMdd form for today, yesterday and three days back. With Path1_Date 1,
		/// p1 is read as dated folders, and only today's and yesterday's are expected in the mail.
		/// </summary>
		private readonly string today = DateTime.Now.ToString("yyMMdd");
		private readonly string yesterday = DateTime.Now.AddDays(-1).ToString("yyMMdd");
		private readonly string older = DateTime.Now.AddDays(-3).ToString("yyMMdd");

		public SendJobTests()
		{
			ProgramFiles.Reset();
			Put("p1/" + today + "/a.txt", "one");
			Put("p1/" + yesterday + "/y.txt", "yday");
			Put("p1/" + older + "/old.txt", "old");
			Put("p2/b.csv", "two");
			Put("p2/c.txt", "skip");
			Directory.CreateDirectory(Dir("after1"));
			Directory.CreateDirectory(Dir("after2"));
		}

		public void Dispose()
		{
			ProgramFiles.Reset();
			Directory.Delete(root, true);
		}

		private string Dir(string relative)
		{
			return Path.Combine(root, relative);
		}

		private void Put(string relative, string text)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Dir(relative)));
			File.WriteAllText(Dir(relative), text);
		}

		private void WriteSettings(int smtpPort, int popPort, byte afterExec)
		{
			// IsPop follows the POP port, so 0 means no POP login before sending. Both passwords
			// are stored encrypted, as the program writes them.
			ProgramFiles.Write(new MailSettingClass { SmtpServer = "127.0.0.1", SmtpPort = smtpPort, Address = "from@example.com", IsPop = popPort != 0,
				PopServer = "127.0.0.1", PopPort = popPort, PopUser = "user", PopPass = CryptoClass.EncryptString("poppw") }, CommonClass.MailSetFile);
			ProgramFiles.Write(new SendSettingClass { ToAddress = "to@example.com", SendId = "ST01", SendPass = CryptoClass.EncryptString("sendpw") }, CommonClass.SendSetFile);
			// Path1 takes every file in its dated folders and Path2 only *.csv. afterExec 1 moves
			// sent files to after1 and after2, and 2 deletes them.
			ProgramFiles.Write(new FolderSettingClass { Path1 = Dir("p1"), Path1_Date = 1, Path2 = Dir("p2"), Extension1 = "", Extension2 = "*.csv",
				AfterPath1 = Dir("after1"), AfterPath2 = Dir("after2"), AfterExec = afterExec }, CommonClass.FolderSetFile);
		}

		/// <summary>
		/// Parses a raw message and maps each part that names a file to its decoded bytes; when a
		/// name repeats, the last part wins.
		/// </summary>
		private static Dictionary<string, byte[]> Attachments(string message)
		{
			Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
			foreach (AstMailMessageReader.AstMessageBody.AstPart part in new AstMailMessageReader(message).MessageBody.Parts)
				if (part.PartHeader != null && part.PartHeader.GetFilename() != "")
					files[part.PartHeader.GetFilename()] = part.PartBody.BinaryValue;
			return files;
		}

		private static string History(MainFrm frm)
		{
			return Field<Control>(frm, "rtb_Rireki").Text;
		}

		[Fact]
		public void TestSendZipsBothPathsSendsAfterPopAndMovesTheFiles()
		{
			using (FakeSmtpServer smtp = new FakeSmtpServer())
			using (FakePop3Server pop = new FakePop3Server())
			{
				WriteSettings(smtp.Port, pop.Port, 1);
				MainFrm frm = MainFrmTests.Start();
				// The send raises no dialog, and the history records both the completion and the
				// move.
				Assert.Empty(CloseModals(() => Click(frm, "bt_TestSend_Click")));

				Assert.Contains(": 送信完了\n", History(frm));
				Assert.Contains(": 送信ファイル移動完了\n", History(frm));
				// Waits until each fake server has seen one session before its recorded commands
				// are checked.
				pop.WaitForSessions(1);
				smtp.WaitForSessions(1);
				// POP is used only to log in before SMTP: just USER and PASS were sent, with the
				// decrypted POP password.
				Assert.Equal(new[] { "USER user", "PASS poppw" }, pop.Commands.ToArray());
				Assert.Contains("RCPT TO: <to@example.com>", smtp.Commands);

				Dictionary<string, byte[]> files = Attachments(smtp.Messages[0]);
				// One zip per path plus the encrypted folder settings; the sorted set makes the
				// attachment order irrelevant.
				Assert.Equal(new[] { "data1.zip", "data2.zip", "folderstruct.xml.enc" }, new SortedSet<string>(files.Keys));

				// the receiving side: unzip the files, decrypt the folder settings with the send password
				File.WriteAllBytes(Dir("data1.zip"), files["data1.zip"]);
				Assert.True(ZipArchive.ZipDecompress(Dir("data1.zip"), Dir("unzip")));
				Assert.Equal("one", File.ReadAllText(Dir("unzip/" + today + "/a.txt")));
				Assert.Equal("yday", File.ReadAllText(Dir("unzip/" + yesterday + "/y.txt")));
				// The folder three days old is left out of the zip.
				Assert.False(Directory.Exists(Dir("unzip/" + older)));
				File.WriteAllBytes(Dir("fs.enc"), files["folderstruct.xml.enc"]);
				// The folder settings are encrypted with the send password, not the POP one.
				FolderStructSetting fss = CryptoClass.Decrypt(Dir("fs.enc"), "sendpw");
				Assert.Equal(Dir("p1"), fss.Path1);
				Assert.Equal(1, fss.Path1_Date);

				// Moved files keep their dated subfolder under after1. The old folder stays in p1,
				// and the non-csv file stays in p2.
				Assert.Equal("one", File.ReadAllText(Dir("after1/" + today + "/a.txt")));
				Assert.True(File.Exists(Dir("after1/" + yesterday + "/y.txt")));
				Assert.False(File.Exists(Dir("p1/" + today + "/a.txt")));
				Assert.True(File.Exists(Dir("p1/" + older + "/old.txt")));
				Assert.Equal("two", File.ReadAllText(Dir("after2/b.csv")));
				Assert.True(File.Exists(Dir("p2/c.txt")));
				// After a successful send, the folder settings record today's date in short date
				// form.
				Assert.Equal(String.Format("{0:d}", DateTime.Today), FolderSetDlg.FolderSetting_Read().CompletionDate);
				frm.Dispose();
			}
		}

		[Fact]
		public void TimerSendsWhenActiveAndDeletesTheFiles()
		{
			using (FakeSmtpServer smtp = new FakeSmtpServer())
			{
				WriteSettings(smtp.Port, 0, 2);
				MainFrm frm = MainFrmTests.Start();
				Field<CheckBox>(frm, "cb_Enable").Checked = true;
				// A next-send time one second in the past makes the first tick send.
				SetField(frm, "NextSendTime", DateTime.Now.AddSeconds(-1));
				Click(frm, "timer1_Tick");

				Assert.Single(smtp.Messages);
				Assert.Contains(": 送信ファイル削除完了\n", History(frm));
				Assert.False(File.Exists(Dir("p1/" + today + "/a.txt")));
				Assert.False(File.Exists(Dir("p2/b.csv")));
				// The next send time has moved into the future, so the second tick finds nothing
				// due.
				Assert.True(Field<DateTime>(frm, "NextSendTime") > DateTime.Now);

				// not yet time: no second send
				Click(frm, "timer1_Tick");
				Assert.Single(smtp.Messages);
				frm.Dispose();
			}
		}

		[Fact]
		public void RefusedServersRetryThreeMinutesLaterAndKeepTheFiles()
		{
			// Binding to port 0 takes a free port from the system, and stopping at once leaves it
			// with no listener, so connections there are refused.
			TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
			closed.Start();
			int port = ((IPEndPoint)closed.LocalEndpoint).Port;
			closed.Stop();

			WriteSettings(port, 0, 2);
			MainFrm frm = MainFrmTests.Start();
			Click(frm, "bt_TestSend_Click");
			Assert.EndsWith(": メール送信時エラー\n", History(frm));
			TimeSpan wait = Field<DateTime>(frm, "NextSendTime") - DateTime.Now;
			// A failed send schedules a retry about 180 seconds on, and the range allows for
			// timing. The source files remain.
			Assert.InRange(wait.TotalSeconds, 170, 181);
			Assert.True(File.Exists(Dir("p2/b.csv")));

			frm.mailmanage.mailsetting.IsPop = true;
			frm.mailmanage.mailsetting.PopPort = port;
			Click(frm, "bt_TestSend_Click");
			Assert.EndsWith(": POP認証失敗\n", History(frm));

			// a login the POP server refuses
			using (FakeSmtpServer smtp = new FakeSmtpServer())
			using (FakePop3Server pop = new FakePop3Server { Password = "other" })
			{
				// The fake POP server expects another password, so poppw is refused and no mail
				// reaches the SMTP server.
				frm.mailmanage.mailsetting.PopPort = pop.Port;
				frm.mailmanage.mailsetting.SmtpPort = smtp.Port;
				Click(frm, "bt_TestSend_Click");
				Assert.EndsWith(": POP認証失敗\n", History(frm));
				Assert.Empty(smtp.Messages);

				// a send that throws (a folder setting without its extension element)
				frm.mailmanage.mailsetting.IsPop = false;
				frm.mailmanage.foldersetting.Extension1 = null;
				Click(frm, "bt_TestSend_Click");
				Assert.EndsWith(": メール送信時エラー\n", History(frm));
				Assert.InRange((Field<DateTime>(frm, "NextSendTime") - DateTime.Now).TotalSeconds, 170, 181);
				Assert.True(File.Exists(Dir("p2/b.csv")));
			}
			frm.Dispose();
		}

		[Fact]
		public void FilesThatCouldNotBeZippedAreNotDeleted()
		{
			using (FakeSmtpServer smtp = new FakeSmtpServer())
			{
				WriteSettings(smtp.Port, 0, 2);
				// a link to nowhere: listed, but it can't be read into the zip
				System.Diagnostics.Process.Start("ln", "-s " + Dir("nowhere") + " " + Dir("p1/" + today + "/gone.txt")).WaitForExit();
				MainFrm frm = MainFrmTests.Start();
				Click(frm, "bt_TestSend_Click");

				Assert.Contains(": 送信完了\n", History(frm));
				// Only data1.zip is missing: one unreadable file drops the whole Path1 zip, and
				// Path1's files, a.txt included, are kept even though the action is delete.
				// Path2's csv is still sent and then deleted.
				Assert.Equal(new[] { "data2.zip", "folderstruct.xml.enc" }, new SortedSet<string>(Attachments(smtp.Messages[0]).Keys));
				Assert.True(File.Exists(Dir("p1/" + today + "/a.txt")));
				Assert.False(File.Exists(Dir("p2/b.csv")));
				frm.Dispose();
			}
		}
	}
}
