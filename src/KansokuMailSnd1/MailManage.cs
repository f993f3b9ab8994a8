/*
 * On each call, decides whether a summary mail is due and sends it through SendMailClass,
 * recording the sent day in an XML file at CommonClass.DaySetFile. A due check reads that file and
 * compares its stored day number with the dayint property, combined with the IsPrevSentOnce or
 * IsPrevSentEvery flag; a missing file counts as due. dayint and both flags are set from outside.
 * sendsetting must be assigned before doManageeSend does anything, since its setter also hands the
 * settings to the mail sender.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;

namespace KansokuMailSnd1
{
    public class MailManage
    {
        /**private member**/
        private int m_dayint;
        private bool m_IsPrevSentOnce;
        private bool m_IsPrevSentEvery;
        private SendSettingClass m_sendsetting;

        //メール送信オブジェクト
        private SendMailClass sendmail = new SendMailClass();
        //送信管理テーブル
        public int dayint
        {
            get { return m_dayint; }
            set { m_dayint = value; }
        }
        public bool IsPrevSentOnce
        {
            get { return m_IsPrevSentOnce; }
            set { m_IsPrevSentOnce = value; }
        }
        public bool IsPrevSentEvery
        {
            get { return m_IsPrevSentEvery; }
            set { m_IsPrevSentEvery = value; }
        }
        public SendSettingClass sendsetting
        {
            get { return m_sendsetting; }
            // Keeps this object and the mail sender on the same settings instance, so assigning
            // here is enough to change what mail goes out.
            set { m_sendsetting = value; sendmail.sendsettings = value; }
        }

        public MailManage()
        {

        }
        public void doManageeSend()			//acts only sequence trigger(30sec interval)
        {
            // Without settings, IsNeedSend(bool) would dereference null below, so nothing runs.
            if (m_sendsetting == null)
                return;

            // Up to four checks run in one call and each can send. After a successful send, the
            // file holds the current dayint, so later checks in the same call can pass only
            // through their flag test.
            if (IsNeedSend(false))
                if (sendmail.Send(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day))
                    DayTable_Write(false, false);
                else
                    MessageBox.Show("本日分の集計メールの送信には失敗しました。", CommonClass.AppName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            if (IsNeedSend(true))
                if (sendmail.Send(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day))
                    DayTable_Write(true, false);
                else
                    MessageBox.Show("本日分の集計メールの送信には失敗しました。", CommonClass.AppName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            if (IsNeedSend(false, true))
            {
                // On day 1 the month-start send below already covers today, so today's report is
                // skipped to avoid mailing the same day twice; on any other day both today's
                // report and the day-1 report go out.
                if (DateTime.Now.Day != 1)
                {
                    if (sendmail.Send(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day))
                        DayTable_Write(false, true);
                    else
                        MessageBox.Show("本日分の集計メールの送信には失敗しました。", CommonClass.AppName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                if (sendmail.Send(DateTime.Now.Year, DateTime.Now.Month, 1))
                    DayTable_Write(false, true);
                else
                    MessageBox.Show("月初分の集計メールの送信には失敗しました。", CommonClass.AppName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            if (IsNeedSend(true, true))
            {
                if (DateTime.Now.Day != 1)
                {
                    if (sendmail.Send(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day))
                        DayTable_Write(true, true);
                    else
                        MessageBox.Show("本日分の集計メールの送信には失敗しました。", CommonClass.AppName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                if (sendmail.Send(DateTime.Now.Year, DateTime.Now.Month, 1))
                    DayTable_Write(true, true);
                else
                    MessageBox.Show("月初分の集計メールの送信には失敗しました。", CommonClass.AppName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        //===送信が必要かどうかの判定===//
        private bool IsNeedSend(bool BySetting, bool IsOnceDay)
        {									//見るのは、送信日、送信済みか
            // With BySetting true the check stops unless IsOnceDay is true; with false it goes
            // straight to the file.
            if (BySetting)				//setting magnanger
            {
                if (IsOnceDay != true)		//setting once per day
                    return false;
            }

            DayTable dt = DayTable_Read();
            if (dt == null)
            {
                //送信管理ファイルが存在しない
                return true;
            }
            //送信管理ファイルが存在する

            bool IsNeed;
            // doManageeSend calls this overload only with IsOnceDay true, so the flag consulted
            // from there is IsPrevSentOnce.
            if (IsOnceDay)
                IsNeed = m_IsPrevSentOnce;
            else
                IsNeed = m_IsPrevSentEvery;
            // Due when the stored day differs from dayint or the chosen flag is true, e.g. stored
            // 15 and dayint 16 gives true, while both 16 with the flag false gives false; only the
            // file's day number is compared, not its flags.
            if ((dt.dayint != dayint) || IsNeed)     //送信日か・送信済みか
                return true;
            else
                return false;
        }

        private bool IsNeedSend(bool BySetting)
        {									//見るのは、送信日、送信済みか
            if (BySetting)				//setting Management
            {
                // The settings' IsOnceDay decides both whether a BySetting check may proceed and
                // which flag is used below.
                if (m_sendsetting.IsOnceDay != true)		//setting once per day
                    return false;
            }

            DayTable dt = DayTable_Read();
            if (dt == null)
            {
                //送信管理ファイルが存在しない
                return true;
            }

            bool IsNeed;
            if (m_sendsetting.IsOnceDay)
                IsNeed = m_IsPrevSentOnce;
            else
                IsNeed = m_IsPrevSentEvery;
            if ((dt.dayint != dayint) || IsNeed)     //送信日か・送信済みか
                return true;
            else
                return false;
        }

        //送信管理ファイルを作成する
        public void DayTable_Write(bool issentonce, bool issents)
        {
            DayTable dt = new DayTable();
            dt.dayint = dayint;
            dt.setIsSent(issentonce, issents);
            // FileMode.Create replaces any earlier file, so only the latest day and flags are
            // kept.
            FileStream fs = new FileStream(CommonClass.DaySetFile, FileMode.Create, FileAccess.Write);
            XmlSerializer serializer = new XmlSerializer(typeof(DayTable));
            serializer.Serialize(fs, dt);
            fs.Close();
        }
        public void DayTable_Write(DayTable dt)
        {
            FileStream fs = new FileStream(CommonClass.DaySetFile, FileMode.Create, FileAccess.Write);
            XmlSerializer serializer = new XmlSerializer(typeof(DayTable));
            serializer.Serialize(fs, dt);
            fs.Close();
        }
        public DayTable DayTable_Read()
        {
            // Null tells IsNeedSend the file is missing, which it treats as due.
            if (!File.Exists(CommonClass.DaySetFile))
                return null;

            FileStream fs = new FileStream(CommonClass.DaySetFile, FileMode.Open, FileAccess.Read);
            XmlSerializer serializer = new XmlSerializer(typeof(DayTable));
            // A malformed file makes Deserialize throw out of this method.
            DayTable dt = (DayTable)serializer.Deserialize(fs);
            fs.Close();
            return dt;
        }
    }
}
