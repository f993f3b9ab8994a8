/*
 * Sends mail over SMTP through the System.Web.Mail API and can also log in to a POP3 server.
 * Callers set the server, account and message properties, add files with AddAttachments, then call
 * SendMessage. PopIn is a separate step that opens and closes its own connection. One MailMessage
 * is created per instance and reused, so attachments pile up on it across sends.
 */
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Web.Mail;
using System.Collections;

namespace KansokuMailSnd1
{
	/// <summary>
	/// MailSendClass の概要の説明です。
	/// </summary>
	public class MailSendClass
	{
		private string m_SmtpServer;
		private int   m_SmtpPort;
		private bool  m_PopbeforeSmtp;
		private string m_PopServer;
		private int    m_PopPort;
		private string m_PopUser;
		private string m_PopPass;
		private string m_From;
		private string m_To;
		private string m_Body;
		private string m_Subject;
		ArrayList attachlist;
		MailMessage mailmessage;

		public MailSendClass()
		{
			m_PopbeforeSmtp = false;
			attachlist = new ArrayList();
			mailmessage = new MailMessage();
		}
		public string SmtpServer
		{
			set { m_SmtpServer = value; }
			get { return m_SmtpServer; }
		}
		public int SmtpPort
		{
			set { m_SmtpPort = value; }
			get { return m_SmtpPort; }
		}
		public bool PopbeforeSmtp
		{
			set { m_PopbeforeSmtp = value; }
			get { return m_PopbeforeSmtp; }
		}
		public string PopServer
		{
			set { m_PopServer = value; }
			get { return m_PopServer; }
		}
		public int PopPort
		{
			set { m_PopPort = value; }
			get { return m_PopPort; }
		}
		public string PopUser
		{
			set { m_PopUser = value; }
			get { return m_PopUser; }
		}
		public string PopPass
		{
			set { m_PopPass = value; }
			get { return m_PopPass; }
		}
		public string From
		{
			set { m_From = value; }
			get { return m_From; }
		}
		public string To
		{
			set { m_To = value; }
			get { return m_To; }
		}
		public string Body
		{
			set { m_Body = value; }
			get { return m_Body; }
		}
		public string Subject
		{
			set { m_Subject = value; }
			get { return m_Subject; }
		}
		/// <summary>
		/// Returns true only when the greeting, the USER reply and the PASS reply all begin with
		/// +OK. Any connection or read exception returns false.
		/// </summary>
		public bool PopIn()
		{
			
			TcpClient client = new TcpClient();
			try
			{
				client.Connect(m_PopServer,m_PopPort);
			
				//挨拶・USER・PASS の応答がすべて +OK ならログイン成功
				bool login;
				using (StreamReader sr = new StreamReader(client.GetStream()))
				using (StreamWriter sw = new StreamWriter(client.GetStream()))
				{
					// Each command is flushed at once so its reply can be read right after it.
					sw.AutoFlush = true;
					login = sr.ReadLine().StartsWith("+OK");
					sw.Write("USER " + m_PopUser + "\r\n");
					login &= sr.ReadLine().StartsWith("+OK");
					sw.Write("PASS " + m_PopPass + "\r\n");
					login &= sr.ReadLine().StartsWith("+OK");
				}
				client.Close();
				return login;
			}
			catch
			{
				client.Close();
				return false;
			}
		}
		public void SendMessage()
		{
			mailmessage.From = m_From;
			mailmessage.To = m_To;
			mailmessage.Subject = m_Subject;
			mailmessage.BodyEncoding = Encoding.GetEncoding("iso-2022-jp");
			mailmessage.Body = m_Body;

			// SmtpMail.SmtpServer is static, so this value applies to every later send in the
			// process.
			SmtpMail.SmtpServer = m_SmtpServer;
			// The port is passed to the message through a CDO configuration field, not through a
			// property.
			mailmessage.Fields["http://schemas.microsoft.com/cdo/configuration/smtpserverport"] = m_SmtpPort;
			SmtpMail.Send(mailmessage);
		}
		public void AddAttachments(string filename)
		{
			MailAttachment ma = new MailAttachment(filename);
			mailmessage.Attachments.Add(ma);
		}
	}
}
