/*
 * Dialog for editing the outgoing mail account. The constructor copies a MailSettingClass into the
 * controls. OK checks both ports, saves the settings as XML to CommonClass.MailSetFile with the
 * POP password run through CryptoClass.EncryptString, and hands the new object to the parent's
 * mailmanage. OK, Cancel and closing the window all re-enable the parent form. The static
 * MailSetting_Read reverses the save and decrypts the password.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;

namespace KansokuMailSnd1
{
	/// <summary>
	/// MailSetDlg の概要の説明です。
	/// </summary>
	public class MailSetDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Button bt_OK;
		private System.Windows.Forms.Button bt_Cancel;
		private System.Windows.Forms.TextBox tb_SmtpServer;
		private System.Windows.Forms.TextBox tb_SmtpPort;
		private System.Windows.Forms.TextBox tb_Address;
		private System.Windows.Forms.TextBox tb_PopServer;
		private System.Windows.Forms.TextBox tb_PopPort;
		private System.Windows.Forms.TextBox tb_User;
		private System.Windows.Forms.TextBox tb_Pass;
		private System.Windows.Forms.CheckBox cb_Pop;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;
		MainFrm parentwin;
		public MailSetDlg(MailSettingClass msc,MainFrm parentwindow)
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
			tb_SmtpServer.Text = msc.SmtpServer;
			tb_Address.Text = msc.Address;
			tb_PopServer.Text = msc.PopServer;
			tb_User.Text = msc.PopUser;
			tb_Pass.Text = msc.PopPass;
			cb_Pop.Checked = msc.IsPop;
			// Setting Checked to false on a box that is already unchecked raises no CheckedChanged
			// event, so without this call the POP fields would stay enabled.
			change_cb(cb_Pop.Checked);
			tb_SmtpPort.Text = msc.SmtpPort.ToString();
			tb_PopPort.Text = msc.PopPort.ToString();
			parentwin = parentwindow;
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MailSetDlg));
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.cb_Pop = new System.Windows.Forms.CheckBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.bt_OK = new System.Windows.Forms.Button();
			this.bt_Cancel = new System.Windows.Forms.Button();
			this.tb_SmtpServer = new System.Windows.Forms.TextBox();
			this.tb_SmtpPort = new System.Windows.Forms.TextBox();
			this.tb_Address = new System.Windows.Forms.TextBox();
			this.tb_PopServer = new System.Windows.Forms.TextBox();
			this.tb_PopPort = new System.Windows.Forms.TextBox();
			this.tb_User = new System.Windows.Forms.TextBox();
			this.tb_Pass = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(96, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "SMTPサーバ名";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(272, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(67, 16);
			this.label2.TabIndex = 1;
			this.label2.Text = "ポート番号";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 40);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(80, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "送信元アドレス";
			// 
			// cb_Pop
			// 
			this.cb_Pop.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cb_Pop.Location = new System.Drawing.Point(8, 64);
			this.cb_Pop.Name = "cb_Pop";
			this.cb_Pop.Size = new System.Drawing.Size(128, 16);
			this.cb_Pop.TabIndex = 3;
			this.cb_Pop.Text = "POP before SMTP";
			this.cb_Pop.CheckedChanged += new System.EventHandler(this.cb_Pop_CheckedChanged);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 88);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(88, 16);
			this.label4.TabIndex = 4;
			this.label4.Text = "POP3サーバ名";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 112);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(56, 16);
			this.label5.TabIndex = 5;
			this.label5.Text = "ユーザ名";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(200, 112);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(64, 16);
			this.label6.TabIndex = 6;
			this.label6.Text = "パスワード";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(272, 88);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(67, 16);
			this.label7.TabIndex = 7;
			this.label7.Text = "ポート番号";
			// 
			// bt_OK
			// 
			this.bt_OK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bt_OK.Location = new System.Drawing.Point(96, 144);
			this.bt_OK.Name = "bt_OK";
			this.bt_OK.Size = new System.Drawing.Size(88, 24);
			this.bt_OK.TabIndex = 8;
			this.bt_OK.Text = "OK";
			this.bt_OK.Click += new System.EventHandler(this.bt_OK_Click);
			// 
			// bt_Cancel
			// 
			this.bt_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bt_Cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bt_Cancel.Location = new System.Drawing.Point(208, 144);
			this.bt_Cancel.Name = "bt_Cancel";
			this.bt_Cancel.Size = new System.Drawing.Size(88, 24);
			this.bt_Cancel.TabIndex = 9;
			this.bt_Cancel.Text = "キャンセル";
			this.bt_Cancel.Click += new System.EventHandler(this.bt_Cancel_Click);
			// 
			// tb_SmtpServer
			// 
			this.tb_SmtpServer.Location = new System.Drawing.Point(88, 16);
			this.tb_SmtpServer.Name = "tb_SmtpServer";
			this.tb_SmtpServer.Size = new System.Drawing.Size(176, 19);
			this.tb_SmtpServer.TabIndex = 10;
			this.tb_SmtpServer.Text = "";
			// 
			// tb_SmtpPort
			// 
			this.tb_SmtpPort.Location = new System.Drawing.Point(336, 16);
			this.tb_SmtpPort.Name = "tb_SmtpPort";
			this.tb_SmtpPort.Size = new System.Drawing.Size(48, 19);
			this.tb_SmtpPort.TabIndex = 11;
			this.tb_SmtpPort.Text = "";
			// 
			// tb_Address
			// 
			this.tb_Address.Location = new System.Drawing.Point(88, 40);
			this.tb_Address.Name = "tb_Address";
			this.tb_Address.Size = new System.Drawing.Size(208, 19);
			this.tb_Address.TabIndex = 12;
			this.tb_Address.Text = "";
			// 
			// tb_PopServer
			// 
			this.tb_PopServer.Location = new System.Drawing.Point(88, 88);
			this.tb_PopServer.Name = "tb_PopServer";
			this.tb_PopServer.Size = new System.Drawing.Size(176, 19);
			this.tb_PopServer.TabIndex = 13;
			this.tb_PopServer.Text = "";
			// 
			// tb_PopPort
			// 
			this.tb_PopPort.Location = new System.Drawing.Point(336, 88);
			this.tb_PopPort.Name = "tb_PopPort";
			this.tb_PopPort.Size = new System.Drawing.Size(48, 19);
			this.tb_PopPort.TabIndex = 14;
			this.tb_PopPort.Text = "";
			// 
			// tb_User
			// 
			this.tb_User.Location = new System.Drawing.Point(88, 112);
			this.tb_User.Name = "tb_User";
			this.tb_User.Size = new System.Drawing.Size(99, 19);
			this.tb_User.TabIndex = 15;
			this.tb_User.Text = "";
			// 
			// tb_Pass
			// 
			this.tb_Pass.Location = new System.Drawing.Point(256, 112);
			this.tb_Pass.Name = "tb_Pass";
			this.tb_Pass.PasswordChar = '*';
			this.tb_Pass.Size = new System.Drawing.Size(99, 19);
			this.tb_Pass.TabIndex = 16;
			this.tb_Pass.Text = "";
			// 
			// MailSetDlg
			// 
			this.AcceptButton = this.bt_OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.bt_Cancel;
			this.ClientSize = new System.Drawing.Size(394, 183);
			this.Controls.Add(this.tb_Pass);
			this.Controls.Add(this.tb_User);
			this.Controls.Add(this.tb_PopPort);
			this.Controls.Add(this.tb_PopServer);
			this.Controls.Add(this.tb_Address);
			this.Controls.Add(this.tb_SmtpPort);
			this.Controls.Add(this.tb_SmtpServer);
			this.Controls.Add(this.bt_Cancel);
			this.Controls.Add(this.bt_OK);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.cb_Pop);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MailSetDlg";
			this.ShowInTaskbar = false;
			this.Text = "送信メールアカウント設定";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MailSetDlg_Closing);
			this.ResumeLayout(false);

		}
		#endregion
		private void change_cb(bool flag)
		{
			if(flag)
			{
				tb_PopServer.Enabled = true;
				tb_PopPort.Enabled = true;
				tb_User.Enabled = true;
				tb_Pass.Enabled = true;
			}
			else
			{
				tb_PopServer.Enabled = false;
				tb_PopPort.Enabled = false;
				tb_User.Enabled = false;
				tb_Pass.Enabled = false;
			}
		}
		/// <summary>
		/// Keeps the enabled state of the POP fields in step with the checkbox.
		/// </summary>
		private void cb_Pop_CheckedChanged(object sender, System.EventArgs e)
		{
			if(cb_Pop.Checked)
			{
				change_cb(true);
			}
			else
			{
				change_cb(false);
			}
		}

		private void bt_Cancel_Click(object sender, System.EventArgs e)
		{
			parentwin.Enabled = true;
			Close();
		}

		private void bt_OK_Click(object sender, System.EventArgs e)
		{
			MailSettingClass msc = new MailSettingClass();
			msc.SmtpServer = tb_SmtpServer.Text;
			msc.Address = tb_Address.Text;
			msc.PopServer = tb_PopServer.Text;
			msc.PopUser = tb_User.Text;
			msc.PopPass = tb_Pass.Text;
			msc.IsPop = cb_Pop.Checked;
			// An invalid port returns early and leaves the dialog open so the user can correct it.
			// check_tb has already shown the warning.
			if(check_tb(tb_SmtpPort.Text))
			{
				msc.SmtpPort = int.Parse(tb_SmtpPort.Text);
			}
			else
			{
				return;
			}
			if(check_tb(tb_PopPort.Text))
			{
				msc.PopPort = int.Parse(tb_PopPort.Text);
			}
			else
			{
				return;
			}
			if(!MailSetting_Write(msc))
			{
				MessageBox.Show("メールアカウント設定ファイル書き込みに失敗しました",CommonClass.AppName,MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
			// The in-memory settings keep the plain password and are applied even when the file
			// write failed.
			parentwin.mailmanage.mailsetting = msc;
			parentwin.Enabled = true;
			Close();
		}

		private void MailSetDlg_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			parentwin.Enabled = true;
		}

		private bool MailSetting_Write(MailSettingClass msc)
		{
			// Only a clone is encrypted. MemberwiseClone is shallow, but replacing the string on
			// the copy leaves the PopPass of msc unchanged.
			MailSettingClass msc_wt = (MailSettingClass)msc.Clone();
			msc_wt.PopPass = CryptoClass.EncryptString(msc_wt.PopPass);
			string filename = CommonClass.MailSetFile;
			try
			{
				XmlSerializer ser = new XmlSerializer(typeof(MailSettingClass));
				// FileMode.Create overwrites any existing settings file.
				using (FileStream fs = new FileStream(filename,FileMode.Create))
				{
					ser.Serialize(fs,msc_wt);
				}
			}
				
			catch(Exception)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// On any exception, such as a missing file or malformed XML, it shows an error and returns
		/// a new MailSettingClass with ports 25 and 110 and null strings.
		/// </summary>
		static public MailSettingClass MailSetting_Read()
		{
			string filename = CommonClass.MailSetFile;
			MailSettingClass msc;
			try
			{
				XmlSerializer ser = new XmlSerializer(typeof(MailSettingClass));
				using (FileStream fs = new FileStream(filename,FileMode.Open))
				{
					msc = (MailSettingClass)ser.Deserialize(fs);
				}
				msc.PopPass = CryptoClass.DecryptString(msc.PopPass);
			}
			catch(Exception)
			{
				MessageBox.Show("アカウント設定ファイルを正常に読み込めませんでした",CommonClass.AppName,MessageBoxButtons.OK,MessageBoxIcon.Error);
				msc = new MailSettingClass();
				return msc;
			}
			return msc;
		}

		/// <summary>
		/// Accepts text that int.Parse reads as an integer of 1 or more; otherwise it warns and
		/// returns false. For example, "abc" or "" throws and is rejected, "0" parses but fails the
		/// range check, and "25" passes.
		/// </summary>
		private bool check_tb(string str)
		{
			int port;
			try
			{
				port = int.Parse(str);
			}
			catch
			{
				MessageBox.Show("ポート番号には整数を入れてください",CommonClass.AppName,MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return false;
			}
			if(port < 1)
			{
				MessageBox.Show("ポート番号が正しくありません",CommonClass.AppName,MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return false;
			}
			return true;
		}
	}
}
