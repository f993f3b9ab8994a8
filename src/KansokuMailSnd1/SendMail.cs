/*
 * Sends one prepared MailMessage over SMTP with SSL and the given credentials, reporting any
 * failure with an error dialog and a false result rather than an exception.
 */
using System;
using System.Net.Mail;
using System.Windows.Forms;

namespace KansokuMailSnd1
{
    public class SendMail
    {
        private string _host; // SMTPホスト名
        private int _port; // SMTPポート番号

        /// <summary>
        /// A null host and port -1 mark "not configured"; Send then uses SmtpClient's parameterless
        /// form, which takes its settings from the application configuration.
        /// </summary>
        public SendMail()
        {
            _host = null;
            _port = -1;
        }

        public SendMail(string smtpServer, int smtpPort)
        {
            _host = smtpServer;
            _port = smtpPort;
        }
        public bool Send(MailMessage mail, System.Net.NetworkCredential smtpUserInfo)
        {
            try
        {
                SmtpClient client;
                // A host with port -1 uses SmtpClient's default port; a host with a port uses that
                // pair.
                if (_host == null)
                    client = new SmtpClient();
                else
                    if (_port == -1)
                    client = new SmtpClient(_host);
                else
                    client = new SmtpClient(_host, _port);

                client.Credentials = smtpUserInfo;
                // SSLを使う
                client.EnableSsl = true;

                try
                {
                    client.Send(mail);
                }
                catch
                {
                    // The inner catch covers the send itself and the outer one covers building the
                    // client; both show the same blocking dialog and return false.
                    MessageBox.Show("送信に失敗しました、QMを呼んでください", CommonClass.AppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

            }
            catch (Exception )
            {
                MessageBox.Show("送信に失敗しました、QMを呼んでください",CommonClass.AppName,MessageBoxButtons.OK,MessageBoxIcon.Error);
                return false;
            }
            return true;
        }
    }
}
