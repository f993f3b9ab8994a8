/*
 * Holds one task-tray flag as a public read/write property, like StartSettingClass without Active.
 */
using System.Xml.Serialization;
using System.Windows.Forms;


namespace KansokuMailSnd1
{
    public class StartSettingClass1
    {
        bool m_TaskTray;

        public bool TaskTray
        {
            get { return m_TaskTray; }
            set { m_TaskTray = value; }
        }
    }
}
