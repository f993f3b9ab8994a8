/*
 * Exercises the report side: reading and writing cells of an Excel workbook, drawing its records
 * as a bitmap list, and the MailManage run that draws, mails and records a day's report. Each test
 * builds a fresh workbook with ClosedXML in its own temp folder and points CommonClass's static
 * report settings at it. Dispose clears those statics and deletes the folder, so no test sees
 * another's workbook.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ClosedXML.Excel;
using KansokuMailSnd1;
using KansokuMail.Tests.Helpers;
using Xunit;

namespace KansokuMail.Tests
{
	public class ReportMailTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "report-" + Guid.NewGuid().ToString("N"));
		private readonly string book;

		public ReportMailTests()
		{
			// CommonClass is constructed before its static members are used, as ProgramFiles.Reset
			// also does.
			new CommonClass();
			Directory.CreateDirectory(dir);
			book = Path.Combine(dir, "report.xlsx");
			using (XLWorkbook wb = new XLWorkbook())
			{
				IXLWorksheet ws = wb.AddWorksheet("send");
				// records: day, name, count
				object[,] rows = { { 1, "a", 10.4 }, { 1, "b", 3 }, { 2, "c", 7 } };
				for (int r = 0; r < 3; r++)
					for (int c = 0; c < 3; c++)
						ws.Cell(r + 1, c + 1).Value = rows[r, c];
				// H1 and H2 are inputs for the formula in H3. H4 holds 40, used in the MailManage
				// test as the most records one mail carries, and H5 counts the filled cells of
				// column A, 3 here.
				ws.Cell("H1").Value = 0;
				ws.Cell("H2").Value = 0;
				ws.Cell("H3").FormulaA1 = "H1*100+H2";
				ws.Cell("H4").Value = 40;
				ws.Cell("H5").FormulaA1 = "COUNTA(A1:A10)";
				wb.SaveAs(book);
			}
			// These settings are static and outlive each test instance, which is why Dispose sets
			// them back to null.
			CommonClass.ReportSetName = book;
			CommonClass.SendExcelSheetName = "send";
		}

		public void Dispose()
		{
			CommonClass.ReportManagementDir = null;
			CommonClass.ReportSetName = null;
			CommonClass.SendExcelSheetName = null;
			Directory.Delete(dir, true);
		}

		[Fact]
		public void ExcelWritesCellsAndReadsFormulaWithoutSaving()
		{
			ExcelConClass econ = new ExcelConClass();
			econ.OpenExists(book);
			econ.SelectSheet("send");
			econ.SelectCell("H1");
			econ.InputExcel("12");
			econ.SelectCell("H2");
			econ.InputExcel("5");
			econ.SelectCell("H3");
			// Reading H3 returns the formula result from the unsaved inputs: 12 × 100 + 5 = 1205.
			Assert.Equal("1205", econ.InputExcel());
			econ.Close();

			// The workbook on disk still holds 0 in H1, so Close did not save the inputs.
			using (XLWorkbook wb = new XLWorkbook(book))
				Assert.Equal(0, wb.Worksheet("send").Cell("H1").GetDouble());
		}

		[Fact]
		public void ListOfRecordsBecomesBmpWithOneRowPerRecord()
		{
			ListCreate list = new ListCreate();
			list.SetKIindex(0);
			list.SetIndex(2026, 12);
			Assert.True(list.GetList(0, 3));
			// The bitmap is expected to be 240 × 60: 3 × 80 pixels wide, and 20 pixels for each of
			// the three records.
			list.CreateList(3, "0", null);
			string bmpFile = Path.Combine(dir, "list.bmp");
			list.bmpoutPut(bmpFile);

			using (Bitmap bmp = new Bitmap(bmpFile))
			{
				Assert.Equal(3 * 80, bmp.Width);
				Assert.Equal(3 * 20, bmp.Height);
				// day 1 rows share a shade, day 2 differs from them
				Color day1 = bmp.GetPixel(200, 5);
				Assert.Equal(day1, bmp.GetPixel(200, 25));
				Assert.NotEqual(day1, bmp.GetPixel(200, 45));
			}

			list.CreateList();
			Assert.Equal(2, list.MyMaxPage);	// days 1 to 2

			// A sheet name that is not in the workbook makes GetList return false.
			CommonClass.SendExcelSheetName = "missing";
			Assert.False(list.GetList(0, 3));
		}

		[Fact]
		public void SendNeedsSendSettingsAndReportLayout()
		{
			SendMailClass send = new SendMailClass();
			// A fresh sender has no send settings and refuses. With settings but no report sheet
			// name, it still refuses.
			Assert.False(send.Send(2026, 12, 1));

			send.sendsettings = new SendSettingClass { ToAddress = "to@example.com", SendId = "me@example.com" };
			CommonClass.SendExcelSheetName = null;
			Assert.False(send.Send(2026, 12, 1));
		}

		[Fact]
		public void MailManageDrawsThisRunsListAndSendsIt()
		{
			DateTime now = DateTime.Now;
			// The cells the manager reads: H1 and H2 the sent counts, H4 the most records per
			// mail, and H5 the record count, 3 from the COUNTA.
			CommonClass.ReportManagementDir = dir;
			CommonClass.SentCountCell = "H1";
			CommonClass.SentCountDayCell = "H2";
			CommonClass.SentCountCell2 = "H4";
			CommonClass.SentCountCell3 = "H5";
			// The manager expects a layout bitmap in a year-and-month folder, named by the
			// two-digit day; a blank 4 × 4 image is enough.
			string month = Path.Combine(dir, now.Year + "年" + now.Month + "月度");
			Directory.CreateDirectory(month);
			using (Bitmap layout = new Bitmap(4, 4))
				layout.Save(Path.Combine(month, now.Day.ToString("D2") + ".bmp"));
			string first = Path.Combine(Application.StartupPath, "firstmail-temp.bmp");
			// Earlier output images and the day table are removed so that each check reflects only
			// this run.
			File.Delete(first);
			File.Delete(Path.Combine(Application.StartupPath, "nextmail-temp.bmp"));
			File.Delete(CommonClass.DaySetFile);

			MailManage manage = new MailManage();
			manage.sendsetting = new SendSettingClass { ToAddress = "to@example.com", SendId = "me@example.com", SendPass = "pw" };
			var seen = FormTestHelper.CloseModals(manage.doManageeSend);

			// this run's list was drawn and the mail went to the SSL sender, which has no server
			// here: the send is reported as failed, and not recorded as done
			Assert.Equal("観測メール-送信|送信に失敗しました、QMを呼んでください", seen[0]);
			Assert.Equal("観測メール-送信|本日分の集計メールの送信には失敗しました。", seen[1]);
			// The first mailed image is 20 pixels per record, so three records give a height of
			// 60.
			using (Bitmap sent = new Bitmap(first))
				Assert.Equal(3 * 20, sent.Height);
			// A failed send writes no day table, so the day is not marked as sent.
			Assert.Null(manage.DayTable_Read());

			// a later run draws its own records, not the earlier ones
			using (XLWorkbook wb = new XLWorkbook(book))
			{
				wb.Worksheet("send").Range("A3:C3").Clear();
				wb.Save();
			}
			FormTestHelper.CloseModals(manage.doManageeSend);
			using (Bitmap sent = new Bitmap(first))
				Assert.Equal(2 * 20, sent.Height);

			// more records than the most a mail carries: the first mail carries that many
			using (XLWorkbook wb = new XLWorkbook(book))
			{
				// Lowering H4 to 1 limits the first mail to one record.
				wb.Worksheet("send").Cell("H4").Value = 1;
				wb.Save();
			}
			FormTestHelper.CloseModals(manage.doManageeSend);
			using (Bitmap sent = new Bitmap(first))
				Assert.Equal(1 * 20, sent.Height);

			// records that can't be read are not mailed
			File.Delete(first);
			using (XLWorkbook wb = new XLWorkbook(book))
			{
				wb.Worksheet("send").Cell("D1").FormulaA1 = "NOSUCHFUNCTION()";
				wb.Save();
			}
			seen = FormTestHelper.CloseModals(manage.doManageeSend);
			Assert.Equal("観測メール-送信|送信するデータの取得に失敗しました。QMを呼んでください。", seen[0]);
			Assert.DoesNotContain("観測メール-送信|送信に失敗しました、QMを呼んでください", seen);
			// The first image was deleted beforehand and nothing drew a new one.
			Assert.False(File.Exists(first));
			File.Delete(CommonClass.DaySetFile);
		}

		[Fact]
		public void MailManageWritesAndReadsItsDayTable()
		{
			File.Delete(CommonClass.DaySetFile);
			// dayint is the day key stored in the table; with no file, reading returns null.
			MailManage manage = new MailManage { dayint = 20261213 };
			Assert.Null(manage.DayTable_Read());

			// The two flags are kept separately: isSent(true) reports the first and isSent(false)
			// the second.
			manage.DayTable_Write(true, false);
			DayTable dt = manage.DayTable_Read();
			Assert.Equal(20261213, dt.dayint);
			Assert.True(dt.isSent(true));
			Assert.False(dt.isSent(false));

			// nothing to send without send settings
			manage.doManageeSend();
			// The run without send settings leaves the stored table unchanged.
			Assert.Equal(20261213, manage.DayTable_Read().dayint);
			File.Delete(CommonClass.DaySetFile);
		}
	}
}
