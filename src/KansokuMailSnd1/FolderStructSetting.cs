/*
 * Holds two path strings, each paired with a byte value, plus a fixed version string. It can be
 * built empty or copied field by field from a FolderSettingClass, and it exposes read/write
 * properties suited to XmlSerializer.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace KansokuMailSnd1
{
	/// <summary>
	/// FolderSettingClassStruct の概要の説明です。
	/// </summary>
	public class FolderStructSetting
	{
		private string m_Path1;
		private string m_Path2;
		private byte m_Path1_Date;
		private byte m_Path2_Date;
		private string m_Version;

		public FolderStructSetting()
		{
			m_Version = "1.00";
		}
		public FolderStructSetting(FolderSettingClass fsc)
		{
			m_Path1 = fsc.Path1;
			m_Path2 = fsc.Path2;
			m_Path1_Date = fsc.Path1_Date;
			m_Path2_Date = fsc.Path2_Date;
			m_Version = "1.00";
		}

		public string Path1
		{
			get { return m_Path1; }
			set { m_Path1 = value; }
		}
		public string Path2
		{
			get { return m_Path2; }
			set { m_Path2 = value; }
		}
		public byte Path1_Date
		{
			get { return m_Path1_Date; }
			set { m_Path1_Date = value; }
		}
		public byte Path2_Date
		{
			get { return m_Path2_Date; }
			set { m_Path2_Date = value; }
		}
		/// <summary>
		/// Read-only: only the constructors set it, always to "1.00".
		/// </summary>
		public string Version
		{
			get { return m_Version; }
		}
			
	}
}
