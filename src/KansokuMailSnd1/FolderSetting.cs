/*
 * Keeps a set of folder settings in an XML file and lets the user edit them in a dialog: two
 * source folders with file extensions and date-format codes, two destination folders, a post-send
 * action code and a completion date. FolderSetDlg copies a FolderSettingClass into its controls.
 * On OK it builds a fresh instance from the controls, writes it with FolderSetting_Write and hands
 * it to the parent window's mailmanage. FolderSetting_Read loads the same file back and falls back
 * to a default instance when loading fails. The parent window is re-enabled on OK, on Cancel and
 * on closing.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;

namespace KansokuMailSnd1
{
	/// <summary>
	/// FolderSetting の概要の説明です。
	/// </summary>
	public class FolderSettingClass
	{
		/// <summary>
		/// Plain backing fields for the serialized properties. When reading, XmlSerializer creates
		/// the object through the parameterless constructor and then sets only the elements present
		/// in the file.
		/// </summary>
		private String m_Path1;
		private String m_Path2;
		private String m_AfterPath1;
		private String m_AfterPath2;
		private byte m_Path1_Date;
		private byte m_Path2_Date;
		private String m_Extension1;
		private String m_Extension2;
		private byte m_AfterExec;
		private String m_CompletionDate;
		public FolderSettingClass()
		{
			// A file with no AfterExec element, or the fallback instance from FolderSetting_Read,
			// therefore keeps 3, which the dialog shows as rb_After3 with the destination path
			// controls disabled.
			m_AfterExec = 3;
		}

		public String Path1{
			get{
				return m_Path1;
			}
			set{
				m_Path1 = value;
			}
		}

		public String Path2{
			get{
				return m_Path2;
			}
			set{
				m_Path2 = value;
			}
		}

		public String AfterPath1{
			get{
				return m_AfterPath1;
			}
			set{
				m_AfterPath1 = value;
			}
		}

		public String AfterPath2{
			get{
				return m_AfterPath2;
			}
			set{
				m_AfterPath2 = value;
			}
		}

		public byte Path1_Date{
			get{
				return m_Path1_Date;
			}
			set{
				m_Path1_Date=value;
			}
		}

		public byte Path2_Date{
			get{
				return m_Path2_Date;
			}
			set{
				m_Path2_Date = value;
			}
		}

		public String Extension1{
			get{
				return m_Extension1;
			}
			set{
				m_Extension1 = value;
			}
		}

		public String Extension2{
			get{
				return m_Extension2;
			}
			set{
				m_Extension2 = value;
			}
		}

		public byte AfterExec{
			get{
				return m_AfterExec;
			}
			set{
				m_AfterExec = value;
			}
		}

		public String CompletionDate{
			get{
				return m_CompletionDate;
			}
			set{
				m_CompletionDate = value;
			}
		}

	}

	/// <summary>
	/// フォルダ設定ダイアログのクラス
	/// </summary>
	public class FolderSetDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox tb_Path1;
		private System.Windows.Forms.TextBox tb_Path2;
		private System.Windows.Forms.TextBox tb_Path3;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ComboBox cb_Date1;
		private System.Windows.Forms.ComboBox cb_Date2;
		private System.Windows.Forms.Button bt_Path1;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton rb_After1;
		private System.Windows.Forms.RadioButton rb_After2;
		private System.Windows.Forms.RadioButton rb_After3;
		private System.Windows.Forms.Button bt_OK;
		private System.Windows.Forms.Button bt_Cancel;
		private System.Windows.Forms.Button bt_Path3;
		private System.Windows.Forms.Button bt_Path2;
		private System.Windows.Forms.TextBox tb_Extension2;
		private System.Windows.Forms.TextBox tb_Extension1;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.TextBox tb_Path4;
		private System.Windows.Forms.Button bt_Path4;

		private MainFrm parentwin;
		private String compldate;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FolderSetDlg(FolderSettingClass fsc,MainFrm parentwindow)
		{
			//initialize folder setting dialog
			//フォルダ設定ダイアログの初期化
			// Windows フォーム デザイナ サポートに必要です。
			InitializeComponent();

			this.tb_Path1.Text = fsc.Path1;
			this.tb_Path2.Text = fsc.Path2;
			this.tb_Path3.Text = fsc.AfterPath1;
			this.tb_Path4.Text = fsc.AfterPath2;

			// PathDateStr turns the stored byte into one of the combo items, so 2 becomes "yymm",
			// and 0 or any unknown code maps to the empty item.
			this.cb_Date1.Text = PathDateStr(fsc.Path1_Date);
			this.cb_Date2.Text = PathDateStr(fsc.Path2_Date);
			this.tb_Extension1.Text = fsc.Extension1;
			this.tb_Extension2.Text = fsc.Extension2;

			// The dialog never shows or edits the completion date. Keeping it here lets
			// bt_OK_Click copy it into the new settings object, so rewriting the file does not
			// drop it.
			this.compldate = fsc.CompletionDate;
			// Checking a radio button fires rb_After_CheckedChanged, which InitializeComponent has
			// already wired, so the destination controls match the stored action before the dialog
			// appears. Any value other than 1 or 2 selects rb_After3.
			if(fsc.AfterExec == 1){
				this.rb_After1.Checked = true;
			}else if(fsc.AfterExec == 2){
				this.rb_After2.Checked = true;
			}else{
				this.rb_After3.Checked = true;
			}
			// The close, cancel and OK handlers use parentwin to re-enable the caller; on OK they
			// also pass the new settings to it.
			this.parentwin = parentwindow;
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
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
		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FolderSetDlg));
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.tb_Path1 = new System.Windows.Forms.TextBox();
			this.tb_Path2 = new System.Windows.Forms.TextBox();
			this.tb_Path3 = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.cb_Date1 = new System.Windows.Forms.ComboBox();
			this.cb_Date2 = new System.Windows.Forms.ComboBox();
			this.bt_Path1 = new System.Windows.Forms.Button();
			this.bt_Path3 = new System.Windows.Forms.Button();
			this.bt_Path2 = new System.Windows.Forms.Button();
			this.tb_Extension1 = new System.Windows.Forms.TextBox();
			this.tb_Extension2 = new System.Windows.Forms.TextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.rb_After3 = new System.Windows.Forms.RadioButton();
			this.rb_After2 = new System.Windows.Forms.RadioButton();
			this.rb_After1 = new System.Windows.Forms.RadioButton();
			this.bt_OK = new System.Windows.Forms.Button();
			this.bt_Cancel = new System.Windows.Forms.Button();
			this.label8 = new System.Windows.Forms.Label();
			this.tb_Path4 = new System.Windows.Forms.TextBox();
			this.bt_Path4 = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(96, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "送信ファイル";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 32);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(32, 16);
			this.label2.TabIndex = 1;
			this.label2.Text = "パス1";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 56);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(32, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "パス2";
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("MS UI Gothic", 9.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label4.Location = new System.Drawing.Point(336, 32);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(16, 16);
			this.label4.TabIndex = 3;
			this.label4.Text = "/";
			// 
			// label5
			// 
			this.label5.Font = new System.Drawing.Font("MS UI Gothic", 9.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label5.Location = new System.Drawing.Point(336, 56);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(16, 16);
			this.label5.TabIndex = 4;
			this.label5.Text = "/";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(368, 16);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(40, 16);
			this.label6.TabIndex = 5;
			this.label6.Text = "日付";
			// 
			// tb_Path1
			// 
			this.tb_Path1.Location = new System.Drawing.Point(72, 32);
			this.tb_Path1.Name = "tb_Path1";
			this.tb_Path1.Size = new System.Drawing.Size(224, 19);
			this.tb_Path1.TabIndex = 6;
			this.tb_Path1.Text = "";
			// 
			// tb_Path2
			// 
			this.tb_Path2.Location = new System.Drawing.Point(72, 56);
			this.tb_Path2.Name = "tb_Path2";
			this.tb_Path2.Size = new System.Drawing.Size(224, 19);
			this.tb_Path2.TabIndex = 7;
			this.tb_Path2.Text = "";
			// 
			// tb_Path3
			// 
			this.tb_Path3.Location = new System.Drawing.Point(72, 80);
			this.tb_Path3.Name = "tb_Path3";
			this.tb_Path3.Size = new System.Drawing.Size(224, 19);
			this.tb_Path3.TabIndex = 8;
			this.tb_Path3.Text = "";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(0, 80);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(72, 16);
			this.label7.TabIndex = 9;
			this.label7.Text = "移動先パス1";
			// 
			// cb_Date1
			// 
			this.cb_Date1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_Date1.Items.AddRange(new object[] {
														  "",
														  "yymmdd",
														  "yymm",
														  "mmdd"});
			this.cb_Date1.Location = new System.Drawing.Point(352, 32);
			this.cb_Date1.Name = "cb_Date1";
			this.cb_Date1.Size = new System.Drawing.Size(72, 20);
			this.cb_Date1.TabIndex = 11;
			// 
			// cb_Date2
			// 
			this.cb_Date2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_Date2.Items.AddRange(new object[] {
														  "",
														  "yymmdd",
														  "yymm",
														  "mmdd"});
			this.cb_Date2.Location = new System.Drawing.Point(352, 56);
			this.cb_Date2.Name = "cb_Date2";
			this.cb_Date2.Size = new System.Drawing.Size(72, 20);
			this.cb_Date2.TabIndex = 12;
			// 
			// bt_Path1
			// 
			this.bt_Path1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bt_Path1.Location = new System.Drawing.Point(304, 32);
			this.bt_Path1.Name = "bt_Path1";
			this.bt_Path1.Size = new System.Drawing.Size(24, 16);
			this.bt_Path1.TabIndex = 14;
			this.bt_Path1.Text = "-";
			this.bt_Path1.Click += new System.EventHandler(this.bt_Path1_Click);
			// 
			// bt_Path3
			// 
			this.bt_Path3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bt_Path3.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.bt_Path3.Location = new System.Drawing.Point(304, 80);
			this.bt_Path3.Name = "bt_Path3";
			this.bt_Path3.Size = new System.Drawing.Size(24, 16);
			this.bt_Path3.TabIndex = 15;
			this.bt_Path3.Text = "-";
			this.bt_Path3.Click += new System.EventHandler(this.bt_Path3_Click);
			// 
			// bt_Path2
			// 
			this.bt_Path2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bt_Path2.Location = new System.Drawing.Point(304, 56);
			this.bt_Path2.Name = "bt_Path2";
			this.bt_Path2.Size = new System.Drawing.Size(24, 16);
			this.bt_Path2.TabIndex = 16;
			this.bt_Path2.Text = "-";
			this.bt_Path2.Click += new System.EventHandler(this.bt_Path2_Click);
			// 
			// tb_Extension1
			// 
			this.tb_Extension1.Location = new System.Drawing.Point(440, 32);
			this.tb_Extension1.Name = "tb_Extension1";
			this.tb_Extension1.Size = new System.Drawing.Size(72, 19);
			this.tb_Extension1.TabIndex = 17;
			this.tb_Extension1.Text = "jpg";
			// 
			// tb_Extension2
			// 
			this.tb_Extension2.Location = new System.Drawing.Point(440, 56);
			this.tb_Extension2.Name = "tb_Extension2";
			this.tb_Extension2.Size = new System.Drawing.Size(72, 19);
			this.tb_Extension2.TabIndex = 18;
			this.tb_Extension2.Text = "jpg";
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(440, 16);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(48, 16);
			this.label9.TabIndex = 19;
			this.label9.Text = "拡張子";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.rb_After3);
			this.groupBox1.Controls.Add(this.rb_After2);
			this.groupBox1.Controls.Add(this.rb_After1);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(16, 136);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(168, 80);
			this.groupBox1.TabIndex = 20;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "送信後の処理";
			// 
			// rb_After3
			// 
			this.rb_After3.Location = new System.Drawing.Point(16, 56);
			this.rb_After3.Name = "rb_After3";
			this.rb_After3.Size = new System.Drawing.Size(96, 16);
			this.rb_After3.TabIndex = 2;
			this.rb_After3.Text = "何もしない";
			this.rb_After3.CheckedChanged += new System.EventHandler(this.rb_After_CheckedChanged);
			// 
			// rb_After2
			// 
			this.rb_After2.Location = new System.Drawing.Point(16, 40);
			this.rb_After2.Name = "rb_After2";
			this.rb_After2.Size = new System.Drawing.Size(96, 16);
			this.rb_After2.TabIndex = 1;
			this.rb_After2.Text = "削除";
			this.rb_After2.CheckedChanged += new System.EventHandler(this.rb_After_CheckedChanged);
			// 
			// rb_After1
			// 
			this.rb_After1.Location = new System.Drawing.Point(16, 24);
			this.rb_After1.Name = "rb_After1";
			this.rb_After1.Size = new System.Drawing.Size(128, 16);
			this.rb_After1.TabIndex = 0;
			this.rb_After1.Text = "移動先パスへ移動";
			this.rb_After1.CheckedChanged += new System.EventHandler(this.rb_After_CheckedChanged);
			// 
			// bt_OK
			// 
			this.bt_OK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bt_OK.Location = new System.Drawing.Point(336, 192);
			this.bt_OK.Name = "bt_OK";
			this.bt_OK.Size = new System.Drawing.Size(80, 24);
			this.bt_OK.TabIndex = 21;
			this.bt_OK.Text = "OK";
			this.bt_OK.Click += new System.EventHandler(this.bt_OK_Click);
			// 
			// bt_Cancel
			// 
			this.bt_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bt_Cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bt_Cancel.Location = new System.Drawing.Point(432, 192);
			this.bt_Cancel.Name = "bt_Cancel";
			this.bt_Cancel.Size = new System.Drawing.Size(80, 24);
			this.bt_Cancel.TabIndex = 22;
			this.bt_Cancel.Text = "キャンセル";
			this.bt_Cancel.Click += new System.EventHandler(this.bt_Cancel_Click);
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(0, 104);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(72, 16);
			this.label8.TabIndex = 23;
			this.label8.Text = "移動先パス2";
			// 
			// tb_Path4
			// 
			this.tb_Path4.Location = new System.Drawing.Point(72, 104);
			this.tb_Path4.Name = "tb_Path4";
			this.tb_Path4.Size = new System.Drawing.Size(224, 19);
			this.tb_Path4.TabIndex = 24;
			this.tb_Path4.Text = "";
			// 
			// bt_Path4
			// 
			this.bt_Path4.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bt_Path4.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.bt_Path4.Location = new System.Drawing.Point(304, 104);
			this.bt_Path4.Name = "bt_Path4";
			this.bt_Path4.Size = new System.Drawing.Size(24, 16);
			this.bt_Path4.TabIndex = 25;
			this.bt_Path4.Text = "-";
			this.bt_Path4.Click += new System.EventHandler(this.bt_Path4_Click);
			// 
			// FolderSetDlg
			// 
			this.AcceptButton = this.bt_OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.bt_Cancel;
			this.ClientSize = new System.Drawing.Size(522, 223);
			this.Controls.Add(this.bt_Path4);
			this.Controls.Add(this.tb_Path4);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.bt_Cancel);
			this.Controls.Add(this.bt_OK);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.tb_Extension2);
			this.Controls.Add(this.tb_Extension1);
			this.Controls.Add(this.tb_Path3);
			this.Controls.Add(this.tb_Path2);
			this.Controls.Add(this.tb_Path1);
			this.Controls.Add(this.bt_Path2);
			this.Controls.Add(this.bt_Path3);
			this.Controls.Add(this.bt_Path1);
			this.Controls.Add(this.cb_Date2);
			this.Controls.Add(this.cb_Date1);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FolderSetDlg";
			this.ShowInTaskbar = false;
			this.Text = "送信ファイルの選択";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FolderSetDlg_Closing);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Runs on every close, including after bt_Cancel_Click and bt_OK_Click have already
		/// re-enabled the parent, so closing from the title bar re-enables it too.
		/// </summary>
		private void FolderSetDlg_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			//親ウィンドウは有効にする
			parentwin.Enabled = true;
		}

		private void bt_Cancel_Click(object sender, System.EventArgs e)
		{
			//親ウィンドウは有効にする
			parentwin.Enabled = true;
			this.Close();
		}

		/// <summary>
		/// Builds a new settings object from the controls rather than changing the one passed to
		/// the constructor.
		/// </summary>
		private void bt_OK_Click(object sender, System.EventArgs e)
		{
			//送信ファイル用のフォルダ設定ファイルクラスを用意する
			FolderSettingClass fsc = new FolderSettingClass();

			//入力されたフォルダパスを送信ファイル用のフォルダ設定ファイルクラスに代入する
			fsc.Path1 = this.tb_Path1.Text;
			fsc.Path2 = this.tb_Path2.Text;
			fsc.AfterPath1 = this.tb_Path3.Text;
			fsc.AfterPath2 = this.tb_Path4.Text;
			fsc.Extension1 = this.tb_Extension1.Text;
			fsc.Extension2 = this.tb_Extension2.Text;
			// Rtn_DateStatus is the inverse of PathDateStr: "yymm" gives 2 and the empty item
			// gives 0, so a stored code outside 1–3 comes back as 0 after a save.
			fsc.Path1_Date = Rtn_DateStatus(this.cb_Date1.Text);
			fsc.Path2_Date = Rtn_DateStatus(this.cb_Date2.Text);
			fsc.AfterExec = Rtn_rbstatus();
			fsc.CompletionDate = this.compldate;

			//送信ファイル用のフォルダ設定ファイルに書き込む
			if (!FolderSetting_Write(fsc))
			{
				// A failed write only warns. The new settings are still given to mailmanage below
				// and the dialog still closes, so they apply in memory but are not on disk.
				MessageBox.Show("送信フォルダ設定ファイルの書き込みに失敗しました",CommonClass.AppName,MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}

			//送信用のクラスの中の入力フォルダ設定に書き込む
			((MainFrm)parentwin).mailmanage.foldersetting = fsc;

			//親ウィンドウは有効にする
			parentwin.Enabled = true;

			//このウィンドウを閉じる
			this.Close();
		}

		/// <summary>
		/// Serializes the settings to CommonClass.FolderSetFile, where FileMode.Create replaces an
		/// existing file or creates a new one. Any exception from the serializer, the path or the
		/// file system is caught and reported as false, leaving the caller to warn.
		/// </summary>
		public static bool FolderSetting_Write(FolderSettingClass fsc){
			//フォルダ設定ファイルを書き込む
			string foldersettingxml = CommonClass.FolderSetFile;

			try{
				//シリアライズ
				XmlSerializer xser = new XmlSerializer(typeof(FolderSettingClass)); 
				using (FileStream sfile = new FileStream( foldersettingxml, FileMode.Create)) {
					xser.Serialize( sfile, fsc ); 
				}
				return true;

			}catch(Exception){
				return false;
			}
		}

		/// <summary>
		/// On any failure, such as a missing file that FileMode.Open rejects or malformed XML, it
		/// shows a stop message and returns a default instance whose only preset field is AfterExec
		/// = 3, so callers never receive null.
		/// </summary>
		public static FolderSettingClass FolderSetting_Read(){
			FolderSettingClass _fsc;
			string foldersettingxml = CommonClass.FolderSetFile;

			try{
				//デシリアライズ
				XmlSerializer xser = new XmlSerializer(typeof(FolderSettingClass)); 
				using (FileStream sfile = new FileStream( foldersettingxml, FileMode.Open )) {
					_fsc = (FolderSettingClass)xser.Deserialize( sfile ); 
				}
				return _fsc;

			}catch{
				MessageBox.Show("送信フォルダ設定ファイルを正常に読み込めませんでした",CommonClass.AppName,MessageBoxButtons.OK,MessageBoxIcon.Stop);

				_fsc = new FolderSettingClass();
				return _fsc;
			}
		}

		private void bt_Path1_Click(object sender, System.EventArgs e)
		{
			//フォルダブラウザを開く
			System.Windows.Forms.FolderBrowserDialog folderDlg = new FolderBrowserDialog();

			folderDlg.Description = "送信するファイルのあるフォルダ1を選択してください";

			// The browser starts on the typed folder only if it still exists. If the user cancels,
			// the text box keeps whatever it held.
			if(Directory.Exists(this.tb_Path1.Text)){
				folderDlg.SelectedPath = this.tb_Path1.Text;
			}

			//ダイアログの結果がOKだったら
			if (folderDlg.ShowDialog(this) == DialogResult.OK)
			{
				//テキストボックスに入力する
				this.tb_Path1.Text = folderDlg.SelectedPath;
			}

		}

		private void bt_Path2_Click(object sender, System.EventArgs e)
		{
			//フォルダブラウザを開く
			System.Windows.Forms.FolderBrowserDialog folderDlg = new FolderBrowserDialog();

			folderDlg.Description = "送信するファイルのあるフォルダ2を選択してください";

			if(Directory.Exists(this.tb_Path2.Text)){
				folderDlg.SelectedPath = this.tb_Path2.Text;
			}

			//ダイアログの結果がOKだったら
			if (folderDlg.ShowDialog(this) == DialogResult.OK)
			{
				//テキストボックスに入力する
				this.tb_Path2.Text = folderDlg.SelectedPath;
			}
		}

		private void bt_Path3_Click(object sender, System.EventArgs e)
		{
			//フォルダブラウザを開く
			System.Windows.Forms.FolderBrowserDialog folderDlg = new FolderBrowserDialog();

			folderDlg.Description = "移動先のフォルダを選択してください";

			if(Directory.Exists(this.tb_Path3.Text)){
				folderDlg.SelectedPath = this.tb_Path3.Text;
			}

			//ダイアログの結果がOKだったら
			if (folderDlg.ShowDialog(this) == DialogResult.OK)
			{
				//テキストボックスに入力する
				this.tb_Path3.Text = folderDlg.SelectedPath;
			}
		}


		private void bt_Path4_Click(object sender, System.EventArgs e)
		{
			//フォルダブラウザを開く
			System.Windows.Forms.FolderBrowserDialog folderDlg = new FolderBrowserDialog();

			folderDlg.Description = "移動先のフォルダを選択してください";

			if(Directory.Exists(this.tb_Path4.Text)){
				folderDlg.SelectedPath = this.tb_Path4.Text;
			}

			//ダイアログの結果がOKだったら
			if (folderDlg.ShowDialog(this) == DialogResult.OK)
			{
				//テキストボックスに入力する
				this.tb_Path4.Text = folderDlg.SelectedPath;
			}
		}

		/// <summary>
		/// Only kind 1, the move option, needs the two destination folders, so their text boxes and
		/// browse buttons are usable only then; kinds 2 and 3 disable them.
		/// </summary>
		private void change_rb(byte kind){
			// kind == 1 : 移動するがピックアップ
			// kind == other : 移動するしない
			if(kind == 1){
				tb_Path3.Enabled = true;
				bt_Path3.Enabled = true;
				tb_Path4.Enabled = true;
				bt_Path4.Enabled = true;
			}else{
				tb_Path3.Enabled = false;
				bt_Path3.Enabled = false;
				tb_Path4.Enabled = false;
				bt_Path4.Enabled = false;
			}
		}

		/// <summary>
		/// All three radio buttons share this handler, and it fires for the button being unchecked
		/// as well. Reading all three states instead of the sender gives the same result either
		/// way.
		/// </summary>
		private void rb_After_CheckedChanged(object sender, System.EventArgs e)
		{
			byte ChangeRbFlag;
			if(rb_After1.Checked == true){
				ChangeRbFlag = 1;
			}else if(rb_After2.Checked == true){
				ChangeRbFlag = 2;
			}else{
				ChangeRbFlag = 3;
			}
			this.change_rb(ChangeRbFlag);
		}

		/// <summary>
		/// Maps the selected radio button to the AfterExec code that the constructor reads back:
		/// rb_After1 gives 1, rb_After2 gives 2, anything else gives 3.
		/// </summary>
		private byte Rtn_rbstatus(){
			byte status;
			if(rb_After1.Checked == true){
				status = 1;
			}else if(rb_After2.Checked == true){
				status = 2;
			}else{
				status = 3;
			}
			return status;
		}

		/// <summary>
		/// The returned strings must match the items in cb_Date1 and cb_Date2 exactly, because
		/// Rtn_DateStatus compares the combo text with the same literals.
		/// </summary>
		private String PathDateStr(byte kind){
			//パスラベルコンボボックスに置く文字列
			switch(kind)
			{
				case 1:
					return "yymmdd";
				case 2:
					return "yymm";
				case 3:
					return "mmdd";
				default:
					return "";
			}
		}

		/// <summary>
		/// Uses a case-sensitive exact match, so any text that is not one of the three formats,
		/// including the empty item, yields 0.
		/// </summary>
		private byte Rtn_DateStatus(String str){
			switch(str)
			{
				case "yymmdd":
					return 1;
				case "yymm":
					return 2;
				case "mmdd":
					return 3;
				default:
					return 0;
			}
		}

	}
}
