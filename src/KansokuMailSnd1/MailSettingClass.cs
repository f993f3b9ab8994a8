/*
 * Holds the mail account settings that MailSetDlg edits and stores as XML: SMTP server and port,
 * sender address, a POP-before-SMTP flag, and the POP3 server, port, user and password.
 */
using System;
using System.Xml.Serialization;
namespace KansokuMailSnd1
{
	/// <summary>
	/// MailSettingClass の概要の説明です。
	/// </summary>
	public class MailSettingClass : System.ICloneable
	{
		private string m_SmtpServer;
		private int m_SmtpPort;
		private string m_Address;
		private bool m_IsPop;
		private string m_PopServer;
		private int m_PopPort;
		private string m_PopUser;
		private string m_PopPass;
		/// <summary>
		/// Defaults are the standard SMTP (25) and POP3 (110) ports; the strings start null.
		/// </summary>
		public MailSettingClass()
		{
			m_SmtpPort = 25;
			m_PopPort = 110;
		}
		public string SmtpServer
		{
			get { return m_SmtpServer; }
			set { m_SmtpServer = value; }
		}
		public int SmtpPort
		{
			get { return m_SmtpPort; }
			set { m_SmtpPort = value; }
		}
		public string Address
		{
			get { return m_Address; }
			set { m_Address = value; }
		}
		public bool IsPop
		{
			get { return m_IsPop; }
			set { m_IsPop = value; }
		}
		public string PopServer
		{
			get { return m_PopServer; }
			set { m_PopServer = value; }
		}
		public int PopPort
		{
			get { return m_PopPort; }
			set { m_PopPort = value; }
		}
		public string PopUser
		{
			get { return m_PopUser; }
			set { m_PopUser = value; }
		}
		public string PopPass
		{
			get { return m_PopPass; }
			set { m_PopPass = value; }
		}
		/// <summary>
		/// Makes a shallow copy with MemberwiseClone. Every field is a string, int or bool, so
		/// assigning to the copy never changes the original.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}

	}
}
