/*
 * Dialog for editing the mail-send settings: address, sender ID, password, and either a daily hour
 * and minute or an hourly minute. OK validates all three time fields and writes the settings to an
 * XML file, with the password passed through CryptoClass.EncryptString. It then hands the new
 * settings to the parent's mailmanage. SendSetting_Read reverses the file step and falls back to
 * empty settings on any failure. The parent window is re-enabled on OK, on Cancel and whenever the
 * form is closing.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;

using KansokuMailSnd1;

namespace KansokuMailSnd1
{
	public class SendSetDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton rb_Interval;
		private System.Windows.Forms.RadioButton rb_Interval2;
		private System.Windows.Forms.TextBox tb_ToAddress;
		private System.Windows.Forms.TextBox tb_ID;
		private System.Windows.Forms.TextBox tb_Pass;
		private System.Windows.Forms.Button bt_OK;
		private System.Windows.Forms.Button bt_Cancel;
		private System.Windows.Forms.TextBox tb_EveryMinute;
		private System.Windows.Forms.TextBox tb_OnceMinute;
		private System.Windows.Forms.TextBox tb_OnceHour;
		private MainFrm	parentwin;

		private System.ComponentModel.Container components = null;

		public SendSetDlg(SendSettingClass ssc,MainFrm parentwindow)
		{
			InitializeComponent();

			this.tb_ToAddress.Text		= ssc.ToAddress;
			this.tb_ID.Text				= ssc.SendId;
			this.tb_Pass.Text			= ssc.SendPass;
			// Setting Checked fires rb_Interval_CheckedChanged, which enables the text boxes for
			// the chosen mode.
			if(ssc.IsOnceDay)
				this.rb_Interval.Checked = true;
			else
				this.rb_Interval2.Checked = true;
			this.tb_OnceHour.Text		= ssc.OnceHour.ToString();
			this.tb_OnceMinute.Text		= ssc.OnceMinute.ToString();
			this.tb_EveryMinute.Text	= ssc.EveryMinute.ToString();
			this.parentwin				= parentwindow;
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
                System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SendSetDlg));
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.tb_EveryMinute = new System.Windows.Forms.TextBox();
			this.tb_OnceMinute = new System.Windows.Forms.TextBox();
			this.tb_OnceHour = new System.Windows.Forms.TextBox();
			this.rb_Interval2 = new System.Windows.Forms.RadioButton();
			this.rb_Interval = new System.Windows.Forms.RadioButton();
			this.tb_ToAddress = new System.Windows.Forms.TextBox();
			this.tb_ID = new System.Windows.Forms.TextBox();
			this.tb_Pass = new System.Windows.Forms.TextBox();
			this.bt_OK = new System.Windows.Forms.Button();
			this.bt_Cancel = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();

			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(104, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "宛先メールアドレス";

			this.label2.Location = new System.Drawing.Point(8, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 16);
			this.label2.TabIndex = 1;
			this.label2.Text = "送信者ID";

			this.label3.Location = new System.Drawing.Point(8, 64);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(92, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "送信者パスワード";

			this.groupBox1.Controls.Add(this.tb_EveryMinute);
			this.groupBox1.Controls.Add(this.tb_OnceMinute);
			this.groupBox1.Controls.Add(this.tb_OnceHour);
			this.groupBox1.Controls.Add(this.rb_Interval2);
			this.groupBox1.Controls.Add(this.rb_Interval);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(8, 88);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(224, 80);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "送信間隔";

			this.tb_EveryMinute.Location = new System.Drawing.Point(152, 48);
			this.tb_EveryMinute.Name = "tb_EveryMinute";
			this.tb_EveryMinute.Size = new System.Drawing.Size(32, 19);
			this.tb_EveryMinute.TabIndex = 7;
			this.tb_EveryMinute.Text = "";

			this.tb_OnceMinute.Location = new System.Drawing.Point(152, 24);
			this.tb_OnceMinute.Name = "tb_OnceMinute";
			this.tb_OnceMinute.Size = new System.Drawing.Size(32, 19);
			this.tb_OnceMinute.TabIndex = 3;
			this.tb_OnceMinute.Text = "";

			this.tb_OnceHour.Location = new System.Drawing.Point(88, 24);
			this.tb_OnceHour.Name = "tb_OnceHour";
			this.tb_OnceHour.Size = new System.Drawing.Size(32, 19);
			this.tb_OnceHour.TabIndex = 2;
			this.tb_OnceHour.Text = "";

			this.rb_Interval2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.rb_Interval2.Location = new System.Drawing.Point(16, 48);
			this.rb_Interval2.Name = "rb_Interval2";
			this.rb_Interval2.Size = new System.Drawing.Size(192, 16);
			this.rb_Interval2.TabIndex = 1;
			this.rb_Interval2.Text = "1時間に1回      　毎時　        分";
			this.rb_Interval2.CheckedChanged += new System.EventHandler(this.rb_Interval_CheckedChanged);

			this.rb_Interval.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.rb_Interval.Location = new System.Drawing.Point(16, 24);
			this.rb_Interval.Name = "rb_Interval";
			this.rb_Interval.Size = new System.Drawing.Size(192, 16);
			this.rb_Interval.TabIndex = 0;
			this.rb_Interval.Text = "1日1回　    　       時           分";
			this.rb_Interval.CheckedChanged += new System.EventHandler(this.rb_Interval_CheckedChanged);

			this.tb_ToAddress.Location = new System.Drawing.Point(112, 16);
			this.tb_ToAddress.Name = "tb_ToAddress";
			this.tb_ToAddress.Size = new System.Drawing.Size(200, 19);
			this.tb_ToAddress.TabIndex = 4;
			this.tb_ToAddress.Text = "";

			this.tb_ID.Location = new System.Drawing.Point(112, 40);
			this.tb_ID.Name = "tb_ID";
			this.tb_ID.Size = new System.Drawing.Size(104, 19);
			this.tb_ID.TabIndex = 5;
			this.tb_ID.Text = "";

			this.tb_Pass.Location = new System.Drawing.Point(112, 64);
			this.tb_Pass.Name = "tb_Pass";
			this.tb_Pass.Size = new System.Drawing.Size(104, 19);
			this.tb_Pass.TabIndex = 6;
			this.tb_Pass.Text = "";
			this.tb_Pass.PasswordChar = '*';

			this.bt_OK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bt_OK.Location = new System.Drawing.Point(240, 112);
			this.bt_OK.Name = "bt_OK";
			this.bt_OK.Size = new System.Drawing.Size(72, 24);
			this.bt_OK.TabIndex = 7;
			this.bt_OK.Text = "OK";
			this.bt_OK.Click += new System.EventHandler(this.bt_OK_Click);

			this.bt_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bt_Cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bt_Cancel.Location = new System.Drawing.Point(240, 144);
			this.bt_Cancel.Name = "bt_Cancel";
			this.bt_Cancel.Size = new System.Drawing.Size(72, 24);
			this.bt_Cancel.TabIndex = 8;
			this.bt_Cancel.Text = "キャンセル";
			this.bt_Cancel.Click += new System.EventHandler(this.bt_Cancel_Click);

			this.AcceptButton			= this.bt_OK;
			this.AutoScaleBaseSize		= new System.Drawing.Size(5, 12);
			this.CancelButton			= this.bt_Cancel;
			this.ClientSize				= new System.Drawing.Size(320, 181);
			this.Controls.Add(this.bt_Cancel);
			this.Controls.Add(this.bt_OK);
			this.Controls.Add(this.tb_Pass);
			this.Controls.Add(this.tb_ID);
			this.Controls.Add(this.tb_ToAddress);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle		= System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon					= ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox			= false;
			this.MinimizeBox			= false;
			this.Name					= "SendSetDlg";
			this.ShowInTaskbar			= false;
			this.Text					= "送信設定";
			this.Closing				+= new System.ComponentModel.CancelEventHandler(this.SendSetDlg_Closing);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		/// <summary>
		/// true enables the daily hour and minute boxes and disables the hourly minute box; false
		/// does the opposite.
		/// </summary>
		private void change_rb(bool flag)
		{
			//true->1日1回
			//false->1時間に1回
			if(flag)
			{
				this.tb_OnceHour.Enabled = true;
				this.tb_OnceMinute.Enabled = true;
				this.tb_EveryMinute.Enabled = false;
			}
			else
			{
				this.tb_OnceHour.Enabled = false;
				this.tb_OnceMinute.Enabled = false;
				this.tb_EveryMinute.Enabled = true;
			}
		}
		/// <summary>
		/// Both radio buttons share this handler, so the box state follows rb_Interval alone.
		/// </summary>
		private void rb_Interval_CheckedChanged(object sender, System.EventArgs e)
		{
			if(this.rb_Interval.Checked)
				change_rb(true);
			else
				change_rb(false);
		}
		private void bt_Cancel_Click(object sender, System.EventArgs e)
		{
			parentwin.Enabled = true;
			Close();
		}
		//設定を変更すると
		private void bt_OK_Click(object sender, System.EventArgs e)
		{

			//集計メール送信設定を保存し、メール送信管理クラスにセットする。
			SendSettingClass ssc = new SendSettingClass();
			ssc.ToAddress	= this.tb_ToAddress.Text;
			ssc.SendId		= this.tb_ID.Text;
			ssc.SendPass	= this.tb_Pass.Text;
			ssc.IsOnceDay	= this.rb_Interval.Checked;
			// Each time field is validated even when its box is disabled, so a bad value in the
			// unused mode still blocks OK; on failure the method returns and the dialog stays
			// open.
			if(check_tb(1,this.tb_OnceHour.Text))
				ssc.OnceHour	= int.Parse(this.tb_OnceHour.Text);
			else
				return;
			if(check_tb(2,this.tb_OnceMinute.Text))
				ssc.OnceMinute = int.Parse(this.tb_OnceMinute.Text);
			else
				return;
			if(check_tb(2,this.tb_EveryMinute.Text))
				ssc.EveryMinute = int.Parse(this.tb_EveryMinute.Text);
			else
				return;
			// A write failure only warns; the new settings are still applied below for the running
			// session.
			if(!SendSetting_Write(ssc))
				MessageBox.Show("設定ファイル書き込みに失敗しました",CommonClass.AppName,MessageBoxButtons.OK,MessageBoxIcon.Warning);

			// Through the sendsetting setter, this also updates the SendMailClass that the manager
			// holds.
			parentwin.mailmanage.sendsetting = ssc;

			parentwin.Enabled = true;
			Close();
		}
		private void SendSetDlg_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			parentwin.Enabled = true;
		}
		private bool SendSetting_Write(SendSettingClass ssc)
		{
			// The encrypted password goes into a memberwise copy, so the live settings keep the
			// plain one; reassigning the string on the copy leaves the original untouched.
			SendSettingClass tmpssc = (SendSettingClass)ssc.Clone();
			tmpssc.SendPass = CryptoClass.EncryptString(tmpssc.SendPass);

			string path = CommonClass.SendSetFile;
			try
			{
				System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(SendSettingClass));
				// FileMode.Create overwrites the previous settings file.
				using (System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Create))
				{
					serializer.Serialize(stream, tmpssc);
				}
			}
			catch(Exception)
			{
				return false;
			}
			return true;
		}
		public static SendSettingClass SendSetting_Read()
		{
			string path = CommonClass.SendSetFile;
			SendSettingClass ssc;
			try
			{
				System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(SendSettingClass));
				using (System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open))
				{
					ssc = (SendSettingClass)serializer.Deserialize(stream);
				}
				// Decrypting after deserializing restores the plain password that the SMTP
				// credentials use.
				ssc.SendPass = CryptoClass.DecryptString(ssc.SendPass);
			}
			catch
			{
				// Any failure, including a missing file, bad XML or a failed decrypt, discards the
				// file's contents and returns defaults: null strings, IsOnceDay false and zero
				// times.
				MessageBox.Show("送信設定ファイルを正常に読み込めませんでした。",CommonClass.AppName,MessageBoxButtons.OK,MessageBoxIcon.Stop);
				ssc = new SendSettingClass();	//とりあえず、ファイルの中身は捨ててしまう。
				return ssc;
			}
			return ssc;
		}
		/// <summary>
		/// kind 1 checks an hour in 0 to 23 and any other kind a minute in 0 to 59; e.g. "24" as an
		/// hour, "60" as a minute, "-1" or "1.5" are each rejected with a dialog.
		/// </summary>
		private bool check_tb(byte kind,string str)
		{
			int val;

			try
			{
				val = int.Parse(str);
			}
			catch
			{
				MessageBox.Show("時・分には整数を入力してください",CommonClass.AppName,MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return false;
			}
			if(val < 0)
			{
				MessageBox.Show("時・分には0以上の整数を入力してください",CommonClass.AppName,MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return false;
			}
			if(kind == 1)			//hour
			{
				if(val > 23)
				{
					MessageBox.Show("時には0～23の整数を入力してください",CommonClass.AppName,MessageBoxButtons.OK,MessageBoxIcon.Warning);
					return false;
				}
			}
			else				//minute
			{
				if(val > 59)
				{
					MessageBox.Show("分には0～59の整数を入力してください",CommonClass.AppName,MessageBoxButtons.OK,MessageBoxIcon.Warning);
					return false;
				}
			}
			return true;
		}
	}

    /// <summary>
    /// Keeps every setting as a public read/write property so XmlSerializer can write and read it;
    /// the shallow Clone is enough because the members are strings, bools and ints.
    /// </summary>
    public class SendSettingClass : System.ICloneable
    {
        private string m_ToAddress;
        private string m_SendId;
        private string m_SendPass;
        private bool m_IsOnceDay;
        private int m_OnceHour;
        private int m_OnceMinute;
        private int m_EveryMinute;

        public string ToAddress
        {
            get { return m_ToAddress; }
            set { m_ToAddress = value; }
        }
        public string SendId
        {
            get { return m_SendId; }
            set { m_SendId = value; }
        }
        public string SendPass
        {
            get { return m_SendPass; }
            set { m_SendPass = value; }
        }
        public bool IsOnceDay
        {
            get { return m_IsOnceDay; }
            set { m_IsOnceDay = value; }
        }
        public int OnceHour
        {
            get { return m_OnceHour; }
            set { m_OnceHour = value; }
        }
        public int OnceMinute
        {
            get { return m_OnceMinute; }
            set { m_OnceMinute = value; }
        }
        public int EveryMinute
        {
            get { return m_EveryMinute; }
            set { m_EveryMinute = value; }
        }
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Two boolean flags held as public properties, with no behaviour of their own.
    /// </summary>
    public class StartSettingClass
    {
        private bool m_TaskTray;
        private bool m_Active;

        public bool TaskTray
        {
            get { return m_TaskTray; }
            set { m_TaskTray = value; }
        }
        public bool Active
        {
            get { return m_Active; }
            set { m_Active = value; }
        }
    }
}
