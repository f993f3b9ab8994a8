/*
 * Builds the main form over the settings files beside the program, acts on its controls and
 * handlers through the FormTestHelper calls, and checks labels, the history box, the status bar
 * and the files written. The constructor and Dispose both copy the shipped settings back, so each
 * test starts from the same files and leaves them as it found them. Dialogs raised during a call
 * are gathered by CloseModals, or handed to a callback by HandleModals, and their texts are then
 * asserted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using KansokuMailSnd1;
using KansokuMail.Tests.Helpers;
using Xunit;
using static KansokuMail.Tests.Helpers.FormTestHelper;

namespace KansokuMail.Tests
{
	public class MainFrmTests : IDisposable
	{
		/// <summary>
		/// Tests here write their own settings files, so the shipped copies are restored before
		/// each test as well as after it.
		/// </summary>
		public MainFrmTests()
		{
			ProgramFiles.Reset();
		}

		public void Dispose()
		{
			ProgramFiles.Reset();
		}

		/// <summary>
		/// Also used by SendJobTests. The form is constructed inside CloseModals, so frm has to be
		/// assigned in the lambda, and the empty result asserts that starting raised no dialog.
		/// </summary>
		internal static MainFrm Start()
		{
			MainFrm frm = null;
			Assert.Empty(CloseModals(() => frm = new MainFrm()));
			return frm;
		}

		/// <summary>
		/// Returns the text of a named control on the form; Status does the same for a status bar
		/// panel.
		/// </summary>
		private static string Text(MainFrm frm, string control)
		{
			return Field<Control>(frm, control).Text;
		}

		private static string Status(MainFrm frm, string panel)
		{
			return Field<StatusBarPanel>(frm, panel).Text;
		}

		[Fact]
		public void ShippedSettingsStartQuietlyAndSendEndsInSettingError()
		{
			MainFrm frm = Start();
			// With the shipped settings the history ends with the startup entry, the recipient
			// label has nothing after its colon, and the folder label says files are neither moved
			// nor deleted after sending.
			Assert.EndsWith(": システム起動", Text(frm, "rtb_Rireki"));
			Assert.Equal("送信先アドレス：", Text(frm, "lb_ToAddress"));
			Assert.Equal("送信後移動・削除しない", Text(frm, "lb_AfterPath1"));

			// Sending with the shipped settings raises no dialog; the failure shows only as a
			// settings-error line appended to the history.
			Assert.Empty(CloseModals(() => Click(frm, "bt_TestSend_Click")));
			Assert.EndsWith(": 送信設定エラー\n", Text(frm, "rtb_Rireki"));
			frm.Dispose();
		}

		[Fact]
		public void StartShowsTheSettingsFiles()
		{
			// The password is written encrypted, as the program stores it; the last assertion
			// checks that the form's loaded settings hold it decrypted.
			ProgramFiles.Write(new SendSettingClass { ToAddress = "to@example.com", SendId = "ID", SendPass = CryptoClass.EncryptString("pw"), IsOnceDay = true, OnceHour = 9, OnceMinute = 30 }, CommonClass.SendSetFile);
			ProgramFiles.Write(new FolderSettingClass { Path1 = "in1", Path2 = "in2", Path2_Date = 2, AfterPath1 = "out1", AfterPath2 = "out2", AfterExec = 1 }, CommonClass.FolderSetFile);

			MainFrm frm = Start();
			Assert.Equal("送信先アドレス：to@example.com", Text(frm, "lb_ToAddress"));
			// IsOnceDay with OnceHour 9 and OnceMinute 30 reads as once a day at 9:30, with the
			// hour not zero-padded.
			Assert.Equal("送信間隔：１日１回 毎日9時30分", Text(frm, "lb_Interval"));
			Assert.Equal("Path1: in1", Text(frm, "lb_Path1"));
			// Path2_Date 2 appends the yymm pattern, while Path1, with no date setting, is shown
			// bare.
			Assert.Equal("Path2: in2\\yymm", Text(frm, "lb_Path2"));
			Assert.Equal("移動先Path1: out1", Text(frm, "lb_AfterPath1"));
			Assert.Equal("移動先Path2: out2", Text(frm, "lb_AfterPath2"));
			Assert.Equal("pw", frm.mailmanage.sendsetting.SendPass);
			frm.Dispose();
		}

		[Fact]
		public void MailAccountDialogSavesAccountAndRefusesBadPort()
		{
			MainFrm frm = Start();
			// Snapshot of the mail settings file, compared later with the one taken after the two
			// refused OKs, to show that a refusal writes nothing.
			byte[] before = File.ReadAllBytes(CommonClass.MailSetFile);
			byte[] afterRefusal = null;
			// The callback receives the dialog opened by the menu click. The two refusal messages
			// are expected at positions 1 and 2 of seen, after its first entry.
			List<string> seen = HandleModals(() => Click(frm, "menu_Mail_Click"), dlg =>
			{
				Field<TextBox>(dlg, "tb_SmtpServer").Text = "127.0.0.1";
				Field<TextBox>(dlg, "tb_Address").Text = "me@example.com";
				Field<CheckBox>(dlg, "cb_Pop").Checked = true;
				Field<TextBox>(dlg, "tb_PopServer").Text = "pop.example.com";
				Field<TextBox>(dlg, "tb_User").Text = "user";
				Field<TextBox>(dlg, "tb_Pass").Text = "secret";
				// A non-integer SMTP port is refused on the first OK. Once that is corrected, a
				// POP port of 0 is refused on the second.
				Field<TextBox>(dlg, "tb_SmtpPort").Text = "abc";
				Click(dlg, "bt_OK_Click");
				Field<TextBox>(dlg, "tb_SmtpPort").Text = "587";
				Field<TextBox>(dlg, "tb_PopPort").Text = "0";
				Click(dlg, "bt_OK_Click");
				afterRefusal = File.ReadAllBytes(CommonClass.MailSetFile);
				Field<TextBox>(dlg, "tb_PopPort").Text = "995";
				// Only this third OK, with both ports valid, is expected to save.
				Click(dlg, "bt_OK_Click");
			});

			Assert.Contains("ポート番号には整数を入れてください", seen[1]);
			Assert.Contains("ポート番号が正しくありません", seen[2]);
			Assert.Equal(before, afterRefusal);

			MailSettingClass saved = ProgramFiles.Read<MailSettingClass>(CommonClass.MailSetFile);
			// The POP password is stored encrypted, yet decrypts back to what was typed.
			Assert.NotEqual("secret", saved.PopPass);
			Assert.Equal("secret", CryptoClass.DecryptString(saved.PopPass));
			Assert.Equal(587, saved.SmtpPort);
			// The dialog's own loader reads back the same saved POP port as a direct read of the
			// file.
			Assert.Equal(995, MailSetDlg.MailSetting_Read().PopPort);
			// The form's loaded mail settings are updated without a restart, and the form is
			// enabled again once the dialog has gone.
			Assert.Equal("127.0.0.1", frm.mailmanage.mailsetting.SmtpServer);
			Assert.True(frm.Enabled);
			frm.Dispose();
		}

		[Fact]
		public void SendSettingDialogSavesRecipientAndIntervalAndRefusesHour24Minute60()
		{
			MainFrm frm = Start();
			List<string> seen = HandleModals(() => Click(frm, "menu_Send_Click"), dlg =>
			{
				Field<TextBox>(dlg, "tb_ToAddress").Text = "new@example.com";
				Field<TextBox>(dlg, "tb_ID").Text = "ST01";
				Field<TextBox>(dlg, "tb_Pass").Text = "sendpw";
				Field<RadioButton>(dlg, "rb_Interval").Checked = true;
				// Even with rb_Interval chosen, the once-a-day hour is validated: 24 is refused
				// first, then 60 in the every-minute field.
				Field<TextBox>(dlg, "tb_OnceHour").Text = "24";
				Field<TextBox>(dlg, "tb_OnceMinute").Text = "5";
				Click(dlg, "bt_OK_Click");
				Field<TextBox>(dlg, "tb_OnceHour").Text = "23";
				Field<TextBox>(dlg, "tb_EveryMinute").Text = "60";
				Click(dlg, "bt_OK_Click");
				Field<TextBox>(dlg, "tb_EveryMinute").Text = "15";
				Click(dlg, "bt_OK_Click");
			});

			Assert.Contains("時には0～23の整数を入力してください", seen[1]);
			Assert.Contains("分には0～59の整数を入力してください", seen[2]);
			// Three entries in all, the first plus the two refusals, so the third OK raised no
			// further message.
			Assert.Equal(3, seen.Count);
			SendSettingClass saved = ProgramFiles.Read<SendSettingClass>(CommonClass.SendSetFile);
			Assert.Equal("sendpw", CryptoClass.DecryptString(saved.SendPass));
			Assert.Equal(15, saved.EveryMinute);
			Assert.Equal("送信先アドレス：new@example.com", Text(frm, "lb_ToAddress"));
			// The interval label is expected to show the once-a-day time from the fields, 23 and
			// 5, written unpadded.
			Assert.Equal("送信間隔：１日１回 毎日23時5分", Text(frm, "lb_Interval"));
			frm.Dispose();
		}

		[Fact]
		public void FolderDialogSavesPathsPatternFilterAndAction()
		{
			MainFrm frm = Start();
			HandleModals(() => Click(frm, "menu_Folder_Click"), dlg =>
			{
				Field<TextBox>(dlg, "tb_Path1").Text = "in1";
				// The combo text chooses the stored pattern number: yymmdd is saved as 1 and mmdd
				// as 3, while yymm showed as 2 in the test above.
				Field<ComboBox>(dlg, "cb_Date1").Text = "yymmdd";
				Field<TextBox>(dlg, "tb_Extension1").Text = "*.csv";
				Field<TextBox>(dlg, "tb_Path2").Text = "in2";
				Field<ComboBox>(dlg, "cb_Date2").Text = "mmdd";
				// rb_After2 means delete after sending, saved as AfterExec 2; tb_Path3 is expected
				// to be disabled while it is chosen.
				Field<RadioButton>(dlg, "rb_After2").Checked = true;
				Assert.False(Field<TextBox>(dlg, "tb_Path3").Enabled);
				Click(dlg, "bt_OK_Click");
			});

			FolderSettingClass saved = ProgramFiles.Read<FolderSettingClass>(CommonClass.FolderSetFile);
			Assert.Equal("in1", saved.Path1);
			Assert.Equal(1, saved.Path1_Date);
			Assert.Equal(3, saved.Path2_Date);
			Assert.Equal("*.csv", saved.Extension1);
			Assert.Equal(2, saved.AfterExec);
			Assert.Equal("Path1: in1\\yymmdd", Text(frm, "lb_Path1"));
			Assert.Equal("Path2: in2\\mmdd", Text(frm, "lb_Path2"));
			Assert.Equal("送信後削除", Text(frm, "lb_AfterPath1"));
			frm.Dispose();

			// a settings file that can't be read is left closed, so that OK can write a new one
			File.WriteAllText(CommonClass.FolderSetFile, "<broken");
			// The form is rebuilt on the broken file without asserting that no dialog appeared,
			// since reading the file may raise one.
			CloseModals(() => frm = new MainFrm());
			HandleModals(() => Click(frm, "menu_Folder_Click"), dlg =>
			{
				Field<TextBox>(dlg, "tb_Path1").Text = "again";
				Click(dlg, "bt_OK_Click");
			});
			Assert.Equal("again", ProgramFiles.Read<FolderSettingClass>(CommonClass.FolderSetFile).Path1);
			frm.Dispose();
		}

		[Fact]
		public void EnablingSchedulesNextSendByTheIntervalRules()
		{
			// now is read once, and every expected time below is built from it.
			DateTime now = DateTime.Now;
			// IsOnceDay stays false, so the hourly rule applies, with its slot at the current
			// minute of each hour.
			ProgramFiles.Write(new SendSettingClass { SendPass = CryptoClass.EncryptString(""), EveryMinute = now.Minute }, CommonClass.SendSetFile);
			MainFrm frm = Start();

			Field<CheckBox>(frm, "cb_Enable").Checked = true;
			Assert.Equal("status: ACTIVE", Status(frm, "statusBarPanel3"));
			DateTime next = Field<DateTime>(frm, "NextSendTime");
			// hourly: the slot of this minute has begun, so the next is an hour on
			Assert.Equal(new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).AddHours(1), next);
			Assert.Equal("Next Send Time: " + next.ToString("MM/dd HH:mm"), Status(frm, "statusBarPanel2"));

			// once a day at the current minute: tomorrow; a minute later: today
			frm.mailmanage.sendsetting.IsOnceDay = true;
			frm.mailmanage.sendsetting.OnceHour = now.Hour;
			frm.mailmanage.sendsetting.OnceMinute = now.Minute;
			// RtnNextSndTime is called directly, so the changed settings are checked without
			// toggling the checkbox again. Seconds are dropped from the expected time.
			Assert.Equal(now.Date.AddDays(1).AddHours(now.Hour).AddMinutes(now.Minute), (DateTime)Call(frm, "RtnNextSndTime"));
			DateTime later = now.AddMinutes(2);
			frm.mailmanage.sendsetting.OnceHour = later.Hour;
			frm.mailmanage.sendsetting.OnceMinute = later.Minute;
			// If two minutes on crosses midnight, the later time falls tomorrow, so the same-day
			// case is checked only when both times share a date.
			if (later.Date == now.Date)
				Assert.Equal(later.Date.AddHours(later.Hour).AddMinutes(later.Minute), (DateTime)Call(frm, "RtnNextSndTime"));

			// Disabling returns the status to standby and clears the next-send panel.
			Field<CheckBox>(frm, "cb_Enable").Checked = false;
			Assert.Equal("status: STANDBY", Status(frm, "statusBarPanel3"));
			Assert.Equal("Next Send Time: ---", Status(frm, "statusBarPanel2"));
			frm.Dispose();
		}

		[Fact]
		public void TrayHidesWindowAndFormShowBringsItBack()
		{
			MainFrm frm = Start();
			// Sending to the tray minimizes the form and hides it from the taskbar; notifyIcon1 is
			// the icon while sending is not enabled.
			Click(frm, "bt_SetTray_Click");
			Assert.Equal(FormWindowState.Minimized, frm.WindowState);
			Assert.False(frm.ShowInTaskbar);
			Assert.True(Field<NotifyIcon>(frm, "notifyIcon1").Visible);

			Click(frm, "menu_FormShow_Click");
			Assert.Equal(FormWindowState.Normal, frm.WindowState);
			Assert.True(frm.ShowInTaskbar);
			Assert.False(Field<NotifyIcon>(frm, "notifyIcon1").Visible);

			// While enabled, the tray uses notifyIcon2 instead. The form is shown again before it
			// is disposed.
			Field<CheckBox>(frm, "cb_Enable").Checked = true;
			Click(frm, "bt_SetTray_Click");
			Assert.True(Field<NotifyIcon>(frm, "notifyIcon2").Visible);
			Click(frm, "menu_FormShow_Click");
			frm.Dispose();
		}

		[Fact]
		public void ClosingSavesStartSettingsAndNextStartRestoresThem()
		{
			MainFrm frm = Start();
			Field<CheckBox>(frm, "cb_Enable").Checked = true;
			Field<CheckBox>(frm, "cb_StartTray").Checked = true;
			// The form is shown before Close so that the closing path runs and writes the start
			// settings file.
			frm.Show();
			frm.Close();

			StartSettingClass saved = ProgramFiles.Read<StartSettingClass>(CommonClass.StartSetFile);
			Assert.True(saved.Active);
			Assert.True(saved.TaskTray);

			// A new form restores from that file: enabled, active, and started minimized with the
			// active tray icon showing.
			MainFrm again = Start();
			Assert.True(Field<CheckBox>(again, "cb_Enable").Checked);
			Assert.Equal("status: ACTIVE", Status(again, "statusBarPanel3"));
			Assert.Equal(FormWindowState.Minimized, again.WindowState);
			Assert.True(Field<NotifyIcon>(again, "notifyIcon2").Visible);
			again.Dispose();
		}

		[Fact]
		public void HelpMenuOpensAboutAndTheHelpFile()
		{
			MainFrm frm = Start();
			// Each entry of seen is a caption, a bar, then the text, so the About box is
			// recognised by its caption.
			List<string> seen = CloseModals(() => Click(frm, "menu_About_Click"));
			Assert.StartsWith("About|", seen[0]);
			Assert.Contains("Kansoku Mail [send] Version 1.00", seen[0]);

			// The help viewer is replaced by a shell script in its own temp folder that writes its
			// first argument to a file named opened.
			string dir = Path.Combine(Path.GetTempPath(), "viewer-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string viewer = Path.Combine(dir, "viewer.sh");
			File.WriteAllText(viewer, "#!/bin/sh\necho \"$1\" > \"" + dir + "/opened\"\n");
			// The script has to be executable before it can be started as the viewer.
			System.Diagnostics.Process.Start("chmod", "+x " + viewer).WaitForExit();
			// The help menu is expected to start the program named by MONO_HELP_VIEWER, passing
			// the help file path.
			Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", viewer);
			Click(frm, "menu_Help_Click");
			string opened = Path.Combine(dir, "opened");
			// The viewer runs apart from the test, so the loop waits up to 50 × 100 ms, five
			// seconds, for its output, then pauses once more so the echo can finish writing.
			for (int i = 0; i < 50 && !File.Exists(opened); i++) System.Threading.Thread.Sleep(100);
			System.Threading.Thread.Sleep(100);

			// The viewer must have received the program's help file path, and that file must
			// exist.
			string path = File.ReadAllText(opened).Trim();
			Assert.Equal(CommonClass.HelpFile, path);
			Assert.True(File.Exists(path));
			Directory.Delete(dir, true);
			frm.Dispose();
		}
	}
}
