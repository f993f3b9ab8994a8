/*
 * Builds and sends the summary mail for a given day. It first checks that the day's report bitmap
 * exists, then reads from an Excel workbook how many entries the day has and how many fit on one
 * page. Each page is rendered to a temporary BMP and mailed as an inline image. Send stores year,
 * month and day in fields that CreatePage later reads, so pages are built inside a Send call. When
 * the count exceeds the page maximum, the entries are split into ranges, with the first range
 * going in mail1 and the second in mail2.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Mail;
using System.Drawing;
using System.Windows.Forms;

namespace KansokuMailSnd1
{
    public class SendMailClass
    {
        private Bitmap m_bmp = null;
        private SendSettingClass m_sendsettings = null;

        private int m_year;
        private int m_month;
        private int m_day;

        public bool Send(int year, int month, int day)
        {
            if (m_sendsettings == null)				//bcos not set send-settings
                return false;

            m_year = year;
            m_month = month;
            m_day = day;

            // The bitmap serves here as a presence check: no bitmap for the day means no mail.
            m_bmp = GetSendExcelImage(m_year, m_month, m_day);
            if (m_bmp == null)					//bcos not set excel-layout
                return false;

            // These paths match the files CreatePage writes for kikan 0 and 1, so each attachment
            // reads back the page rendered just before it.
            ImageAttachment ia = new ImageAttachment(Application.StartupPath + @"/firstmail-temp.bmp");
            ImageAttachment iaNEW = new ImageAttachment(Application.StartupPath + @"/nextmail-temp.bmp");

            // The HTML body refers to cid:myImage, the ContentId that SendPage gives the linked
            // image.
            AlternateView av = AlternateView.CreateAlternateViewFromString(ia.htmlBody, null, "text/html");
            AlternateView avNEW = AlternateView.CreateAlternateViewFromString(iaNEW.htmlBody, null, "text/html");

            MailMessage mail1 = new MailMessage();
            mail1.Subject			= m_day.ToString() + "日送信分";

            // The subject is the unpadded day number plus a fixed suffix, e.g. day 5 gives "5" and
            // the suffix, encoded in Shift_JIS.
            mail1.SubjectEncoding	    = Encoding.GetEncoding("shift_jis");
            mail1.To.Add(m_sendsettings.ToAddress);
            mail1.From				= new MailAddress(m_sendsettings.SendId);
            mail1.AlternateViews.Add(av);
            mail1.BodyEncoding			= Encoding.Default;

            // mail2 gets the same subject, recipient, sender and encodings as mail1; only its HTML
            // view, and so its image file, differs.
            MailMessage mail2 = new MailMessage();
            mail2.Subject			= System.Convert.ToString(m_day) + "日送信分";

            mail2.SubjectEncoding	    = Encoding.GetEncoding("shift_jis");
            mail2.To.Add(m_sendsettings.ToAddress);
            mail2.From				= new MailAddress(m_sendsettings.SendId);
            mail2.AlternateViews.Add(avNEW);
            mail2.BodyEncoding			= Encoding.Default;

            System.Net.NetworkCredential smtpUserInfo = new System.Net.NetworkCredential(m_sendsettings.SendId, m_sendsettings.SendPass);

            try
            {
                // A count of 0, which also covers an empty or unparsable cell, sends nothing and
                // reports failure.
                int n = GetSentCount(m_year, m_month, m_day);
                if (n == 0)
                    return false;

                //分ける
                int max = GetMaxSent();
                // For example, n 50 and max 30 give ranges 0 to 30 and 30 to 50, sent as mail1 and
                // mail2; the second range is sent only when exactly two ranges exist, so a split
                // into three or more sends only the first.
                if (n > max)
                {
                    List<int> start = new List<int>();
                    List<int> end = new List<int>();
                    DividePage(n, max, out start, out end);

                    if (!SendPage(0, start[0], end[0], ia, av, mail1, smtpUserInfo))
                        return false;

                    if (start.Count == 2)
                    {
                        if (!SendPage(1, start[1], end[1], iaNEW, avNEW, mail2, smtpUserInfo))
                            return false;
                    }
                }
                else
                {
                    if (!SendPage(0, 0, n, ia, av, mail1, smtpUserInfo))
                        return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        //ページを描いて、その画像を付けたメールを送る
        private bool SendPage(int kikan, int start, int end, ImageAttachment ia, AlternateView av, MailMessage mail, System.Net.NetworkCredential smtpUserInfo)
        {
            // Rendering writes the temporary BMP that ia.imageStream then reads back from disk.
            if (!CreatePage(kikan, start, end, ia.bmpmain))
                return false;
            System.IO.Stream stream = ia.imageStream;
            if (stream == null)
                return false;
            LinkedResource img = new LinkedResource(stream, ia.type);
            img.ContentId = "myImage";
            av.LinkedResources.Add(img);
            // A SendMail with no host configures SMTP from the application configuration.
            SendMail smail = new SendMail();
            return smail.Send(mail, smtpUserInfo);
        }
        private Bitmap GetSendExcelImage(int year, int month, int day)
        {
            if (CommonClass.SendExcelSheetName == null || CommonClass.SendExcelSheetName == "")
                return null;

            string filepath;
            // The path is ReportManagementDir, then year and month folder, then the day in two
            // digits, e.g. day 5 gives 05.bmp while the month stays unpadded.
            filepath = CommonClass.ReportManagementDir + @"/";
            filepath += year.ToString() + @"年";
            filepath += month.ToString() + @"月度/";
            filepath += day.ToString("D2");
            filepath += @".bmp";
            try
            {
                Image img = Bitmap.FromFile(filepath);
                // Copying into a new Bitmap and disposing the loaded image releases the file lock;
                // the top-left pixel's color is then made transparent. A missing or unreadable
                // file returns null.
                Bitmap bmp = new Bitmap(img);
                img.Dispose();
                bmp.MakeTransparent(bmp.GetPixel(0, 0));
                return bmp;
            }
            catch (Exception)
            {
                return null;
            }
        }
        public SendSettingClass sendsettings
        {
            set { m_sendsettings = value; }
        }
        private int GetSentCount(int year, int month, int day)
        {
            ExcelConClass econ = new ExcelConClass();
            econ.OpenExists(CommonClass.ReportSetName);
            econ.SelectSheet(CommonClass.SendExcelSheetName);

            // Month and day are written into two cells before the third cell is read back; an
            // empty result gives 0, and a non-integer one also gives 0 through the catch.
            econ.SelectCell(CommonClass.SentCountCell);
            econ.InputExcel(month.ToString());	//当日のデータを取得できるようにパラメータ指定
            econ.SelectCell(CommonClass.SentCountDayCell);
            econ.InputExcel(day.ToString());
            econ.SelectCell(CommonClass.SentCountCell3);
            string str = econ.InputExcel();
            try
            {
                econ.Close();
                if (str == null || str == "")
                    return 0;
                else
                    return int.Parse(str);
            }
            catch
            {
                return 0;
            }
        }
        private int GetMaxSent()
        {
            ExcelConClass econ = new ExcelConClass();
            econ.OpenExists(CommonClass.ReportSetName);
            econ.SelectSheet(CommonClass.SendExcelSheetName);
            econ.SelectCell(CommonClass.SentCountCell2);
            string str = econ.InputExcel();
            try
            {
                econ.Close();
                // A maximum that does not parse as an integer gives 0.
                return int.Parse(str);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Splits x entries into consecutive start and end offsets, where each end is the next
        /// start and full pages hold max entries. When the remainder after the full pages is over
        /// NEXT_SENT, it is cut into a 40-entry page plus whatever is left. Trace x 150, max 100: 0
        /// to 100 leaves 50, which fits max but exceeds 40, giving 100 to 140 and 140 to 150. With
        /// x 50 and max 30, 0 to 30 leaves 20, ending with 30 to 50.
        /// </summary>
        private void DividePage(int x, int max, out List<int> start, out List<int> end)
        {
            start = new List<int>();
            end = new List<int>();

            if (x <= max)
            {
                start.Add(0);
                end.Add(x);
                return;
            }

            //分ける
            const int NEXT_SENT = 40;
            while (true)
            {
                start.Add(end.Count == 0 ? 0 : end[end.Count - 1]);	//前のページの続きから
                end.Add(start[start.Count - 1] + max);
                // Subtracts this page's size, end minus start, from the entries still to place.
                x = x - end[end.Count - 1] + start[start.Count - 1];	//残り取らなければならない件数
                if (!(max < x))		//次が最後の処理になる時
                {
                    if (x > NEXT_SENT)
                    {
                        start.Add(end[end.Count - 1]);
                        end.Add(start[start.Count - 1] + NEXT_SENT);
                        x = x - end[end.Count - 1] + start[start.Count - 1];
                        if (x > 0)
                        {
                            start.Add(end[end.Count - 1]);
                            end.Add(start[start.Count - 1] + x);
                        }
                    }
                    else
                    {
                        start.Add(end[end.Count - 1]);
                        end.Add(start[start.Count - 1] + x);
                    }
                    return;
                }
            }
        }
        /// <summary>
        /// Shows a dialog and returns false when GetList fails, so no mail goes out for a page
        /// without data; kikan 0 writes the first-mail file and any other value writes the
        /// next-mail file.
        /// </summary>
        private bool CreatePage(int kikan, int start, int end, Bitmap bmparay)
        {
            ListCreate lcre = new ListCreate();
            lcre.SetKIindex(kikan);
            lcre.SetIndex(m_year, m_month);
            if (!lcre.GetList(start, end))
            {
                MessageBox.Show("送信するデータの取得に失敗しました。QMを呼んでください。", CommonClass.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;	//データのないページは送らない
            }
            lcre.CreateList(4, "0", bmparay);

            if (kikan == 0)		//firstmail
            {
                lcre.bmpoutPut(Application.StartupPath + @"/firstmail-temp.bmp");
            }
            else			//nextmail
            {
                lcre.bmpoutPut(Application.StartupPath + @"/nextmail-temp.bmp");
            }
            return true;
        }
    }
}
