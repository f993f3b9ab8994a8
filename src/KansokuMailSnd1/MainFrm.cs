/*
 * Runs a scheduled mail-sending window. A 500 ms timer shows the clock and, while
 * startsetclass.Active is set and the current time reaches NextSendTime, calls ExecSend. ExecSend
 * sends through mailmanage, logs the result code, moves or deletes sent files on success and picks
 * the next time. RtnNextSndTime derives that time from either a daily hour and minute or an hourly
 * minute, while positive result codes retry three minutes later. The settings dialogs disable the
 * form, and the Enabled change redraws the settings labels and recomputes the schedule. The Active
 * and tray-start flags are read from an XML file in the constructor and written back on exit and
 * on closing, and WriteHistory keeps the newest 20 result lines in a rolling array.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace KansokuMailSnd1
{
	public class MainFrm : System.Windows.Forms.Form
	{
		//common class
		public CommonClass cc = new CommonClass();

		//制御部
		internal MailSystemManage mailmanage = new MailSystemManage();

		//起動設定値群
		internal StartSettingClass startsetclass;

		//次回送信予定時刻
		private DateTime NextSendTime;

		/// <summary>
		/// Number of history lines currently held in linestr; it grows from 0 up to linemax and
		/// then stays there while the oldest line is dropped.
		/// </summary>
		private int linenum;
		private const int linemax = 19;  //max = linemax+1
		/// <summary>
		/// linestr[0] always holds the newest entry and older ones sit at higher indices; the box
		/// is drawn from the highest index down, so the newest line appears last.
		/// </summary>
		private string[] linestr = new string[linemax+1];
		
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menu_Mail;
		private System.Windows.Forms.MenuItem menu_Send;
		private System.Windows.Forms.MenuItem menu_Folder;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menu_About;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.CheckBox cb_Enable;
		private System.Windows.Forms.Button bt_TestSend;
		private System.Windows.Forms.Label lb_ToAddress;
		private System.Windows.Forms.Label lb_Interval;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lb_Path1;
		private System.Windows.Forms.Label lb_Path2;
		private System.Windows.Forms.RichTextBox rtb_Rireki;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox cb_StartTray;
		private System.Windows.Forms.Button bt_SetTray;
		private System.Windows.Forms.StatusBarPanel statusBarPanel1;
		private System.Windows.Forms.StatusBarPanel statusBarPanel2;
		private System.Windows.Forms.StatusBarPanel statusBarPanel3;
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.MenuItem menu_Exit;
		private System.Windows.Forms.MenuItem menu_Hide;
		private System.Windows.Forms.MenuItem menu_Help;
		private System.Windows.Forms.NotifyIcon notifyIcon1;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem menu_FormShow;
		private System.Windows.Forms.MenuItem menu_Exit2;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.Label lb_AfterPath1;
		private System.Windows.Forms.Label lb_AfterPath2;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.NotifyIcon notifyIcon2;

		public MainFrm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			//
			//初期表示
			//
			ShowCondition();
			// Must run after InitializeComponent and before the timer starts, because it loads
			// startsetclass, which the tick handler and cb_Enable_CheckedChanged read. Checking
			// the enable box here already computes the first NextSendTime.
			StartSetReflection();

			//初期履歴行数
			linenum = 0;
			//初期履歴文
			WriteHistory(1);
			

			//初期タイマ値
			timer1.Interval = 500;
			// Ticks every 500 ms, so a due send is noticed within about half a second of its
			// scheduled time.
			timer1.Enabled = true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					// timer1 and both tray icons were created with this container, so disposing it
					// disposes them as well.
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainFrm));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.lb_AfterPath2 = new System.Windows.Forms.Label();
			this.lb_AfterPath1 = new System.Windows.Forms.Label();
			this.lb_Path2 = new System.Windows.Forms.Label();
			this.lb_Path1 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.lb_Interval = new System.Windows.Forms.Label();
			this.lb_ToAddress = new System.Windows.Forms.Label();
			this.bt_TestSend = new System.Windows.Forms.Button();
			this.cb_Enable = new System.Windows.Forms.CheckBox();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menu_Mail = new System.Windows.Forms.MenuItem();
			this.menu_Send = new System.Windows.Forms.MenuItem();
			this.menu_Folder = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menu_Hide = new System.Windows.Forms.MenuItem();
			this.menu_Exit = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menu_Help = new System.Windows.Forms.MenuItem();
			this.menu_About = new System.Windows.Forms.MenuItem();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanel2 = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanel3 = new System.Windows.Forms.StatusBarPanel();
			this.rtb_Rireki = new System.Windows.Forms.RichTextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.cb_StartTray = new System.Windows.Forms.CheckBox();
			this.bt_SetTray = new System.Windows.Forms.Button();
			this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menu_FormShow = new System.Windows.Forms.MenuItem();
			this.menu_Exit2 = new System.Windows.Forms.MenuItem();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.notifyIcon2 = new System.Windows.Forms.NotifyIcon(this.components);
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel3)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.lb_AfterPath2,
																					this.lb_AfterPath1,
																					this.lb_Path2,
																					this.lb_Path1,
																					this.label1,
																					this.lb_Interval,
																					this.lb_ToAddress,
																					this.cb_Enable});
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(464, 184);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "groupBox1";
			// 
			// lb_AfterPath2
			// 
			this.lb_AfterPath2.Location = new System.Drawing.Point(16, 160);
			this.lb_AfterPath2.Name = "lb_AfterPath2";
			this.lb_AfterPath2.Size = new System.Drawing.Size(440, 16);
			this.lb_AfterPath2.TabIndex = 10;
			this.lb_AfterPath2.Text = "移動先Path2: ";
			// 
			// lb_AfterPath1
			// 
			this.lb_AfterPath1.Location = new System.Drawing.Point(16, 136);
			this.lb_AfterPath1.Name = "lb_AfterPath1";
			this.lb_AfterPath1.Size = new System.Drawing.Size(440, 16);
			this.lb_AfterPath1.TabIndex = 9;
			this.lb_AfterPath1.Text = "移動先Path1: ";
			// 
			// lb_Path2
			// 
			this.lb_Path2.Location = new System.Drawing.Point(16, 112);
			this.lb_Path2.Name = "lb_Path2";
			this.lb_Path2.Size = new System.Drawing.Size(440, 16);
			this.lb_Path2.TabIndex = 8;
			this.lb_Path2.Text = "Path 2: ";
			// 
			// lb_Path1
			// 
			this.lb_Path1.Location = new System.Drawing.Point(16, 88);
			this.lb_Path1.Name = "lb_Path1";
			this.lb_Path1.Size = new System.Drawing.Size(440, 16);
			this.lb_Path1.TabIndex = 7;
			this.lb_Path1.Text = "Path 1: ";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 72);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 6;
			this.label1.Text = "送信ファイル";
			// 
			// lb_Interval
			// 
			this.lb_Interval.Location = new System.Drawing.Point(8, 48);
			this.lb_Interval.Name = "lb_Interval";
			this.lb_Interval.Size = new System.Drawing.Size(296, 16);
			this.lb_Interval.TabIndex = 5;
			this.lb_Interval.Text = "送信間隔：";
			// 
			// lb_ToAddress
			// 
			this.lb_ToAddress.Location = new System.Drawing.Point(8, 24);
			this.lb_ToAddress.Name = "lb_ToAddress";
			this.lb_ToAddress.Size = new System.Drawing.Size(336, 16);
			this.lb_ToAddress.TabIndex = 4;
			this.lb_ToAddress.Text = "送信先アドレス：";
			// 
			// bt_TestSend
			// 
			this.bt_TestSend.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.bt_TestSend.Location = new System.Drawing.Point(360, 208);
			this.bt_TestSend.Name = "bt_TestSend";
			this.bt_TestSend.Size = new System.Drawing.Size(112, 24);
			this.bt_TestSend.TabIndex = 3;
			this.bt_TestSend.Text = "テスト送信";
			this.bt_TestSend.Click += new System.EventHandler(this.bt_TestSend_Click);
			// 
			// cb_Enable
			// 
			this.cb_Enable.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cb_Enable.Location = new System.Drawing.Point(8, 0);
			this.cb_Enable.Name = "cb_Enable";
			this.cb_Enable.Size = new System.Drawing.Size(80, 16);
			this.cb_Enable.TabIndex = 2;
			this.cb_Enable.Text = "送信可能";
			this.cb_Enable.CheckedChanged += new System.EventHandler(this.cb_Enable_CheckedChanged);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem1,
																					  this.menuItem2});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menu_Mail,
																					  this.menu_Send,
																					  this.menu_Folder,
																					  this.menuItem6,
																					  this.menu_Hide,
																					  this.menu_Exit});
			this.menuItem1.Text = "設定(&S)";
			// 
			// menu_Mail
			// 
			this.menu_Mail.Index = 0;
			this.menu_Mail.Text = "メールアカウント(&M)";
			this.menu_Mail.Click += new System.EventHandler(this.menu_Mail_Click);
			// 
			// menu_Send
			// 
			this.menu_Send.Index = 1;
			this.menu_Send.Text = "送信先(&T)";
			this.menu_Send.Click += new System.EventHandler(this.menu_Send_Click);
			// 
			// menu_Folder
			// 
			this.menu_Folder.Index = 2;
			this.menu_Folder.Text = "送信ファイル(&F)";
			this.menu_Folder.Click += new System.EventHandler(this.menu_Folder_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 3;
			this.menuItem6.Text = "-";
			// 
			// menu_Hide
			// 
			this.menu_Hide.Index = 4;
			this.menu_Hide.Text = "タスクトレイに格納(&K)";
			this.menu_Hide.Click += new System.EventHandler(this.bt_SetTray_Click);
			// 
			// menu_Exit
			// 
			this.menu_Exit.Index = 5;
			this.menu_Exit.Text = "終了(&X)";
			this.menu_Exit.Click += new System.EventHandler(this.menu_Exit_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menu_Help,
																					  this.menu_About});
			this.menuItem2.Text = "ヘルプ(&H)";
			// 
			// menu_Help
			// 
			this.menu_Help.Index = 0;
			this.menu_Help.Text = "ヘルプ(&H)";
			this.menu_Help.Click += new System.EventHandler(this.menu_Help_Click);
			// 
			// menu_About
			// 
			this.menu_About.Index = 1;
			this.menu_About.Text = "バージョン情報(&V)";
			this.menu_About.Click += new System.EventHandler(this.menu_About_Click);
			// 
			// statusBar1
			// 
			this.statusBar1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.statusBar1.Location = new System.Drawing.Point(0, 299);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						   this.statusBarPanel1,
																						   this.statusBarPanel2,
																						   this.statusBarPanel3});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(482, 24);
			this.statusBar1.SizingGrip = false;
			this.statusBar1.TabIndex = 1;
			this.statusBar1.Text = "statusBar1";
			// 
			// statusBarPanel1
			// 
			this.statusBarPanel1.Text = "Time: 07/31 23:34:40";
			this.statusBarPanel1.Width = 145;
			// 
			// statusBarPanel2
			// 
			this.statusBarPanel2.Text = "Next Send Time: ---";
			this.statusBarPanel2.Width = 200;
			// 
			// statusBarPanel3
			// 
			this.statusBarPanel3.Alignment = System.Windows.Forms.HorizontalAlignment.Right;
			this.statusBarPanel3.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanel3.Text = "Status: STANDBY";
			this.statusBarPanel3.Width = 137;
			// 
			// rtb_Rireki
			// 
			this.rtb_Rireki.Location = new System.Drawing.Point(8, 216);
			this.rtb_Rireki.Name = "rtb_Rireki";
			this.rtb_Rireki.ReadOnly = true;
			this.rtb_Rireki.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
			this.rtb_Rireki.Size = new System.Drawing.Size(344, 80);
			this.rtb_Rireki.TabIndex = 2;
			this.rtb_Rireki.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 200);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(120, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "送信履歴（最大２０コ）";
			// 
			// cb_StartTray
			// 
			this.cb_StartTray.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.cb_StartTray.Location = new System.Drawing.Point(360, 240);
			this.cb_StartTray.Name = "cb_StartTray";
			this.cb_StartTray.Size = new System.Drawing.Size(112, 16);
			this.cb_StartTray.TabIndex = 4;
			this.cb_StartTray.Text = "タスクトレイで起動";
			this.cb_StartTray.CheckedChanged += new System.EventHandler(this.cb_StartTray_CheckedChanged);
			// 
			// bt_SetTray
			// 
			this.bt_SetTray.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.bt_SetTray.Location = new System.Drawing.Point(360, 264);
			this.bt_SetTray.Name = "bt_SetTray";
			this.bt_SetTray.Size = new System.Drawing.Size(112, 24);
			this.bt_SetTray.TabIndex = 5;
			this.bt_SetTray.Text = "タスクトレイに格納";
			this.bt_SetTray.Click += new System.EventHandler(this.bt_SetTray_Click);
			// 
			// notifyIcon1
			// 
			this.notifyIcon1.ContextMenu = this.contextMenu1;
			this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
			this.notifyIcon1.Text = "Kansoku Mail [send]-STANDBY";
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menu_FormShow,
																						 this.menu_Exit2});
			// 
			// menu_FormShow
			// 
			this.menu_FormShow.Index = 0;
			this.menu_FormShow.Text = "フォームの表示";
			this.menu_FormShow.Click += new System.EventHandler(this.menu_FormShow_Click);
			// 
			// menu_Exit2
			// 
			this.menu_Exit2.Index = 1;
			this.menu_Exit2.Text = "終了";
			this.menu_Exit2.Click += new System.EventHandler(this.menu_Exit_Click);
			// 
			// timer1
			// 
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// notifyIcon2
			// 
			this.notifyIcon2.ContextMenu = this.contextMenu1;
			this.notifyIcon2.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon2.Icon")));
			this.notifyIcon2.Text = "Kansoku Mail [send]-ACTIVE";
			// 
			// MainFrm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(482, 323);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.bt_SetTray,
																		  this.cb_StartTray,
																		  this.label2,
																		  this.rtb_Rireki,
																		  this.statusBar1,
																		  this.groupBox1,
																		  this.bt_TestSend});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "MainFrm";
			this.Text = "Kansoku Mail [Send] Version1.00";
			this.EnabledChanged += new System.EventHandler(this.MainFrm_EnabledChanged);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainFrm_Closing);
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel3)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Visual styles are enabled before any form exists so that the controls built in the
			// MainFrm constructor use them.
			Application.EnableVisualStyles(); 
			Application.DoEvents ();

			Application.Run(new MainFrm());
		}

		//送信先設定
		private void menu_Send_Click(object sender, System.EventArgs e)
		{
			// The form is disabled before the modal dialog opens. That change to Enabled, and any
			// later one, runs MainFrm_EnabledChanged, which redraws the labels and recomputes the
			// next send time.
			SendSetDlg sendsetdlg = new SendSetDlg(mailmanage.sendsetting,this);
			this.Enabled = false;
			sendsetdlg.ShowDialog();
		}

		//メールアカウント
		private void menu_Mail_Click(object sender, System.EventArgs e)
		{
			// Same pattern as the send-target dialog: the dialog receives the mail settings object
			// and this form, and the form is disabled first.
			MailSetDlg mailsetdlg = new MailSetDlg(mailmanage.mailsetting,this);
			this.Enabled = false;
			mailsetdlg.ShowDialog();
		}

		//送信フォルダ設定
		private void menu_Folder_Click(object sender, System.EventArgs e)
		{
			// Same pattern again, passing the folder settings object.
			FolderSetDlg foldersetdlg = new FolderSetDlg(mailmanage.foldersetting,this);
			this.Enabled = false;
			foldersetdlg.ShowDialog();	
		}

		//制御クラスのデータを画面に反映
		private void ShowCondition()
		{
			//データ確保
			string reftoaddress = mailmanage.sendsetting.ToAddress;
			bool reftimetype = mailmanage.sendsetting.IsOnceDay;
			string refpath1 = mailmanage.foldersetting.Path1;
			string refpath2 = mailmanage.foldersetting.Path2;
			string refafter1 = mailmanage.foldersetting.AfterPath1;
			string refafter2 = mailmanage.foldersetting.AfterPath2;
			
			//表示内容作成
			this.lb_ToAddress.Text = "送信先アドレス：" + reftoaddress;

			this.lb_Interval.Text = "送信間隔：";
			if (reftimetype) {
				this.lb_Interval.Text += "１日１回 毎日";
				this.lb_Interval.Text += mailmanage.sendsetting.OnceHour.ToString();
				this.lb_Interval.Text += "時";
				this.lb_Interval.Text += mailmanage.sendsetting.OnceMinute.ToString();
				this.lb_Interval.Text += "分";
			}
			else {
				this.lb_Interval.Text += "１時間に１回 毎時";
				this.lb_Interval.Text += mailmanage.sendsetting.EveryMinute.ToString();
				this.lb_Interval.Text += "分";
			}

			this.lb_Path1.Text = "Path1: " + refpath1;
			// The date part is appended only when a path is set and its date setting is nonzero;
			// PathDateStr builds the suffix from that setting.
			if ((refpath1 != "") && (mailmanage.foldersetting.Path1_Date != 0)) this.lb_Path1.Text += "\\" + mailmanage.PathDateStr(mailmanage.foldersetting.Path1_Date);

			this.lb_Path2.Text = "Path2: " + refpath2;
			if ((refpath2 != "") && (mailmanage.foldersetting.Path2_Date != 0)) this.lb_Path2.Text += "\\" + mailmanage.PathDateStr(mailmanage.foldersetting.Path2_Date);

			// AfterExec selects how sent files are shown to be handled. 1 lists both destination
			// folders, 2 shows delete-after-send, and any other value shows that files are neither
			// moved nor deleted.
			if (mailmanage.foldersetting.AfterExec == 1) {
				this.lb_AfterPath1.Text = "移動先Path1: " + refafter1;
				this.lb_AfterPath2.Text = "移動先Path2: " + refafter2;
			}
			else if (mailmanage.foldersetting.AfterExec == 2) {
				this.lb_AfterPath1.Text = "送信後削除";
				this.lb_AfterPath2.Text = "";
			}
			else {
				this.lb_AfterPath1.Text = "送信後移動・削除しない";
				this.lb_AfterPath2.Text = "";
			}
		}

		private void MainFrm_EnabledChanged(object sender, System.EventArgs e)
		{
			ShowCondition();
			// A dialog may have changed the schedule, so the next time is recomputed, but only
			// while sending is active. In standby the panel keeps its placeholder.
			if (startsetclass.Active) {
				NextSendTime = RtnNextSndTime();
				this.statusBarPanel2.Text = "Next Send Time: " + NextSendTime.ToString("MM/dd HH:mm");
			}
		}

		//送信可能に
		private void cb_Enable_CheckedChanged(object sender, System.EventArgs e)
		{
			if (cb_Enable.Checked) {
				//設定アクティブ
				statusBarPanel3.Text = "status: ACTIVE";
				// Active is the flag the timer checks, and it is also the value saved to the
				// settings file at exit, so the enabled state carries over to the next start.
				startsetclass.Active = true;
				//次送信時刻決定
				NextSendTime = RtnNextSndTime();
				statusBarPanel2.Text = "Next Send Time: " + NextSendTime.ToString("MM/dd HH:mm");
			} else {
				//設定スタンバイ
				statusBarPanel3.Text = "status: STANDBY";
				// NextSendTime is left unchanged here but is ignored while Active is false;
				// checking the box again recomputes it.
				startsetclass.Active = false;
				statusBarPanel2.Text = "Next Send Time: ---";
			}
		}
		
		//バージョンダイアログ
		private void menu_About_Click(object sender, System.EventArgs e)
		{
			About aboutdlg = new About();
			aboutdlg.ShowDialog();		
		}

		//タスクトレイに格納
		private void bt_SetTray_Click(object sender, System.EventArgs e)
		{
			//フォーム消去
			this.WindowState = FormWindowState.Minimized;
			// After minimizing and hiding from the taskbar, the tray icon is the only way back.
			// The icon follows the current enable state: notifyIcon2 when active, notifyIcon1 in
			// standby. The Hide menu item also runs this handler.
			this.ShowInTaskbar = false;
			//アイコン格納
			if (this.cb_Enable.Checked) this.notifyIcon2.Visible = true;
			else this.notifyIcon1.Visible = true;
		}

		//終了ボタン
		private void menu_Exit_Click(object sender, System.EventArgs e)
		{
			//設定保存
			if (!StartSetting_Write(startsetclass)) MessageBox.Show("設定ファイル書き込みに失敗しました",CommonClass.AppName,MessageBoxButtons.OK,MessageBoxIcon.Warning);
			// Settings are saved first; a failed write only shows a warning and the application
			// still exits.
			Application.Exit();
		}

		//フォーム表示
		private void menu_FormShow_Click(object sender, System.EventArgs e)
		{
			// Restores the window and hides both tray icons, whichever one was showing.
			this.WindowState = FormWindowState.Normal;
			this.ShowInTaskbar = true;
			this.notifyIcon1.Visible = false;
			this.notifyIcon2.Visible = false;		
		}

		//起動時の動作を設定
		private void StartSetReflection()
		{
			//起動設定設定
			startsetclass = StartSetting_Read();
			// Setting Checked fires cb_Enable_CheckedChanged only when it changes from the
			// unchecked default; that handler marks Active and computes NextSendTime.
			if (startsetclass.Active) this.cb_Enable.Checked = true;
			//起動時タスクトレイの処理
			if (startsetclass.TaskTray){
				//フォーム消去
				this.cb_StartTray.Checked = true;
				// Starting in the tray uses the same minimize-and-hide approach as
				// bt_SetTray_Click, with the icon chosen from Active.
				this.WindowState = FormWindowState.Minimized;
				this.ShowInTaskbar = false;
				//アイコン格納
				if (startsetclass.Active) {
					this.notifyIcon1.Visible = false;
					this.notifyIcon2.Visible = true;
				} else {
					this.notifyIcon1.Visible = true;
					this.notifyIcon2.Visible = false;
				}
			} else {
				this.cb_StartTray.Checked = false;
				this.notifyIcon1.Visible = false;
				this.notifyIcon2.Visible = false;
			}		
		}

		//設定ファイル オープン
		private StartSettingClass StartSetting_Read()
		{
			// FileMode.Open throws when the file is missing, so a missing, unreadable or malformed
			// file all end in the catch. The user is told, and a new StartSettingClass with its
			// default values is used instead.
			string filename = CommonClass.StartSetFile;
			XmlSerializer serializer;			
			FileStream fs;
			StartSettingClass ssc;
			try {		
				serializer = new XmlSerializer(typeof(StartSettingClass));
				using (fs = new FileStream(filename, FileMode.Open)) {
					ssc = (StartSettingClass)serializer.Deserialize(fs);
				}
			}
			catch {
				MessageBox.Show("起動設定ファイルを正常に読み込めませんでした。",CommonClass.AppName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				ssc = new StartSettingClass();
				return ssc;
			}	
			return ssc;
		}

		//動作設定ファイル上書き
		private bool StartSetting_Write(StartSettingClass ssc)
		{
			string filename = CommonClass.StartSetFile;
			XmlSerializer serializer;			
			FileStream fs;
			try {		
				serializer = new XmlSerializer(typeof(StartSettingClass));
				// FileMode.Create replaces any existing file. Any exception while opening or
				// serializing reaches the caller as false rather than being thrown.
				using (fs = new FileStream(filename, FileMode.Create)) {
					serializer.Serialize(fs,ssc);
				}
			}
			catch (Exception){
				return false;
			}
			return true;
		}

		//起動時タスクトレイで起動 チェックボックス
		private void cb_StartTray_CheckedChanged(object sender, System.EventArgs e)
		{
			// Only the stored flag changes here; it takes effect at the next start, once the
			// settings file has been written.
			if (this.cb_StartTray.Checked) startsetclass.TaskTray = true;
			else startsetclass.TaskTray = false;
		}

		//終了時に設定ファイル書き込み
		private void MainFrm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			//設定保存
			if (!StartSetting_Write(startsetclass)) MessageBox.Show("設定ファイル書き込みに失敗しました",CommonClass.AppName,MessageBoxButtons.OK,MessageBoxIcon.Warning);
		}

		//タイマ
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			//現時刻を表示
			this.statusBarPanel1.Text = "Time: " + DateTime.Now.ToString("MM/dd HH:mm:ss");
			//送信可能状態かつ次回送信時刻を確認
			if (startsetclass.Active && (DateTime.Compare(DateTime.Now,NextSendTime) >= 0)) ExecSend();	
		}

		//送信実行
		private void ExecSend()
		{
			//タイマをしばし停止(送信進行中、並びに、送信完了直後に再実行されるのを抑制)
			timer1.Enabled = false;

			//送信中表示
			statusBarPanel3.Text = "status: SEND";

			//送信実行
			int rtn = 0;
			// If Send throws, the attempt counts as a send error (111), so nothing is moved or
			// deleted and the send is tried again.
			try {
				rtn = mailmanage.Send();
			}
			catch (Exception){
				rtn = 111;
			}
			// The send result is logged before it is acted on. A result of 0 then adds a second
			// entry from Movefiles, where code 1000 writes nothing.
			WriteHistory(rtn);

			//送信動作確定
			if (rtn == 0) {
				//移動 送信完了
				int retrn = mailmanage.Movefiles();
				// Files are moved or deleted only after a successful send, and the next regular
				// time is taken whatever Movefiles returns.
				WriteHistory(retrn);
				//次回送信時刻更新
				NextSendTime = RtnNextSndTime();
			}
			else if (rtn < 0) {
				//設定エラー	次回送信時刻更新
				NextSendTime = RtnNextSndTime();
			}
			else {
				//送信エラー EMailサーバ 3分後に再トライ
				NextSendTime = System.DateTime.Now.AddMinutes(3);
			}
			
			//送信動作反映 Active なら活動中
			if (startsetclass.Active) {
				// When Active is false, as for a test send in standby, only the status text is
				// reset and the next-time panel is left alone.
				this.statusBarPanel2.Text = "Next Send Time: " + NextSendTime.ToString("MM/dd HH:mm");
				statusBarPanel3.Text = "status: ACTIVE";
			}
			else {
				statusBarPanel3.Text = "status: STANDBY";
			}

			//タイマをしばし停止を解除
			timer1.Enabled = true;
		}

		//次回送信時刻を確定
		private System.DateTime RtnNextSndTime()
		{
			DateTime nowdt = System.DateTime.Now;
			DateTime NextTime;
			//時刻フラグが True なら 送信時刻を設定
			if (mailmanage.sendsetting.IsOnceDay) {
				// Daily mode uses today at OnceHour:OnceMinute:00 and moves it to tomorrow if that
				// is not strictly later than now. At 10:30 with a 09:00 setting the result is
				// 09:00 tomorrow; at 08:00 it is 09:00 today. An hour outside 0–23 or a minute
				// outside 0–59 makes the DateTime constructor throw.
				NextTime = new DateTime(nowdt.Year,nowdt.Month,nowdt.Day,mailmanage.sendsetting.OnceHour,mailmanage.sendsetting.OnceMinute,0);
				//送信予定時刻 <= 現時刻ならば １日後
				if (DateTime.Compare(NextTime,nowdt) <= 0) NextTime = NextTime.AddDays(1);
			}
			else {
				// Hourly mode uses this hour at EveryMinute:00, pushed one hour ahead when not
				// later than now. At 14:50 with minute 15, 14:15 has passed, so the result is
				// 15:15. Because the check is <=, a send at exactly 14:15:00 also schedules 15:15
				// rather than 14:15 again.
				NextTime = new DateTime(nowdt.Year,nowdt.Month,nowdt.Day,nowdt.Hour,mailmanage.sendsetting.EveryMinute,0);
				//送信予定時刻 <= 現時刻ならば １時間後
				if (DateTime.Compare(NextTime,nowdt) <= 0) NextTime = NextTime.AddHours(1);
			}
			return NextTime;
		}

		//送信履歴に書き込み
		private void WriteHistory(int rtn)
		{
			//表示文字列が空の場合は、表示しない。
			if (RtnHistoryText(rtn) == "") return;
			
			// The first line is shown without a trailing newline. Each later redraw rebuilds the
			// whole box from the array.
			if (linenum == 0) {
				linestr[0] = RtnHistoryText(rtn);
				this.rtb_Rireki.Text = linestr[0];
				linenum ++;
			} else if (linenum < linemax) {
				// Shifts every stored line up one slot, starting from the top so nothing is
				// overwritten before it is copied. The copy from index linenum moves an empty
				// slot.
				for (int i = linenum; i >= 0; i--) {
					linestr[i+1] = linestr[i];
				}
				//表示の一定ルールに従って、書き込み
				linestr[0] = RtnHistoryText(rtn);
				//テキストボックスの初期化
				this.rtb_Rireki.Text = "";
				// Draws from the oldest line at the highest index down to linestr[0], so the
				// newest line ends up at the bottom.
				for (int i = linenum; i >= 0; i--) {
					this.rtb_Rireki.Text += linestr[i] + "\n";
				}
				linenum ++;

			} else {
				// Reached once linenum equals linemax (after 19 entries). The shift from index
				// linemax-1 overwrites linestr[linemax], dropping the oldest line, so the box
				// never shows more than linemax+1 = 20 lines.
				for (int i = (linemax-1); i >= 0; i--) {
					linestr[i+1] = linestr[i];
				}
				//表示の一定ルールに従って、書き込み
				linestr[0] = RtnHistoryText(rtn);
				//テキストボックスの初期化
				this.rtb_Rireki.Text = "";
				for (int j = linemax; j >= 0; j--) {
					this.rtb_Rireki.Text += linestr[j] + "\n";
				}
			}
		}

		//履歴文字列を作成
//		-1: メール作成失敗
//		0: 送信完了
//		1: システム起動
//		101:設定エラー
//		102:メール添付失敗
//		103:POP認証失敗
//		110:SMTPサーバ接続失敗
//		111:メール送信時エラー
//		112:SMTPサーバ切断失敗
//		1000:常に、何もしない。
//		1001:送信ファイル移動完了
//		1002:送信ファイル削除完了
//		1101:送信ファイル移動失敗
//		1102:送信ファイル削除失敗
		private string RtnHistoryText(int rtn)
		{
			string inStr;

			// Every code gets a timestamped line except 1000, which returns an empty string so
			// WriteHistory skips it. Codes not listed fall through to the unknown-error text.
			switch (rtn)
			{
				case 1:
					inStr = DateTime.Now.ToString("MM/dd HH:mm:ss")+": システム起動"; break;
				case 0:
					inStr = DateTime.Now.ToString("MM/dd HH:mm:ss")+": 送信完了"; break;
				case -1:
					inStr = DateTime.Now.ToString("MM/dd HH:mm:ss")+": メール作成失敗"; break;
				case 101:
					inStr = DateTime.Now.ToString("MM/dd HH:mm:ss")+": 送信設定エラー"; break;
				case 102:
					inStr = DateTime.Now.ToString("MM/dd HH:mm:ss")+": メール添付ファイルエラー"; break;
				case 103:
					inStr = DateTime.Now.ToString("MM/dd HH:mm:ss")+": POP認証失敗"; break;
				case 110:
					inStr = DateTime.Now.ToString("MM/dd HH:mm:ss")+": SMTPサーバ接続失敗"; break;
				case 111:
					inStr = DateTime.Now.ToString("MM/dd HH:mm:ss")+": メール送信時エラー"; break;
				case 112:
					inStr = DateTime.Now.ToString("MM/dd HH:mm:ss")+": SMTPサーバ切断失敗"; break;
				case 1000:
					inStr = ""; break;		//表示しない。
				case 1001:
					inStr = DateTime.Now.ToString("MM/dd HH:mm:ss")+": 送信ファイル移動完了"; break;
				case 1002:
					inStr = DateTime.Now.ToString("MM/dd HH:mm:ss")+": 送信ファイル削除完了"; break;
				case 1101:
					inStr = DateTime.Now.ToString("MM/dd HH:mm:ss")+": 送信ファイル移動失敗"; break;
				case 1102:
					inStr = DateTime.Now.ToString("MM/dd HH:mm:ss")+": 送信ファイル削除失敗"; break;
				default:
					inStr = DateTime.Now.ToString("MM/dd HH:mm:ss")+": 不明なエラー"; break;
			}
			return inStr;
		}

		/// <summary>
		/// A test send goes through ExecSend whatever Active is set to, so it logs, may move or
		/// delete files, and replaces NextSendTime just like a scheduled send.
		/// </summary>
		private void bt_TestSend_Click(object sender, System.EventArgs e)
		{
			ExecSend();
		}

		//ヘルプ開始
		private void menu_Help_Click(object sender, System.EventArgs e)
		{
			// Opens the file named by CommonClass.HelpFile with this form as its parent.
			Help.ShowHelp(this, CommonClass.HelpFile);		
		}

	}
}
