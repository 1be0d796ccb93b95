/*
 * Exports mail from Outlook through the Redemption library into a folder tree on disk, one file
 * per item, in the format chosen by the radio buttons, and keeps a run log in a text box and,
 * optionally, in a file. A click on the start button checks the output folder, opens the log
 * writer and calls outlookSpiller. That logs on to each profile and hands the root folder of each
 * store to TraverseFolder, which recurses through subfolders and passes every item to
 * DoSaveThisOne; it builds a cleaned path with GetSafePath and GetCertainFileName and calls
 * SaveAs. The flags foundPathTooLong and foundPathProblem and the writer sw are shared across a
 * run and read when it ends. The export runs on the UI thread, so the code calls Update to repaint
 * between steps, and a trial counter and the output path are kept in two registry keys under HKLM,
 * read on load and written at the start of each run.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Redemption;
using System.IO;
using System.Text.RegularExpressions;

namespace WindowsApplication1
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.MenuItem menuItem11;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem12;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
		private System.Windows.Forms.CheckBox chkLogToFile;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.TextBox txtLog;
		private System.Windows.Forms.TextBox txtLogFileName;
		private System.Windows.Forms.GroupBox groupBox3;
		/// <summary>
		/// The five output-type radio buttons share groupBox3, so checking one clears the others;
		/// EML starts checked.
		/// </summary>
		private System.Windows.Forms.RadioButton rbOutAsMSG;
		private System.Windows.Forms.RadioButton rbOutAsEML;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.TextBox txtOutPath;
		private System.Windows.Forms.Button btnBrowseOutPath;
		private System.Windows.Forms.RadioButton rbtnOutAsTxt;
		private System.Windows.Forms.RadioButton rbtnOutAsTNEF;
		private System.Windows.Forms.RadioButton rbtnOutAsHTML;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button3;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		
		/// <summary>
		/// When true, items are saved unchanged and the form is titled as registered; when false,
		/// DoSaveThisOne marks each exported item as a trial copy.
		/// </summary>
		private bool xbitwise = false;
		/// <summary>
		/// Set when GetCertainFileName redirects a name into the PathTooLong folder or cannot
		/// create it; reset at the start of each run and reported in a warning after it.
		/// </summary>
		private bool foundPathTooLong = false;
		/// <summary>
		/// Set when a folder or item directory cannot be created; reset at the start of each run
		/// and reported after it.
		/// </summary>
		private bool foundPathProblem = false;

		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		/// <summary>
		/// Trial counter read from and written to the registry; GetRegistryValues resets it to 0
		/// when it is above TryMax or when the two registry copies disagree.
		/// </summary>
		private int TryLeft = 15;
		private int TryMax = 15;

		/// <summary>
		/// Clean up any resources being used.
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
		/// <summary>
		/// Log file writer opened in append mode by button1_Click only while "Log To File" is
		/// checked, written by LogThis, and closed at the end of the run or by LogThis after a
		/// failed write.
		/// </summary>
		System.IO.StreamWriter sw;

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.button1 = new System.Windows.Forms.Button();
            this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
            this.menuItem10 = new System.Windows.Forms.MenuItem();
            this.menuItem11 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem12 = new System.Windows.Forms.MenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.chkLogToFile = new System.Windows.Forms.CheckBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.rbtnOutAsHTML = new System.Windows.Forms.RadioButton();
            this.rbtnOutAsTNEF = new System.Windows.Forms.RadioButton();
            this.rbtnOutAsTxt = new System.Windows.Forms.RadioButton();
            this.rbOutAsMSG = new System.Windows.Forms.RadioButton();
            this.rbOutAsEML = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.txtOutPath = new System.Windows.Forms.TextBox();
            this.btnBrowseOutPath = new System.Windows.Forms.Button();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.button2 = new System.Windows.Forms.Button();
            this.txtLogFileName = new System.Windows.Forms.TextBox();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.button3 = new System.Windows.Forms.Button();
            this.statusStrip1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.button1.Location = new System.Drawing.Point(8, 132);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(500, 66);
            this.button1.TabIndex = 0;
            this.button1.Text = "Start  Exporting  Email Using Outlook Now!";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem10,
            this.menuItem4,
            this.menuItem1});
            // 
            // menuItem10
            // 
            this.menuItem10.Index = 0;
            this.menuItem10.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem11});
            this.menuItem10.Text = "&File";
            // 
            // menuItem11
            // 
            this.menuItem11.Index = 0;
            this.menuItem11.Text = "E&xit";
            this.menuItem11.Click += new System.EventHandler(this.menuItem11_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 1;
            this.menuItem4.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem7,
            this.menuItem6});
            this.menuItem4.Text = "&View";
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 0;
            this.menuItem7.Text = "&Output Folder";
            this.menuItem7.Click += new System.EventHandler(this.menuItem7_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 1;
            this.menuItem6.Text = "outlookSpiller Log";
            this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 2;
            this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem2,
            this.menuItem3,
            this.menuItem12});
            this.menuItem1.Text = "&Help";
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 0;
            this.menuItem2.Text = "&Support Page";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 1;
            this.menuItem3.Text = "&Purchase";
            this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
            // 
            // menuItem12
            // 
            this.menuItem12.Index = 2;
            this.menuItem12.Text = "&About";
            this.menuItem12.Click += new System.EventHandler(this.menuItem12_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 246);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(534, 22);
            this.statusStrip1.TabIndex = 6;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(50, 17);
            this.toolStripStatusLabel1.Text = "Ready...";
            // 
            // chkLogToFile
            // 
            this.chkLogToFile.AutoSize = true;
            this.chkLogToFile.Location = new System.Drawing.Point(14, 13);
            this.chkLogToFile.Name = "chkLogToFile";
            this.chkLogToFile.Size = new System.Drawing.Size(85, 17);
            this.chkLogToFile.TabIndex = 7;
            this.chkLogToFile.Text = "Log To File?";
            this.chkLogToFile.UseVisualStyleBackColor = true;
            this.chkLogToFile.CheckedChanged += new System.EventHandler(this.chkLogToFile_CheckedChanged);
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new System.Drawing.Point(12, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(522, 231);
            this.tabControl1.TabIndex = 8;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.groupBox3);
            this.tabPage1.Controls.Add(this.groupBox2);
            this.tabPage1.Controls.Add(this.button1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(514, 205);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Main";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.rbtnOutAsHTML);
            this.groupBox3.Controls.Add(this.rbtnOutAsTNEF);
            this.groupBox3.Controls.Add(this.rbtnOutAsTxt);
            this.groupBox3.Controls.Add(this.rbOutAsMSG);
            this.groupBox3.Controls.Add(this.rbOutAsEML);
            this.groupBox3.Location = new System.Drawing.Point(8, 6);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(500, 48);
            this.groupBox3.TabIndex = 7;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Output Type";
            // 
            // rbtnOutAsHTML
            // 
            this.rbtnOutAsHTML.AutoSize = true;
            this.rbtnOutAsHTML.Location = new System.Drawing.Point(222, 19);
            this.rbtnOutAsHTML.Name = "rbtnOutAsHTML";
            this.rbtnOutAsHTML.Size = new System.Drawing.Size(55, 17);
            this.rbtnOutAsHTML.TabIndex = 4;
            this.rbtnOutAsHTML.Text = "HTML";
            this.rbtnOutAsHTML.UseVisualStyleBackColor = true;
            // 
            // rbtnOutAsTNEF
            // 
            this.rbtnOutAsTNEF.AutoSize = true;
            this.rbtnOutAsTNEF.Location = new System.Drawing.Point(431, 18);
            this.rbtnOutAsTNEF.Name = "rbtnOutAsTNEF";
            this.rbtnOutAsTNEF.Size = new System.Drawing.Size(53, 17);
            this.rbtnOutAsTNEF.TabIndex = 3;
            this.rbtnOutAsTNEF.Text = "TNEF";
            this.rbtnOutAsTNEF.UseVisualStyleBackColor = true;
            // 
            // rbtnOutAsTxt
            // 
            this.rbtnOutAsTxt.AutoSize = true;
            this.rbtnOutAsTxt.Location = new System.Drawing.Point(331, 19);
            this.rbtnOutAsTxt.Name = "rbtnOutAsTxt";
            this.rbtnOutAsTxt.Size = new System.Drawing.Size(46, 17);
            this.rbtnOutAsTxt.TabIndex = 2;
            this.rbtnOutAsTxt.Text = "TXT";
            this.rbtnOutAsTxt.UseVisualStyleBackColor = true;
            // 
            // rbOutAsMSG
            // 
            this.rbOutAsMSG.AutoSize = true;
            this.rbOutAsMSG.Location = new System.Drawing.Point(119, 18);
            this.rbOutAsMSG.Name = "rbOutAsMSG";
            this.rbOutAsMSG.Size = new System.Drawing.Size(49, 17);
            this.rbOutAsMSG.TabIndex = 1;
            this.rbOutAsMSG.Text = "MSG";
            this.rbOutAsMSG.UseVisualStyleBackColor = true;
            // 
            // rbOutAsEML
            // 
            this.rbOutAsEML.AutoSize = true;
            this.rbOutAsEML.Checked = true;
            this.rbOutAsEML.Location = new System.Drawing.Point(18, 18);
            this.rbOutAsEML.Name = "rbOutAsEML";
            this.rbOutAsEML.Size = new System.Drawing.Size(47, 17);
            this.rbOutAsEML.TabIndex = 0;
            this.rbOutAsEML.TabStop = true;
            this.rbOutAsEML.Text = "EML";
            this.rbOutAsEML.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.txtOutPath);
            this.groupBox2.Controls.Add(this.btnBrowseOutPath);
            this.groupBox2.Location = new System.Drawing.Point(8, 60);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(500, 66);
            this.groupBox2.TabIndex = 6;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Output Folder Location";
            // 
            // txtOutPath
            // 
            this.txtOutPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtOutPath.Location = new System.Drawing.Point(6, 29);
            this.txtOutPath.Name = "txtOutPath";
            this.txtOutPath.Size = new System.Drawing.Size(455, 20);
            this.txtOutPath.TabIndex = 3;
            this.txtOutPath.Text = "c:\\myemailfiles\\out\\";
            this.txtOutPath.TextChanged += new System.EventHandler(this.txtOutPath_TextChanged);
            // 
            // btnBrowseOutPath
            // 
            this.btnBrowseOutPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowseOutPath.Image = ((System.Drawing.Image)(resources.GetObject("btnBrowseOutPath.Image")));
            this.btnBrowseOutPath.Location = new System.Drawing.Point(467, 29);
            this.btnBrowseOutPath.Name = "btnBrowseOutPath";
            this.btnBrowseOutPath.Size = new System.Drawing.Size(20, 20);
            this.btnBrowseOutPath.TabIndex = 4;
            this.btnBrowseOutPath.Click += new System.EventHandler(this.btnBrowseOutPath_Click);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.button3);
            this.tabPage2.Controls.Add(this.button2);
            this.tabPage2.Controls.Add(this.txtLogFileName);
            this.tabPage2.Controls.Add(this.txtLog);
            this.tabPage2.Controls.Add(this.chkLogToFile);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(514, 205);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Log";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.Image = global::WindowsApplication1.Properties.Resources.FOLDER_1;
            this.button2.Location = new System.Drawing.Point(449, 9);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(50, 23);
            this.button2.TabIndex = 9;
            this.button2.Text = "browse";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // txtLogFileName
            // 
            this.txtLogFileName.Location = new System.Drawing.Point(105, 11);
            this.txtLogFileName.Name = "txtLogFileName";
            this.txtLogFileName.Size = new System.Drawing.Size(338, 20);
            this.txtLogFileName.TabIndex = 8;
            this.txtLogFileName.Text = "c:\\outlookSpiller.txt";
            // 
            // txtLog
            // 
            this.txtLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLog.Location = new System.Drawing.Point(14, 104);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtLog.Size = new System.Drawing.Size(485, 84);
            this.txtLog.TabIndex = 0;
            this.txtLog.Visible = false;
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(14, 57);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(125, 23);
            this.button3.TabIndex = 10;
            this.button3.Text = "Show Internal Log";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(534, 268);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.statusStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu1;
            this.Name = "Form1";
            this.Text = "outlookSpiller";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// STAThread on Main puts the UI thread in a single-threaded apartment, which the
			// folder and file dialogs used by this form require.
			Application.Run(new Form1());
		}
		

		public string WorkOnThisRightNow;
		public bool IAmFinished;

		/// <summary>
		/// Lower-cases a name and turns every character other than a-z, 0-9, dot, brackets,
		/// parentheses and hyphen into an underscore, so "Sent Items" becomes "sent_items"; unlike
		/// GetSafePath it keeps dots and does not collapse repeated underscores.
		/// </summary>
		string SafeFileName(string filename)
		{

            return Regex.Replace(filename.ToLower(), @"[^a-z0-9.\[\]\(\)-]", "_");

		}

		
		/// <summary>
		/// Recursive walk of one folder; thisPath is the profile and store prefix relative to the
		/// output folder, growing by one folder name per level, and always ends in a backslash.
		/// </summary>
		void TraverseFolder(string thisPath, RDOFolder thisFolder)
		{
			// Redemption collections are 1-based, so indexes run from 1 to Count inclusive. Each
			// item is saved under thisPath plus this folder's cleaned name, with no separator
			// added because thisPath already ends in a backslash.
			for(int a =1; a <= thisFolder.Items.Count; a++)
			{
				RDOMail rItem;
				rItem = thisFolder.Items[a];
				DoSaveThisOne(thisPath + SafeFileName(thisFolder.Name), rItem);
			}
			for(int i = 1; i <= thisFolder.Folders.Count; i++)
			{
				RDOFolder aFolder = thisFolder.Folders[i];
                // The subfolder's directory is created under the output folder before recursing;
                // GetSafePath keeps backslashes and colons, so only the name parts are altered.
                string safePath = GetSafePath(txtOutPath.Text + thisPath + "\\" + SafeFileName(thisFolder.Name) + "\\" + SafeFileName(aFolder.Name));
				try
				{
                    if (!Directory.Exists(safePath))
                        Directory.CreateDirectory(safePath);
						// The prefix passed down is thisPath + "\\" + name + "\\"; since thisPath
						// already ends in a backslash, the separator before this folder's name is
						// doubled, which is the form DoSaveThisOne matches when it strips
						// "\\top_of_personal_folders".
						TraverseFolder(thisPath + "\\" + SafeFileName(thisFolder.Name) + "\\",
							aFolder);

				}
				catch(Exception E)
				{
                    // Any exception from creating the directory or from the whole recursive walk
                    // beneath it lands here, so one bad subtree is logged, flags foundPathProblem,
                    // and the loop goes on with the next sibling folder.
                    LogThis("Path Exception Encountered During Create Directory \r\nThis Path Could not be followed:" + safePath + "\r\n" + E);
					foundPathProblem = true;
				}

			}
		}
		/// <summary>
		/// Appends a line to the on-screen log and, while "Log To File" is checked, to sw.
		/// </summary>
		void LogThis(string thisLogLine)
		{
			try
			{
                // If appending to the text box throws, the catch clears it and leaves a reset
                // marker with the time, so the log window starts over instead of stopping the
                // export; the line that failed is not shown on screen.
                txtLog.Text += thisLogLine + "\r\n";
			}
			catch
			{
				txtLog.Clear();
                txtLog.Text = "";
                txtLog.Text += " .............................................................. ";
                txtLog.Text += " Log Window Overflow - Resetting : " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString() + " ";
                txtLog.Text += " .............................................................. ";
			}
			// The file write depends only on the check box, so sw must be open whenever the box is
			// checked during a run; button1_Click either opens it or clears the box.
			if(chkLogToFile.Checked==true)
			{
				try
				{
					sw.WriteLine(thisLogLine);
				}
				catch(Exception LogWriteException)
				{
					// Clearing the box raises chkLogToFile_CheckedChanged, which does nothing on
					// uncheck, and keeps every later LogThis call in the run away from the writer.
					// Answering No closes the form.
					chkLogToFile.Checked=false;
					// The run's end closes the writer only while the box is checked, so it is
					// closed here.
					try { sw.Close(); } catch { }
					DialogResult WriteLogDr;
					WriteLogDr = MessageBox.Show("Could Not Write Log File \r\n"+LogWriteException.Message +" \r\n\r\n Continue?","Error",MessageBoxButtons.YesNo,MessageBoxIcon.Error);
					if(WriteLogDr==DialogResult.No)
					{
						this.Close();
					}
				}
			}
		}		
		/// <summary>
		/// Connects to Outlook and exports every store of every profile. The first Logon with
		/// Missing arguments only tests that a session can be opened at all; on failure the user is
		/// told Outlook is needed and nothing is exported.
		/// </summary>
		void outlookSpiller()
		{
			RDOSession objSession = null;
			try
			{
				 objSession = new RDOSessionClass();
				object Nil = System.Reflection.Missing.Value;
				objSession.Logon(Nil,Nil,false,true,Nil, false);
				objSession.Logoff();
			}
			catch(System.SystemException e)
			{
				LogThis(" Connection Exception: " + e.Message);
				System.Windows.Forms.MessageBox.Show("Is Outlook not installed?\r\nOutlook is required by this application.\r\nFailed to connect to Outlook\r\n\r\n" + e.Message);
				return; // can't connect to Outlook
			}
			// Enumerate each profile that can be accessed on the local machine
			try
			{
				// Each profile is logged on to in turn, its stores walked, and logged off before
				// the next one.
				foreach (string strProfile in objSession.Profiles)
				{
					// An exception inside one profile is logged and the loop moves on, so one
					// unreachable profile does not end the whole run.
					try
					{
                        // Logs off a session left open when a previous profile's export threw
                        // before reaching its Logoff.
                        if (objSession.LoggedOn)objSession.Logoff(); //ifalreadyopened
						objSession.Logon(strProfile, System.Reflection.Missing.Value, false, true, System.Reflection.Missing.Value, false);
                        for (int i = 1; i <= objSession.Stores.Count; i++)
                        {
                                RDOFolder objOutlookFolder;
                                objOutlookFolder =
                                        objSession.Stores[i].IPMRootFolder;
                                // The prefix is profile\store\, so each store gets its own tree
                                // under the output folder; profile "Outlook" with store "Personal
                                // Folders" gives "Outlook\Personal Folders\" before cleaning.
                                TraverseFolder(strProfile + "\\" + objSession.Stores[i].Name + "\\", objOutlookFolder);

                        }
						objSession.Logoff();
					}
					catch(System.SystemException e)
					{
						LogThis(" Session Exception in trying to connect to profile: "+strProfile+"\r\n" + e.Message);
						continue;
					}
				}

			}
			catch(System.SystemException e)
			{
				LogThis(" Major Session Exception: " + e.Message);
				System.Windows.Forms.MessageBox.Show(" Error, Unable to Continue - Session Exception: " + e.Message);
			}			
			finally
			{
                // The finally block logs off on every path, including a failure thrown while
                // reading the profile list.
                if (objSession != null)
                    if (objSession.LoggedOn) objSession.Logoff();
			}
		}
		void outlookSpillerNow()
		{	
			outlookSpiller();
		}

		/// <summary>
		/// Runs one export. The output path must already be in clean form: GetSafePath also
		/// lower-cases, so "C:\Mail Out\" is rewritten to "c:\mail_out\" and the click stops there;
		/// on the next click the path is unchanged and the run proceeds.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{

            string safePath = GetSafePath(txtOutPath.Text);
            if (safePath != txtOutPath.Text)
            {
                txtOutPath.Text = safePath;
                MessageBox.Show("Your output path included unsafe characters and has been fixed!\r\nPlease check that the corrected path is ok and try again.",
                    "Folder Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                txtOutPath.Focus();
                return;
            }
            else
            {
                // A trailing backslash is added because later paths are built by plain
                // concatenation, such as txtOutPath.Text + "PathTooLong\\".
                if (!txtOutPath.Text.EndsWith("\\")) txtOutPath.Text += "\\";
                // Either a missing folder or an exception from the check stops the run; this
                // method never creates the top output folder.
                try
                {
                    if (!Directory.Exists(txtOutPath.Text))
                    {
                        MessageBox.Show("Please select a valid output folder first!",
                            "Folder Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        txtOutPath.Focus();
                        return;
                    }
                }
                catch
                {
                    MessageBox.Show("Please select a valid output folder first!",
                            "Folder Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtOutPath.Focus();
                    return;
                }
            }
			ShowWorkingOn();

			// The flags are reset before logging starts so the warnings at the end describe only
			// this run.
			foundPathTooLong = false;
			foundPathProblem = false;
			if (chkLogToFile.Checked)
			{
				try
				{
				// Opened in append mode, so each run adds to the file. If opening fails the box is
				// cleared and the user can go on without file logging or cancel.
				sw = new StreamWriter(txtLogFileName.Text,true);
				}
					
				catch(Exception LogCreateException)
				{
					chkLogToFile.Checked=false;
					DialogResult LogCreateErrorDr;
					LogCreateErrorDr = MessageBox.Show("Could Not Create Log File! \r\n\r\n"+LogCreateException+" \r\n\r\n CONTINUE?","Error",MessageBoxButtons.YesNo,MessageBoxIcon.Error);
					if(LogCreateErrorDr==DialogResult.No)
					{
                        ShowWorkingOff();
						return;
					}
				}

			}
			LogThis(" ============================================================== ");
            LogThis(" Started: " + System.DateTime.Now.ToLongDateString() + " " + System.DateTime.Now.ToLongTimeString() + " ");
            LogThis(" Output folder : " + txtOutPath.Text + " ");
			// Only the selected type is logged here; DoSaveThisOne and GetCertainFileName read the
			// same radio buttons again for each item, so all three chains must list the same
			// types.
			if(rbOutAsEML.Checked)
			{
                LogThis(" Output type : EML ");
			}
            
			
			else if (rbOutAsMSG.Checked)
			{
                LogThis(" Output type : MSG ");
			}
			else if (rbtnOutAsTxt.Checked)				
			{
                LogThis(" Output type : TXT ");

			}
			else if (rbtnOutAsTNEF.Checked)
			{
                LogThis(" Output type : TNEF ");
			}
			else if (rbtnOutAsHTML.Checked)
			{
                LogThis(" Output type : HTML ");

			}
            LogThis(" .............................................................. ");
            // The button is disabled and the form repainted by hand, because the export below
            // blocks the UI thread until it returns.
            button1.Text = "Working ... Please Be Patient!";
            button1.Enabled = false;
            this.Update();
            // Persists the output path and the current trial counter to both registry keys before
            // exporting.
            StoreRegistryValues();
            toolStripStatusLabel1.Text = "Working ... " + DateTime.Now.ToLongTimeString();
                this.Update();
				outlookSpillerNow();
            LogThis(" Finished: " + System.DateTime.Now.ToLongDateString() + " " + System.DateTime.Now.ToLongTimeString() + " ");
            LogThis(" ============================================================== ");
            // chkLogToFile may have been cleared during the run if a write failed, in which case
            // LogThis has already closed the writer.
            if (chkLogToFile.Checked)
            {
                try
                {
                    // Flush then Close the writer, with a message if the final write fails.
                    sw.Flush();
                    sw.Close();
                }
                catch (Exception LogCloseException)
                {
                    MessageBox.Show("Could Not Write Log File \r\n" + LogCloseException.Message);
                }
            }
			ShowWorkingOff();
            button1.Text = "Start Exporting Email Using Outlook Now!";
            toolStripStatusLabel1.Text = "Finished. " + DateTime.Now.ToLongTimeString();
            button1.Enabled = true;
				this.Update();
				MessageBox.Show("Finished.\r\noutlookSpiller Completed the Conversion!","Success",
					MessageBoxButtons.OK,MessageBoxIcon.Information);



                // These warnings come after the success box, so a run with skipped or redirected
                // items still reports "Finished" first.
                if (foundPathTooLong)
                {
                    MessageBox.Show("During export, one or more items were found to be too long to store with their full names and path!\r\nYou can find these items in the 'PathTooLong' output folder." +
                        "\r\nCheck the log for additional information.", "Warning!",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);

                }

                if (foundPathProblem)
                {
                    MessageBox.Show("During export, one or more paths were found that were problematic and could not be processed!\r\n" +
                        "Check the log for additional information.", "Error!",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);

                }
		}
		/// <summary>
		/// Only toggles the start button; used around a run and around flushing the log window.
		/// </summary>
		void ShowWorkingOn()
		{
			button1.Enabled = false;
		}
		void ShowWorkingOff()
		{
			button1.Enabled = true;
		}

		private void btnBrowseOutputPath_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog MyFolderBrowserDialog = new FolderBrowserDialog();
			MyFolderBrowserDialog.Description = "Please Select the Folder that holds your Email Files.";
			MyFolderBrowserDialog.ShowNewFolderButton = true;
			DialogResult MyDialogResult = DialogResult.None;
			MyDialogResult =MyFolderBrowserDialog.ShowDialog();
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
			GetRegistryValues();
			String AssemblyVersion;
			AssemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "."+System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString()+"."+System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Revision.ToString();
			if(xbitwise) 
			{
				menuItem3.Visible = false;
				this.Text = "outlookSpiller Registered Version " + AssemblyVersion;   
			}
			else
				this.Text = "outlookSpiller Trial Version " + AssemblyVersion;
		}

		/// <summary>
		/// Makes sure two registry keys exist under HKLM\SOFTWARE, reads the saved output path and
		/// trial counter from the first, and compares the counter with the copy kept in the second.
		/// </summary>
		private void GetRegistryValues()
		{
			Microsoft.Win32.RegistryKey RKCalneVo = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE",true);
			// CreateSubKey on an existing key opens it, so this chain can run on every call; the
			// final key is then reopened read-only for GetValue.
			RKCalneVo.CreateSubKey("CalneVo"); 
			RKCalneVo = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\CalneVo",true);
			RKCalneVo.CreateSubKey("outlookSpiller"); 
			Microsoft.Win32.RegistryKey Key = Microsoft.Win32.Registry.LocalMachine;
			Key = Key.OpenSubKey("SOFTWARE\\CalneVo\\outlookSpiller");

			Object objOutPath = Key.GetValue("OutPath");
			if(objOutPath!=null)
				this.txtOutPath.Text = objOutPath.ToString();
			
			objOutPath= Key.GetValue("TAM");
			if(objOutPath!=null)
				TryLeft = System.Convert.ToInt16(objOutPath.ToString());
			// A counter above TryMax (15) is reset to 0, written back to both keys, and the user
			// is asked to register.
			if(this.TryLeft > this.TryMax)
			{
				TryLeft = 0;
				StoreRegistryValues();
				MessageBox.Show("You have exceeded your trial limit. Please Register","Please Register", MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
		
			RKCalneVo = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE",true);
			RKCalneVo.CreateSubKey("XBitEaME"); 
			RKCalneVo = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\XBitEaME",true);
			RKCalneVo.CreateSubKey("EaME"); 
			Key = Microsoft.Win32.Registry.LocalMachine;
			Key = Key.OpenSubKey("SOFTWARE\\XBitEaME\\EaME");
			Object xbit = Key.GetValue("XBitEaME");
			// The second copy must equal TryLeft; if it exists and differs, the counter is reset
			// the same way. A missing value is accepted, so the first run passes.
			if(xbit!=null && TryLeft != System.Convert.ToInt16(xbit.ToString()))
			{
				TryLeft = 0;
				StoreRegistryValues();
				MessageBox.Show("You have exceeded your trial limit. Please Register","Please Register", MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Writes the output path and TryLeft to the first key and the same TryLeft to XBitEaME in
		/// the second, so both copies agree right after a store and the comparison in
		/// GetRegistryValues passes on the next load.
		/// </summary>
		private void StoreRegistryValues()
		{
			
			Microsoft.Win32.RegistryKey RKCalneVo = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE",true);
			RKCalneVo.CreateSubKey("CalneVo"); 
			RKCalneVo = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\CalneVo",true);
			RKCalneVo.CreateSubKey("outlookSpiller"); 
			Microsoft.Win32.RegistryKey Key = Microsoft.Win32.Registry.LocalMachine;
			Key = Key.OpenSubKey("SOFTWARE\\CalneVo\\outlookSpiller",true);
			
			Key.SetValue("OutPath",this.txtOutPath.Text);
			
			Key.SetValue("TAM",System.Convert.ToString(this.TryLeft ));
			RKCalneVo = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE",true);
			RKCalneVo.CreateSubKey("XBitEaME"); 
			RKCalneVo = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\XBitEaME",true);
			RKCalneVo.CreateSubKey("EaME"); 
			Key = Microsoft.Win32.Registry.LocalMachine;
			Key = Key.OpenSubKey("SOFTWARE\\XBitEaME\\EaME",true);
			Key.SetValue("XBitEaME",System.Convert.ToString(this.TryLeft ));
			
		}

		private void menuItem11_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void menuItem2_Click(object sender, System.EventArgs e)
		{
            // Process.Start with a web address opens it in the default browser.
            System.Diagnostics.Process.Start("http://CalneVo.example/outlookSpiller.html");
		}

		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			System.Diagnostics.Process.Start("https://www.regnow.com/softsell/nph-softsell.cgi?item=YOUR-ITEM-ID");
		}

		private void menuItem12_Click(object sender, System.EventArgs e)
		{
			About();
		}
		void About()
		{
			string Copyright;
			String AssemblyName;
            String AssemblyVersion;
			AssemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            AssemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			Copyright = DateTime.Now.Year.ToString();
			
			MessageBox.Show(AssemblyName+"\n\r\n\rVersion " + AssemblyVersion+"\n\r\n\rCopyright: " + Copyright +"\n\r", "About", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

     
        /// <summary>
        /// Saves one mail item to disk. thisFolderName is the relative folder path built by
        /// TraverseFolder; items whose subject, recipients and sender address are all null are
        /// skipped.
        /// </summary>
        void DoSaveThisOne(String thisFolderName, RDOMail rItem)
        {
            if (rItem != null)
            {
                if (rItem.Subject != null || rItem.To != null || rItem.SenderEmailAddress != null)
                {
                    // In trial mode the subject gets a prefix, which also changes the output file
                    // name.
                    if (!xbitwise)
                    {
                        String originalSubject = rItem.Subject;
                        rItem.Subject = "(outlookSpiller Trial Version) " + originalSubject;

                        // A new Random is seeded with the current millisecond for each item, so
                        // items handled within the same millisecond get the same draw. Next(1, 10)
                        // yields 1 to 9, and only 1 and 2 replace the body, about 2 items in 9.
                        Random MyRandom = new Random(DateTime.Now.Millisecond);
                        int SilliestRandomCheckEver = MyRandom.Next(1, 10);
                        if (SilliestRandomCheckEver < 3)
                        {
                            rItem.Body = "Please Consider registering outlookSpiller at http://CalneVo.example/outlookSpiller.html ";
                            rItem.HTMLBody = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\"><html xmlns=\"http://www.w3.org/1999/xhtml\"><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=iso-8859-1\" /><title>Untitled Document</title></head><body><h2 align=\"center\">Thank you for trying outlookSpiller! </h2><h3 align=\"center\">We hope the testing is going well for you.</h3><h4 align=\"center\">If it is, please consider purchasing the registered version at:</h4><p align=\"center\"><a href=\"http://CalneVo.example/outlookSpiller.html\">http://CalneVo.example/outlookSpiller.html </a></p><h4 align=\"center\">The registered version will not have these reminders!</h4><hr width=\"90%\" /><p align=\"center\">&nbsp;</p></body></html>";
                            if (rbtnOutAsTxt.Checked)
                                rItem.Body = "Thank you for trying outlookSpiller! \r\nWe hope the testing is going well for you.\r\nIf it is, please consider purchasing the registered version at:\r\nhttp://CalneVo.example/outlookSpiller.html \r\nThe registered version will not have these reminders!\r\n";

                        }
                    }

                    try
                    {
                        // Setting Sent can throw for some items; the failure is ignored and the
                        // item is saved as it is.
                        rItem.Sent = true;
                    }
                    catch
                    { }

                    string thisOutPath = txtOutPath.Text + thisFolderName + "\\";
                    // The doubled separator before "top_of_personal_folders" is removed, so
                    // "c:\out\outlook\personal_folders\\top_of_personal_folders\inbox\" becomes
                    // "c:\out\outlook\personal_folders\inbox\".
                    thisOutPath = GetSafePath(thisOutPath); thisOutPath = thisOutPath.Replace(@"\\top_of_personal_folders", "");

                    // An empty or null subject becomes "<No_Subject>", which GetCertainFileName
                    // then cleans to "_no_subject_".
                    string thisFileName = rItem.Subject;
                    if (thisFileName == null) thisFileName = "<No_Subject>";
                    if (thisFileName == "") thisFileName = "<No_Subject>";
                    if (thisOutPath == null)
                    {
                        LogThis("OutPath Was Empty\r\nPath:" + thisOutPath + "\r\nTrying to save:" + thisFileName);
                        return;
                    }

                    // GetCertainFileName returns thisOutPath + "\\" + name; since thisOutPath
                    // already ends in a backslash, removing thisOutPath + "\\" leaves just the
                    // name. A name redirected to PathTooLong starts with another folder, so
                    // nothing is removed and the full path stays.
                    thisFileName = GetCertainFileName(thisOutPath, thisFileName);

                    thisFileName = thisFileName.Replace(thisOutPath + "\\", "");

                    string fullfilename = "";

                    // That full path is recognised by its "\PathTooLong\" part and used as is;
                    // otherwise the bare name is joined to the item's folder.
                    if(thisFileName.IndexOf(@"\PathTooLong\")>-1)
                    {
                        fullfilename = thisFileName;
                        LogThis("Path Too Long Encountered\r\nLong Path:" + thisOutPath + "\r\nSaved as:" + thisFileName);
                        foundPathTooLong = true;
                    }
                    else
                    {
                        // GetDirectoryName drops the trailing backslash, so "c:\out\a\inbox\"
                        // gives "c:\out\a\inbox" before the name is appended.
                        fullfilename = Path.GetDirectoryName(thisOutPath) + "\\" + thisFileName;
                    }

                    // The item's folder is created when missing; if that fails the item is logged
                    // as failed and skipped.
                    try
                    {
                        if (!Directory.Exists(Path.GetDirectoryName(thisOutPath)))
                            Directory.CreateDirectory(Path.GetDirectoryName(thisOutPath));
                    }
                    catch (Exception E)
                    {
                        LogThis("Path Exception Encountered During Create Directory \r\nProblem Path:" + thisOutPath + "\r\n" + E);
                        LogThis("Failed EMail:" + fullfilename);
                        foundPathProblem = true;
                        return;
                    }

                    try
                    {
                        // Each branch pairs an extension with the format code passed to SaveAs; it
                        // must match the chain in GetCertainFileName, which checks for clashes
                        // with the same extension.
                        if (rbOutAsEML.Checked)
                        {
                            rItem.SaveAs(fullfilename + ".eml", 1024);
                        }
                        else if (rbOutAsMSG.Checked)
                        {
                            rItem.SaveAs(fullfilename + ".msg", 3);
                        }
                        else if (rbtnOutAsTxt.Checked)
                        {
                            rItem.SaveAs(fullfilename + ".txt", 0);
                        }
                        else if (rbtnOutAsTNEF.Checked)
                        {
                            rItem.SaveAs(fullfilename + ".tnef", 1025);
                        }
                        else if (rbtnOutAsHTML.Checked)
                        {
                            rItem.SaveAs(fullfilename + ".html", 5);

                        }
                    }
                    catch (Exception E)
                    {
                        // A failed save is only logged, and the run continues with the next item.
                        LogThis("Error during save of\r\n" + thisOutPath + "\\" + thisFileName + ".ext\r\n" + E.Message);
                    }

                    // Update repaints the status bar while the UI thread is busy with the export.
                    toolStripStatusLabel1.Text = "Working ... " + thisFileName + " " + DateTime.Now.ToLongTimeString();
                    this.Update();
                }
            }
        }

		/// <summary>
		/// Opens the log file with the program associated with its type, only when the file exists.
		/// </summary>
		private void menuItem6_Click(object sender, System.EventArgs e)
		{
			if(File.Exists(txtLogFileName.Text))
			{
			System.Diagnostics.Process.Start(txtLogFileName.Text);
			}
			else
			{
				MessageBox.Show("Sorry, but the Detail and Debug Log Does Not Exist or has been moved or renamed","Open Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void radioButton1_CheckedChanged(object sender, System.EventArgs e)
		{
		
		}

		private void radioButton2_CheckedChanged(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// The chosen folder gets a trailing backslash, the form button1_Click expects.
		/// </summary>
		private void btnBrowseOutPath_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog MyFolderBrowserDialog = new FolderBrowserDialog();
			MyFolderBrowserDialog.Description = "Please Select the Folder that you want to put your converted Email Files.";
			MyFolderBrowserDialog.SelectedPath = this.txtOutPath.Text;
			MyFolderBrowserDialog.ShowNewFolderButton = true;
			DialogResult MyDialogResult = DialogResult.None;
			MyDialogResult =MyFolderBrowserDialog.ShowDialog();
			if(MyDialogResult == DialogResult.OK)
			{
				txtOutPath.Text= MyFolderBrowserDialog.SelectedPath + "\\";
			}

		}

		/// <summary>
		/// Red text marks a path that does not exist; the check runs on every edit and when
		/// GetRegistryValues loads a saved path.
		/// </summary>
		private void txtOutPath_TextChanged(object sender, System.EventArgs e)
		{
			if(!Directory.Exists(txtOutPath.Text))
			{
                txtOutPath.ForeColor = Color.Red;
			}
			else
			{
                txtOutPath.ForeColor = Color.Black;
			}
		}

		/// <summary>
		/// Opens the output folder through the shell only when it exists.
		/// </summary>
		private void menuItem7_Click(object sender, System.EventArgs e)
		{
			if(Directory.Exists(txtOutPath.Text))
			System.Diagnostics.Process.Start(txtOutPath.Text);
			else
				MessageBox.Show("Your Output Folder Does Not Exist");

		}
		
		/// <summary>
		/// Turns a subject into a file name under outpath and returns outpath + "\\" + name with
		/// no extension; with a clash the name is numbered, such as "report(2)". The caller strips
		/// outpath + "\\" and appends the extension.
		/// </summary>
		private string GetCertainFileName(string outpath, string filename)
		{
            // Unlike SafeFileName this pattern replaces the dot too, so "Re: Q3 Report" becomes
            // "re__q3_report" and then "re_q3_report" once repeated underscores are collapsed.
            filename = Regex.Replace(filename.ToLower(), @"[^a-z0-9\[\]\(\)-]", "_");
            if (filename.IndexOf("__") > -1)
                while (filename.IndexOf("__") > -1)
                    filename = filename.Replace("__", "_");
            
            try
            {
                // Names are cut to 59 characters. The dot was already replaced, so GetExtension is
                // empty here and a 70-character subject keeps its first 59 characters.
                if (Path.GetFileNameWithoutExtension(filename).Length > 59)
                    filename = Path.GetFileNameWithoutExtension(filename).Substring(0, 59) + Path.GetExtension(filename);
            }
            catch
            {
                // Any exception while cutting the name replaces the whole name with
                // "[UnknownSubject]".
                LogThis("Found an email subject with invalid and unexpected filename Characters.[a]\r\nRenaming to [UnknownSubject] \r\n - bad subject: " + filename + "\r\n - in path: " + outpath);
                filename = "[UnknownSubject]";
            }

            // When folder plus name reaches 240 characters, the name is kept but the folder
            // becomes PathTooLong under the output folder, so that item loses its place in the
            // tree.
            if (outpath.Length + filename.Length >= 240)
            {
                // DoSaveThisOne recognises the redirect only by finding "\PathTooLong\" in the
                // returned string.
                outpath = txtOutPath.Text + "PathTooLong\\";
                try
                {
                    if (!Directory.Exists(outpath))
                        Directory.CreateDirectory(outpath);
                }
                catch (Exception E2)
                {
                    LogThis("Path Exception Encountered During Create Directory For Long Path Files.\r\nProblem Path on certain filename:" + outpath + "\r\n" + E2);
                    foundPathTooLong = true;
                }
            }

            // The extension defaults to ".eml" and follows the selected button, so the clash check
            // tests the same file SaveAs will write.
            String myfilextension = ".eml";
			if(rbOutAsEML.Checked)
			{
				myfilextension = ".eml";
			}
			else if (rbOutAsMSG.Checked)
			{
				myfilextension = ".msg";
			}
			else if (rbtnOutAsTxt.Checked)				
			{
				myfilextension = ".txt";

			}
			else if (rbtnOutAsTNEF.Checked)
			{
				myfilextension = ".tnef";
			}
			else if (rbtnOutAsHTML.Checked)
			{
				myfilextension = ".html";

			}

            // On a clash, numbers start at 1 and rise until a free name is found, such as
            // "re_q3_report(1).eml". If that full path is over 245 characters, the subject is
            // dropped and names such as "(1).eml" are tried instead.
            if (File.Exists(outpath + filename + myfilextension))
            {
                string GoodFilename;
                int i = 1;
                while (true)
                {
                    GoodFilename = outpath + Path.GetFileNameWithoutExtension(filename) + "(" + i.ToString() + ")" + myfilextension;
                    if (!File.Exists(GoodFilename)) break;
                    i++;
                }
                if (GoodFilename.Length > 245)
                {
                    int Found = 1;
                    while (true)
                    {
                        GoodFilename = outpath + "(" + Found.ToString() + ")" + myfilextension;
                        if (!File.Exists(GoodFilename)) break;
                        Found++;
                    }


                }

                // The numbered name is returned in the same shape as a free one, so that a clash
                // in "PathTooLong" is saved there too.
                return outpath + "\\" + Path.GetFileNameWithoutExtension(GoodFilename);
            }
            else
                return outpath + "\\" + filename;
		}
        
        /// <summary>
        /// Cleans a whole path: lower-cases it, keeps letters, digits, backslash, colon, brackets,
        /// parentheses and hyphen, turns everything else into "_", and collapses runs of
        /// underscores. So "C:\My Mail\Q1.Archive\" becomes "c:\my_mail\q1_archive\"; dots and
        /// spaces are always replaced, while doubled backslashes are left alone.
        /// </summary>
        private string GetSafePath(string outpath)
        {
            outpath = Regex.Replace(outpath.ToLower(), @"[^a-z0-9\\:\[\]\(\)-]", "_");
            if (outpath.IndexOf(@"__") > -1)
                while (outpath.IndexOf(@"__") > -1)
                    outpath = outpath.Replace("__", "_");

            return outpath;
        }
		private void button2_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog MyOpenFileDialog = new OpenFileDialog();

			MyOpenFileDialog.Title = "Please Select the File that you want to Store your Log To during Execution.";
			MyOpenFileDialog.FileName =this.txtLogFileName.Text;
			MyOpenFileDialog.InitialDirectory=Path.GetDirectoryName(txtLogFileName.Text);
			// CheckFileExists is off so a new log file can be named, while its folder must already
			// exist.
			MyOpenFileDialog.CheckFileExists=false;
			MyOpenFileDialog.CheckPathExists=true;

			DialogResult MyDialogResult = DialogResult.None;
			MyDialogResult =MyOpenFileDialog.ShowDialog();
			if(MyDialogResult == DialogResult.OK)
			{
				// The log file name is set after the box is checked, so the CheckedChanged handler
				// runs while the previous file name is still in the box.
				chkLogToFile.Checked = true;
				this.txtLogFileName.Text=MyOpenFileDialog.FileName;
				if(txtLog.Text.Length > 0)
				{
					DialogResult YesNoCopy = MessageBox.Show("Would you like to store the current Log Window Contents to This File?",
						"Log Data Available",MessageBoxButtons.YesNo,MessageBoxIcon.Question);
					if(YesNoCopy == DialogResult.Yes)
					{
						StoreWindowLogToFile();
					}
				}
			}

		}

		/// <summary>
		/// Appends the window contents to the log file through its own writer, then replaces the
		/// window text with a short marker so the same lines are not flushed twice.
		/// </summary>
		private void StoreWindowLogToFile()
		{
			ShowWorkingOn();
			try
			{


				System.IO.StreamWriter sw2;
				sw2 = new StreamWriter(txtLogFileName.Text,true);
				sw2.WriteLine("----------------------------------------------------------------------------");
				sw2.WriteLine("Log Window Flushed to File at:" + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString());
				sw2.WriteLine("............................................................................");
				sw2.WriteLine(this.txtLog.Text);
				sw2.WriteLine("----------------------------------------------------------------------------");
				sw2.Flush();
				sw2.Close();
				this.txtLog.Text = "Log Window Flushed to File at:" + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString();
				this.txtLog.Text += "\r\n............................................................................";
				ShowWorkingOff();
			}
			catch(Exception StoreEx)
			{
				ShowWorkingOff();
				MessageBox.Show("Could not write data to log file!\r\n" + StoreEx.Message, "Log Failure",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Offers to copy existing window contents only when the box becomes checked; unchecking,
		/// including by LogThis or button1_Click after a failure, does nothing.
		/// </summary>
		private void chkLogToFile_CheckedChanged(object sender, System.EventArgs e)
		{
			if(chkLogToFile.Checked)
			{
				if(txtLog.Text.Length > 0)
				{
					DialogResult YesNoCopy = MessageBox.Show("Would you like to store the current Log Window Contents to This File?",
						"Log Data Available",MessageBoxButtons.YesNo,MessageBoxIcon.Question);
					if(YesNoCopy == DialogResult.Yes)
					{
						StoreWindowLogToFile();
					}
				}
			}
		}

		private void button3_Click(object sender, System.EventArgs e)
		{
            // The caption doubles as the state: the log is shown only when the text equals "Show
            // Internal Log", so the captions set below must stay identical to this string.
            if(button3.Text=="Show Internal Log")
            {
                try
                {
                    this.txtLog.Visible = true;
                    button3.Text = "Hide Internal Log";
                }
                catch(Exception E)
                {
                    MessageBox.Show("Could not show log file!\r\nThere may be a problem with your video settings, or available resources.\r\nTry the 'Log To File' option, and then use the View Menu to View the Log." +
                                    "\r\n"+E.Message ,"Log Display Failure",
					                MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                this.txtLog.Visible = false;
                button3.Text = "Show Internal Log";
            }
		}
	}
}
