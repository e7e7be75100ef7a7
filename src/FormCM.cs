/*
 * Main window of an editor for a pair of header and data BIG archives. The user opens a hdr_*.big
 * and a dat_*.big from one folder. The left list shows each speech entry, with a player name added
 * to numeric IDs from PlayersList.csv, and the right list shows the samples of the selected
 * speech. Selecting a speech loads it into m_CurrentHdr and m_CurrentDat, either from the archives
 * on disk or from the in-RAM slot tables, and edits are registered back through SaveInRam or
 * AddFileInRAM so both archives point at the same slot. Samples travel as .wav files converted by
 * the external "sx" program in the working folder, and Save writes both archives and reloads their
 * directories.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Media;
using System.Text;
using System.IO;
using System.Diagnostics;

namespace CommentaryMaster
{
	/// <summary>
	/// Commentary Master 2005 - Main Window
	/// </summary>
	public class FormCM : System.Windows.Forms.Form
	{
		/// <summary>
		/// Full path of the header archive chosen in the first Open dialog; Save writes back to
		/// this path.
		/// </summary>
		private string			m_HdrFileName;
		private string			m_DatFileName;
		private string			m_HdrPath;
		private string			m_DatPath;

		/// <summary>
		/// Directory objects for the two archives; LoadCurrentSpeech uses the header archive's
		/// index for the data archive too, so both must list the same entries at the same
		/// positions.
		/// </summary>
		private BigFile			m_HdrBig;
		private BigFile			m_DatBig;

		/// <summary>
		/// The speech currently shown in the right list; sample import, export, edit and clone all
		/// read or change these two objects.
		/// </summary>
		private HdrFile			m_CurrentHdr;
		private DatFile			m_CurrentDat;
		private AsfFile			m_CurrentAsf;

		/// <summary>
		/// In-RAM slot tables shared by both archives: slot m of m_InRamHdr and slot m of
		/// m_InRamDat hold the header and data of the same entry, and m_IndexInRAM counts the slots
		/// in use.
		/// </summary>
		private HdrFile[]		m_InRamHdr = new HdrFile[9500];
		private DatFile[]		m_InRamDat = new DatFile[9500];

		/// <summary>
		/// Parallel tables filled from PlayersList.csv, with one ID and one name per line; entries
		/// past the loaded lines keep ID 0.
		/// </summary>
		public	int[]			m_PlayerId = new int[25000];
		public	string[]		m_PlayerName = new string[25000];
		/// <summary>
		/// Holds 'A' to 'Z' once InitializeNameList has run; IsNumeric and DuplicatePlayer test
		/// names against it.
		/// </summary>
		private	char[]			m_Letters = new char[26];
		private int m_IndexInRAM;

		/// <summary>
		/// Set while a pair of archives is open; menuOpen_Click uses it to close the previous pair
		/// first.
		/// </summary>
		private bool m_OpenFileFlag;
		/// <summary>
		/// True from EditSound until the editor process exits; the three names below tell
		/// processAudacity_Exited which sample to bring back.
		/// </summary>
		private bool m_EditFileFlag;
		private string m_EditAsfFileName;
		private string m_EditWavFileName;
		private string m_EditBaseFileName;
		/// <summary>
		/// Set when a pair is opened and cleared by Save or Close; no other code reads it.
		/// </summary>
		private bool m_BackupFileFlag;

		/// <summary>
		/// Folder paths end with a separator so callers can append a bare file name.
		/// </summary>
		public	string			m_SamplesFolder;
		public	string			m_SpeechFolder;
		public	string			m_WorkingFolder;

		private System.Diagnostics.Process processSX;
		private System.Diagnostics.Process processAudacity;
		private System.Windows.Forms.Panel panelLeft;
		private System.Windows.Forms.ToolBarButton buttonEdit;

		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.MenuItem menuHelp;
		private System.Windows.Forms.MenuItem menuHelpFile;
		private System.Windows.Forms.MenuItem menuAbout;
		private System.Windows.Forms.Splitter splitter;
		private System.Windows.Forms.Panel panelRight;
		private System.Windows.Forms.ToolBar toolBarLeft;
		private System.Windows.Forms.ToolBar toolBarRight;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.ToolBarButton sep1;
		private System.Windows.Forms.ToolBarButton buttonDuplicatePlayer;
		private System.Windows.Forms.ToolBarButton buttonRemovePlayer;
		private System.Windows.Forms.ToolBarButton sep2;
		private System.Windows.Forms.ToolBarButton buttonImportPlayer;
		private System.Windows.Forms.ToolBarButton buttonExportPlayer;
		private System.Windows.Forms.ToolBarButton sep3;
		private System.Windows.Forms.ToolBarButton sep4;
		private System.Windows.Forms.ToolBarButton buttonImportSound;
		private System.Windows.Forms.ToolBarButton buttonExportSound;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.MenuItem menuOpen;
		private System.Windows.Forms.MenuItem menuClose;
		private System.Windows.Forms.MenuItem menuClone;
		private System.Windows.Forms.MenuItem menuRemove;
		private System.Windows.Forms.MenuItem menuExit;
		private System.Windows.Forms.MenuItem menuSample;
		private System.Windows.Forms.MenuItem menuSampleExport;
		private System.Windows.Forms.MenuItem menuSampleImport;
		private System.Windows.Forms.MenuItem menuEdit;
		private System.Windows.Forms.MenuItem menuSpeech;
		private System.Windows.Forms.MenuItem menuSpeechExport;
		private System.Windows.Forms.MenuItem menuSpeechImport;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.StatusBar statusBarLeft;
		private System.Windows.Forms.StatusBar statusBarRight;
		private System.Windows.Forms.ListBox listBoxLeft;
		private System.Windows.Forms.ListBox listBoxRight;
		private System.Windows.Forms.ToolBarButton buttonImportPlus;
		private System.Windows.Forms.MenuItem menuImportPlayers;
		private System.Windows.Forms.MenuItem menuRemoveUnknown;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuItem menuSave;

		public FormCM()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Must follow InitializeComponent because InitializeVariables clears controls, and
			// must run before any IsNumeric call because it fills m_Letters.
			InitializeNameList();
			InitializeVariables();

			// Samples and Speech live under CM05 in the user's documents folder and are created on
			// first run; the working folder is the process's current directory.
			m_SamplesFolder = Environment.GetFolderPath (Environment.SpecialFolder.MyDocuments) + Path.DirectorySeparatorChar + "CM05" + Path.DirectorySeparatorChar + "Samples" + Path.DirectorySeparatorChar;
			m_SpeechFolder = Environment.GetFolderPath (System.Environment.SpecialFolder.MyDocuments) + Path.DirectorySeparatorChar + "CM05" + Path.DirectorySeparatorChar + "Speech" + Path.DirectorySeparatorChar;
			m_WorkingFolder = Environment.CurrentDirectory + Path.DirectorySeparatorChar;

			if (!Directory.Exists(m_SamplesFolder))
			{
				Directory.CreateDirectory(m_SamplesFolder);
			}

			if (!Directory.Exists(m_SpeechFolder))
			{
				Directory.CreateDirectory(m_SpeechFolder);
			}

			if (!Directory.Exists(m_WorkingFolder))
			{
				Directory.CreateDirectory(m_WorkingFolder);
			}
		}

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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormCM));
			this.panelLeft = new System.Windows.Forms.Panel();
			this.listBoxLeft = new System.Windows.Forms.ListBox();
			this.statusBarLeft = new System.Windows.Forms.StatusBar();
			this.toolBarLeft = new System.Windows.Forms.ToolBar();
			this.sep1 = new System.Windows.Forms.ToolBarButton();
			this.buttonExportPlayer = new System.Windows.Forms.ToolBarButton();
			this.buttonImportPlayer = new System.Windows.Forms.ToolBarButton();
			this.sep2 = new System.Windows.Forms.ToolBarButton();
			this.buttonDuplicatePlayer = new System.Windows.Forms.ToolBarButton();
			this.buttonRemovePlayer = new System.Windows.Forms.ToolBarButton();
			this.buttonImportPlus = new System.Windows.Forms.ToolBarButton();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.menuOpen = new System.Windows.Forms.MenuItem();
			this.menuClose = new System.Windows.Forms.MenuItem();
			this.menuSave = new System.Windows.Forms.MenuItem();
			this.menuExit = new System.Windows.Forms.MenuItem();
			this.menuSpeech = new System.Windows.Forms.MenuItem();
			this.menuSpeechExport = new System.Windows.Forms.MenuItem();
			this.menuSpeechImport = new System.Windows.Forms.MenuItem();
			this.menuImportPlayers = new System.Windows.Forms.MenuItem();
			this.menuClone = new System.Windows.Forms.MenuItem();
			this.menuRemove = new System.Windows.Forms.MenuItem();
			this.menuRemoveUnknown = new System.Windows.Forms.MenuItem();
			this.menuSample = new System.Windows.Forms.MenuItem();
			this.menuSampleExport = new System.Windows.Forms.MenuItem();
			this.menuSampleImport = new System.Windows.Forms.MenuItem();
			this.menuEdit = new System.Windows.Forms.MenuItem();
			this.menuHelp = new System.Windows.Forms.MenuItem();
			this.menuHelpFile = new System.Windows.Forms.MenuItem();
			this.menuAbout = new System.Windows.Forms.MenuItem();
			this.splitter = new System.Windows.Forms.Splitter();
			this.panelRight = new System.Windows.Forms.Panel();
			this.listBoxRight = new System.Windows.Forms.ListBox();
			this.statusBarRight = new System.Windows.Forms.StatusBar();
			this.toolBarRight = new System.Windows.Forms.ToolBar();
			this.sep3 = new System.Windows.Forms.ToolBarButton();
			this.buttonExportSound = new System.Windows.Forms.ToolBarButton();
			this.buttonImportSound = new System.Windows.Forms.ToolBarButton();
			this.sep4 = new System.Windows.Forms.ToolBarButton();
			this.buttonEdit = new System.Windows.Forms.ToolBarButton();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.processSX = new System.Diagnostics.Process();
			this.processAudacity = new System.Diagnostics.Process();
			this.panelLeft.SuspendLayout();
			this.panelRight.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelLeft
			// 
			this.panelLeft.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelLeft.Controls.Add(this.listBoxLeft);
			this.panelLeft.Controls.Add(this.statusBarLeft);
			this.panelLeft.Controls.Add(this.toolBarLeft);
			this.panelLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelLeft.Location = new System.Drawing.Point(0, 0);
			this.panelLeft.Name = "panelLeft";
			this.panelLeft.Size = new System.Drawing.Size(240, 265);
			this.panelLeft.TabIndex = 0;
			// 
			// listBoxLeft
			// 
			this.listBoxLeft.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listBoxLeft.Location = new System.Drawing.Point(0, 48);
			this.listBoxLeft.Name = "listBoxLeft";
			this.listBoxLeft.ScrollAlwaysVisible = true;
			this.listBoxLeft.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.listBoxLeft.Size = new System.Drawing.Size(236, 186);
			this.listBoxLeft.TabIndex = 3;
			this.listBoxLeft.SelectedIndexChanged += new System.EventHandler(this.listBoxLeft_SelectedIndexChanged);
			// 
			// statusBarLeft
			// 
			this.statusBarLeft.Location = new System.Drawing.Point(0, 239);
			this.statusBarLeft.Name = "statusBarLeft";
			this.statusBarLeft.Size = new System.Drawing.Size(236, 22);
			this.statusBarLeft.TabIndex = 2;
			this.statusBarLeft.Text = "Speech";
			// 
			// toolBarLeft
			// 
			this.toolBarLeft.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																							this.sep1,
																							this.buttonExportPlayer,
																							this.buttonImportPlayer,
																							this.sep2,
																							this.buttonDuplicatePlayer,
																							this.buttonRemovePlayer,
																							this.buttonImportPlus});
			this.toolBarLeft.ButtonSize = new System.Drawing.Size(36, 36);
			this.toolBarLeft.DropDownArrows = true;
			this.toolBarLeft.Enabled = false;
			this.toolBarLeft.ImageList = this.imageList;
			this.toolBarLeft.Location = new System.Drawing.Point(0, 0);
			this.toolBarLeft.Name = "toolBarLeft";
			this.toolBarLeft.ShowToolTips = true;
			this.toolBarLeft.Size = new System.Drawing.Size(236, 48);
			this.toolBarLeft.TabIndex = 0;
			this.toolBarLeft.Wrappable = false;
			this.toolBarLeft.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarLeft_ButtonClick);
			// 
			// sep1
			// 
			this.sep1.ImageIndex = 7;
			this.sep1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// buttonExportPlayer
			// 
			this.buttonExportPlayer.ImageIndex = 2;
			this.buttonExportPlayer.ToolTipText = "Export the currently selected Speech for future reuse";
			// 
			// buttonImportPlayer
			// 
			this.buttonImportPlayer.ImageIndex = 3;
			this.buttonImportPlayer.ToolTipText = "Import the currently selected Speech";
			// 
			// sep2
			// 
			this.sep2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// buttonDuplicatePlayer
			// 
			this.buttonDuplicatePlayer.ImageIndex = 0;
			this.buttonDuplicatePlayer.ToolTipText = "Duplicate the selected player with a new Player ID ";
			// 
			// buttonRemovePlayer
			// 
			this.buttonRemovePlayer.ImageIndex = 1;
			this.buttonRemovePlayer.ToolTipText = "Remove the currently selected player";
			// 
			// buttonImportPlus
			// 
			this.buttonImportPlus.ImageIndex = 7;
			this.buttonImportPlus.ToolTipText = "Import players. Can replace exixting or add new players.";
			// 
			// imageList
			// 
			this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.imageList.ImageSize = new System.Drawing.Size(36, 36);
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuFile,
																					 this.menuSpeech,
																					 this.menuSample,
																					 this.menuHelp});
			// 
			// menuFile
			// 
			this.menuFile.Index = 0;
			this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuOpen,
																					  this.menuClose,
																					  this.menuSave,
																					  this.menuExit});
			this.menuFile.Text = "File";
			// 
			// menuOpen
			// 
			this.menuOpen.Index = 0;
			this.menuOpen.Text = "Open";
			this.menuOpen.Click += new System.EventHandler(this.menuOpen_Click);
			// 
			// menuClose
			// 
			this.menuClose.Enabled = false;
			this.menuClose.Index = 1;
			this.menuClose.Text = "Close";
			this.menuClose.Click += new System.EventHandler(this.menuClose_Click);
			// 
			// menuSave
			// 
			this.menuSave.Enabled = false;
			this.menuSave.Index = 2;
			this.menuSave.Text = "Save";
			this.menuSave.Click += new System.EventHandler(this.menuSave_Click);
			// 
			// menuExit
			// 
			this.menuExit.Index = 3;
			this.menuExit.Text = "Exit";
			this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
			// 
			// menuSpeech
			// 
			this.menuSpeech.Enabled = false;
			this.menuSpeech.Index = 1;
			this.menuSpeech.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.menuSpeechExport,
																						this.menuSpeechImport,
																						this.menuImportPlayers,
																						this.menuClone,
																						this.menuRemove,
																						this.menuRemoveUnknown});
			this.menuSpeech.Text = "Speech";
			// 
			// menuSpeechExport
			// 
			this.menuSpeechExport.Index = 0;
			this.menuSpeechExport.Text = "Export";
			this.menuSpeechExport.Click += new System.EventHandler(this.menuSpeechExport_Click);
			// 
			// menuSpeechImport
			// 
			this.menuSpeechImport.Index = 1;
			this.menuSpeechImport.Text = "Import";
			this.menuSpeechImport.Click += new System.EventHandler(this.menuSpeechImport_Click);
			// 
			// menuImportPlayers
			// 
			this.menuImportPlayers.Index = 2;
			this.menuImportPlayers.Text = "Import Players";
			this.menuImportPlayers.Click += new System.EventHandler(this.menuImportPlayers_Click);
			// 
			// menuClone
			// 
			this.menuClone.Index = 3;
			this.menuClone.Text = "Clone Player";
			this.menuClone.Click += new System.EventHandler(this.menuClone_Click);
			// 
			// menuRemove
			// 
			this.menuRemove.Index = 4;
			this.menuRemove.Text = "Remove Player";
			this.menuRemove.Click += new System.EventHandler(this.menuRemove_Click);
			// 
			// menuRemoveUnknown
			// 
			this.menuRemoveUnknown.Index = 5;
			this.menuRemoveUnknown.Text = "Remove Unknown Players";
			this.menuRemoveUnknown.Click += new System.EventHandler(this.menuRemoveUnknown_Click);
			// 
			// menuSample
			// 
			this.menuSample.Enabled = false;
			this.menuSample.Index = 2;
			this.menuSample.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuSampleExport,
																					   this.menuSampleImport,
																					   this.menuEdit});
			this.menuSample.Text = "Sample";
			// 
			// menuSampleExport
			// 
			this.menuSampleExport.Index = 0;
			this.menuSampleExport.Text = "Export";
			this.menuSampleExport.Click += new System.EventHandler(this.menuSampleExport_Click);
			// 
			// menuSampleImport
			// 
			this.menuSampleImport.Index = 1;
			this.menuSampleImport.Text = "Import";
			this.menuSampleImport.Click += new System.EventHandler(this.menuSampleImport_Click);
			// 
			// menuEdit
			// 
			this.menuEdit.Index = 2;
			this.menuEdit.Text = "Edit";
			this.menuEdit.Click += new System.EventHandler(this.menuEdit_Click);
			// 
			// menuHelp
			// 
			this.menuHelp.Index = 3;
			this.menuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuHelpFile,
																					 this.menuAbout});
			this.menuHelp.Text = "Help";
			// 
			// menuHelpFile
			// 
			this.menuHelpFile.Index = 0;
			this.menuHelpFile.Text = "Help";
			this.menuHelpFile.Click += new System.EventHandler(this.menuHelpFile_Click);
			// 
			// menuAbout
			// 
			this.menuAbout.Index = 1;
			this.menuAbout.Text = "About";
			this.menuAbout.Click += new System.EventHandler(this.menuAbout_Click);
			// 
			// splitter
			// 
			this.splitter.Location = new System.Drawing.Point(240, 0);
			this.splitter.MinExtra = 240;
			this.splitter.MinSize = 240;
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(8, 265);
			this.splitter.TabIndex = 1;
			this.splitter.TabStop = false;
			// 
			// panelRight
			// 
			this.panelRight.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelRight.Controls.Add(this.listBoxRight);
			this.panelRight.Controls.Add(this.statusBarRight);
			this.panelRight.Controls.Add(this.toolBarRight);
			this.panelRight.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelRight.Location = new System.Drawing.Point(248, 0);
			this.panelRight.Name = "panelRight";
			this.panelRight.Size = new System.Drawing.Size(216, 265);
			this.panelRight.TabIndex = 2;
			// 
			// listBoxRight
			// 
			this.listBoxRight.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listBoxRight.Location = new System.Drawing.Point(0, 48);
			this.listBoxRight.Name = "listBoxRight";
			this.listBoxRight.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.listBoxRight.Size = new System.Drawing.Size(212, 186);
			this.listBoxRight.TabIndex = 3;
			// 
			// statusBarRight
			// 
			this.statusBarRight.Location = new System.Drawing.Point(0, 239);
			this.statusBarRight.Name = "statusBarRight";
			this.statusBarRight.Size = new System.Drawing.Size(212, 22);
			this.statusBarRight.TabIndex = 2;
			this.statusBarRight.Text = "Samples";
			// 
			// toolBarRight
			// 
			this.toolBarRight.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																							 this.sep3,
																							 this.buttonExportSound,
																							 this.buttonImportSound,
																							 this.sep4,
																							 this.buttonEdit});
			this.toolBarRight.ButtonSize = new System.Drawing.Size(36, 36);
			this.toolBarRight.DropDownArrows = true;
			this.toolBarRight.Enabled = false;
			this.toolBarRight.ImageList = this.imageList;
			this.toolBarRight.Location = new System.Drawing.Point(0, 0);
			this.toolBarRight.Name = "toolBarRight";
			this.toolBarRight.ShowToolTips = true;
			this.toolBarRight.Size = new System.Drawing.Size(212, 48);
			this.toolBarRight.TabIndex = 0;
			this.toolBarRight.Wrappable = false;
			this.toolBarRight.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarRight_ButtonClick);
			// 
			// sep3
			// 
			this.sep3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// buttonExportSound
			// 
			this.buttonExportSound.ImageIndex = 4;
			this.buttonExportSound.ToolTipText = "Export selected samples as  .wav files";
			// 
			// buttonImportSound
			// 
			this.buttonImportSound.ImageIndex = 5;
			this.buttonImportSound.ToolTipText = "Import selected samples from .wav files";
			// 
			// sep4
			// 
			this.sep4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// buttonEdit
			// 
			this.buttonEdit.ImageIndex = 6;
			this.buttonEdit.ToolTipText = "Export and edit immediately a sample";
			// 
			// processSX
			// 
			this.processSX.SynchronizingObject = this;
			// 
			// processAudacity
			// 
			this.processAudacity.EnableRaisingEvents = true;
			this.processAudacity.SynchronizingObject = this;
			this.processAudacity.Exited += new System.EventHandler(this.processAudacity_Exited);
			// 
			// FormCM
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(464, 265);
			this.Controls.Add(this.panelRight);
			this.Controls.Add(this.splitter);
			this.Controls.Add(this.panelLeft);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu;
			this.Name = "FormCM";
			this.Text = "Commentary Master 2005";
			this.panelLeft.ResumeLayout(false);
			this.panelRight.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Runs the message loop on this STA thread until the window closes or Application.Exit
			// is called.
			Application.Run(new FormCM());
		}

		/// <summary>
		/// Resets the editing state to "nothing open"; it does not touch the archive objects.
		/// </summary>
		private void InitializeVariables()
		{
			m_OpenFileFlag = false;
			m_EditFileFlag = false;
			m_BackupFileFlag = false;
			m_IndexInRAM = 0;

			toolBarLeft.Enabled = false;
			toolBarRight.Enabled = false;

			listBoxLeft.Items.Clear();
			listBoxRight.Items.Clear();
		}

		private void InitializeNameList()
		{
			UTF7Encoding utf7 = new UTF7Encoding(false);
			// Reads PlayersList.csv from the current directory, decoded as UTF-7; Open throws if
			// the file is absent, so the window cannot be built without it.
			FileStream sourceFile = new FileStream("PlayersList.csv", FileMode.Open, FileAccess.Read);
			StreamReader playersList = new StreamReader(sourceFile, utf7);

			string buffer;
			string num;
			int k;
			int index = 0;

			// 0x41 to 0x5A are the ASCII codes of 'A' to 'Z', giving exactly 26 letters for the
			// 26-slot array.
			for (char c = (char)0x41; c <= (char)0x5a; c++)
			{
				m_Letters[index] = c;
				index++;
			}

			index = 0;
			// Each line must have the form "id;name": the text before the first ';' becomes the ID
			// and the rest the name, so "1234;Some Name" stores the name "Some Name". The tables
			// take at most 25000 lines.
			while ((buffer = playersList.ReadLine()) != null)
			{
				k = buffer.IndexOf(';');
				num = buffer.Substring(0, k);
				m_PlayerName[index] = buffer.Substring(k+1);
				m_PlayerId[index] = Utils.FileNameToInt(num);
				index++;
			}

			playersList.Close();
			sourceFile.Close();
		}

		/// <summary>
		/// Linear scan that stops at the first ID larger than the one sought, so it assumes
		/// PlayersList.csv is ordered by ascending ID. Example: with IDs 5, 9, 12, looking up 10
		/// passes 5 and 9, then returns null at 12.
		/// </summary>
		public string PlayerIdToPlayerName(int playerId)
		{
			for (int i=0; i<m_PlayerId.Length; i++)
			{
				if (m_PlayerId[i] == playerId)
					return (m_PlayerName[i]);
				if (m_PlayerId[i] > playerId)
					return (null);
				
			}
			return (null);
		}

		/// <summary>
		/// Matches names by exact string comparison and stops at the first 0 ID, which marks the
		/// end of the loaded lines; returns -1 when the name is not found.
		/// </summary>
		public int PlayerNameToPlayerId(string playerName)
		{
			for (int i=0; i<m_PlayerId.Length; i++)
			{
				if (m_PlayerName[i] == playerName)
					return (m_PlayerId[i]);
				if (m_PlayerId[i] == 0)
					return (-1);
			}
			return (-1);
		}

		/// <summary>
		/// Only checks for uppercase letters A to Z: "1234" and "12ab" both count as numeric, while
		/// "COMMON" does not.
		/// </summary>
		public bool IsNumeric(string s)
		{
			if (s.IndexOfAny (m_Letters) != -1)
				return (false);
			return (true);
		}

		/// <summary>
		/// List items are shown as "fileName playerName"; the text before the first space is the
		/// archive entry name, e.g. "1234 Some Name" gives "1234". An item without a space is
		/// returned whole.
		/// </summary>
		public string ListItemToFileName(string item)
		{
			int k = item.IndexOf (' ');

			if (k == -1)
				return (item);
			
			return (item.Substring (0, k));
		}

		private void menuExit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();		
		}

		// Open a BIG file
		private void menuOpen_Click(object sender, System.EventArgs e)
		{
			// Starts browsing in a fixed audio folder under Program Files; RestoreDirectory puts
			// the process's current directory back after the dialog, which matters because
			// m_WorkingFolder and PlayersList.csv depend on it.
			openFileDialog.InitialDirectory = Environment.GetFolderPath (Environment.SpecialFolder.ProgramFiles) + @"\EA SPORTS\FIFA 2005\data\audio";
			openFileDialog.Filter = "header files (hdr_*.big)|hdr_*.big";
			openFileDialog.FilterIndex = 1 ;
			openFileDialog.RestoreDirectory = true ;
			openFileDialog.Title = "Open Header File";

			if (openFileDialog.ShowDialog()==DialogResult.OK)
			{
				string hdrFileName = openFileDialog.FileName;

				// The same dialog is reused, so the second pick starts in the folder of the first.
				openFileDialog.Filter = "data files (dat_*.big)|dat_*.big";
				openFileDialog.Title = "Open Data File";
				if (openFileDialog.ShowDialog()==DialogResult.OK)
				{
					// Both archives must sit in the same folder; on mismatch nothing is opened and
					// the current state, file names included, is kept.
					if (Path.GetDirectoryName (openFileDialog.FileName) != Path.GetDirectoryName (hdrFileName))
					{
						Win32.MessageBox(0, "Headers and Data files MUST be in the same directory.", "Error - Commentary Master 2005", 0);
						return;
					}

					// The old pair is closed only after both new files are chosen and checked, so
					// cancelling either dialog keeps the open archives.
					if (m_OpenFileFlag == true)
						MenuClose();

					m_HdrFileName = hdrFileName;
					m_HdrPath = Path.GetDirectoryName (m_HdrFileName);
					m_DatFileName = openFileDialog.FileName;
					m_DatPath = Path.GetDirectoryName (m_DatFileName);
					
					// Menus and toolbars are enabled only after both directories load and the left
					// list is filled.
					if (!MenuOpen())
						return;
					UpdateListBoxLeft();

					m_OpenFileFlag = true;
					m_BackupFileFlag = true;

					toolBarLeft.Enabled = true;
					toolBarRight.Enabled = true;
					
					menuSave.Enabled = true;
					menuClose.Enabled = true;
					menuSpeech.Enabled = true;
					menuSample.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Loads the directory of each archive, keeping entries with the given extension, and
		/// resets the RAM slot counter so slots are refilled from 0. Save also calls it to reread
		/// the freshly written files.
		/// </summary>
		private bool MenuOpen()
		{
			m_HdrBig = new BigFile();
			if (!m_HdrBig.LoadBigDirectory(m_HdrFileName, ".hdr"))
			{
				Win32.MessageBox(0, "Wrong Header file", "Error - Commentary Master 2005", 0);
				return false;
			}

			m_DatBig = new BigFile();
			if (!m_DatBig.LoadBigDirectory(m_DatFileName, ".dat"))
			{
				Win32.MessageBox(0, "Wrong Data file", "Error - Commentary Master 2005", 0);
				return false;
			}

			m_IndexInRAM = 0;
			return true;
		}

		// Save the BIG file
		private void menuSave_Click(object sender, System.EventArgs e)
		{
			// Clearing the flag is the only effect of this branch.
			if (m_BackupFileFlag == true)
			{
				m_BackupFileFlag = false;
			}
			
			statusBarLeft.Text = "Saving " + m_HdrFileName;
			// The header archive is written before the data archive; the status bar shows which
			// one is in progress.
			m_HdrBig.Save (m_HdrFileName);
			statusBarLeft.Text = "Saving " + m_DatFileName;
			m_DatBig.Save (m_DatFileName);
			statusBarLeft.Text = "Saved";
			// Reloads both directories from the saved files and resets m_IndexInRAM; the left list
			// and the current speech objects are left as they are.
			MenuOpen();
		}

		private void menuClose_Click(object sender, System.EventArgs e)
		{
			MenuClose();
		}

		/// <summary>
		/// Returns the UI to the state it has before Open; the archive objects stay in their fields
		/// until the next Open replaces them.
		/// </summary>
		private void MenuClose()
		{
			m_OpenFileFlag = false;
			m_BackupFileFlag = false;
			toolBarLeft.Enabled = false;
			toolBarRight.Enabled = false;

			menuSave.Enabled = false;
			menuClose.Enabled = false;
			menuSpeech.Enabled = false;
			menuSample.Enabled = false;

			listBoxLeft.Items.Clear();
			listBoxRight.Items.Clear();

			statusBarLeft.Text = "Speech:";
			statusBarRight.Text = "Samples:";
		}

		private void listBoxLeft_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// With multi-select, SelectedItem is the first selected item; it is null when nothing
			// is selected, and then the right list is not rebuilt.
			string speechName = (string)listBoxLeft.SelectedItem;

			if (speechName != null)
			{
				speechName = ListItemToFileName (speechName);
				LoadCurrentSpeech (speechName);
				UpdateListBoxRight();
			}
		}

		private void LoadCurrentSpeech(string fileName)
		{
			// The header archive's index k is used for the data archive too.
			int k = m_HdrBig.GetIndex(fileName);
			TFileState status = m_HdrBig.GetFileState (k);
			Stream input;
			BinaryReader reader;

			if (status == TFileState.InDisk)
			{
				input = m_HdrBig.GetFileStream (k);
				reader = new BinaryReader (input);
				m_CurrentHdr = new HdrFile();
				// The header must load first because the DatFile is sized from its NSamples.
				if (!m_CurrentHdr.Load(reader, m_HdrBig.m_FileLength[k])) 
				{
					Win32.MessageBox(0, "Cannot load speech " + fileName, "Error - Commentary Master 2005", 0);
					reader.Close();
					input.Close();
					return;
				}
				reader.Close();
				input.Close();

				input = m_DatBig.GetFileStream(k);
				reader = new BinaryReader (input);
				m_CurrentDat = new DatFile(m_CurrentHdr.NSamples);
				if (!m_CurrentDat.Load(reader, m_DatBig.m_FileLength[k])) 
				{
					Win32.MessageBox(0, "Cannot load speech " + fileName, "Error - Commentary Master 2005", 0);
					reader.Close();
					input.Close();
					return;
				}
				reader.Close();
				input.Close();
			}
			else if (status == TFileState.InRAM)
			{
				int index = m_HdrBig.GetIndexInRAM(k);
				m_CurrentHdr = m_InRamHdr[index];
				m_CurrentDat = m_InRamDat[index];
			}
			else
			{
				Win32.MessageBox(0, "Cannot load speech " + fileName, "Error - Commentary Master 2005", 0);
			}
		}

		private void toolBarRight_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Buttons are told apart by their ImageIndex, so changing an image index in the
			// designer changes which action a button runs.
			switch (e.Button.ImageIndex)
			{
				case 4:	// samples export
					ExportSounds();
					break;

				case 5:	// samples import
					ImportSounds();
					break;

				case 6:	// edit with sound editor
					EditSound();
					break;
			}
		}

		private void toolBarLeft_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// sep1 also uses image 7, but it is a separator and does not raise ButtonClick, so
			// case 7 is only buttonImportPlus.
			switch (e.Button.ImageIndex)
			{
				case 0:	// duplicate player
					DuplicatePlayer();
					break;

				case 1:	// remove player
					RemovePlayer();
					break;

				case 2:	// export
					ExportAllSelectedSpeech();
					break;

				case 3:	// import
					ImportAllSelectedSpeech();
					break;

				case 7:	// import+
					ImportPlusSpeech();
					break;
			}
		}

		/// <summary>
		/// For each item picked in the import dialog, a new entry is imported and listed only if
		/// "add" is checked, and an existing one is replaced only if "replace" is checked.
		/// Unchecked cases are skipped silently.
		/// </summary>
		private void ImportPlusSpeech()
		{
			FormImportPlus f = new FormImportPlus(this);
			if (f.ShowDialog(this) != DialogResult.OK)
			{
				f.Dispose();
				return;
			}

			foreach (string baseName in f.listBoxPlayers.SelectedItems)
			{
				string fileName = ListItemToFileName(baseName);
				int idx = m_HdrBig.GetIndex (fileName);

				if (idx == -1)
				{
					if (f.checkBoxAdd.Checked)
					{
						// For a new name, SaveInRam takes a fresh RAM slot and registers the name
						// in both archives.
						ImportSpeech(fileName);
						listBoxLeft.Items.Add(baseName);
					}
				}
				else
				{
					if (f.checkBoxReplace.Checked)
					{
						ImportSpeech(fileName);
					}
				}
			}

			f.Dispose();
		}
		/// <summary>
		/// Writes the current speech to the Speech folder as baseFileName.hdr and baseFileName.dat,
		/// the pair ImportSpeech reads back.
		/// </summary>
		private void ExportCurrentSpeech(string baseFileName)
		{
			string hdrFullFileName = m_SpeechFolder + baseFileName + ".hdr";
			string datFullFileName = m_SpeechFolder + baseFileName + ".dat";

			m_CurrentHdr.Save(hdrFullFileName);
			m_CurrentDat.Save(datFullFileName);
			statusBarLeft.Text = baseFileName + " Exported.";
		}

		/// <summary>
		/// With one selection, the speech loaded by the selection change is exported as it is. With
		/// several, each is loaded in turn, and afterwards the first selected item is loaded again
		/// so m_CurrentHdr matches the right list. Example: with "10" and "20" selected, it loads
		/// and exports 10, loads and exports 20, then reloads 10.
		/// </summary>
		private void ExportAllSelectedSpeech()
		{
			
			int nItems = listBoxLeft.SelectedItems.Count;
			string fileName;
			
			foreach (string baseFileName in listBoxLeft.SelectedItems)
			{
				fileName = ListItemToFileName (baseFileName);
				if (nItems > 1)
					LoadCurrentSpeech (fileName);
				
				ExportCurrentSpeech(fileName);
			}
			if (nItems > 1)
			{
				fileName = ListItemToFileName((string)listBoxLeft.SelectedItem);
				LoadCurrentSpeech (fileName);
			}
		}

		/// <summary>
		/// Needs both files in the Speech folder and shows an error if either is missing. On
		/// success the pair replaces the current speech and is stored in RAM; the right list is not
		/// rebuilt here.
		/// </summary>
		private void ImportSpeech(string baseFileName)
		{
			string hdrFullFileName = m_SpeechFolder + baseFileName + ".hdr";
			string datFullFileName = m_SpeechFolder + baseFileName + ".dat";

			if (!File.Exists(hdrFullFileName))
			{
				Win32.MessageBox(0, "Cannot find " + hdrFullFileName, 
					"Error - Commentary Master 2005", 0);
				return;
			}
			if (!File.Exists(datFullFileName))
			{
				Win32.MessageBox(0, "Cannot find " + datFullFileName, 
					"Error - Commentary Master 2005", 0);
				return;
			}
				
			m_CurrentHdr = new HdrFile();
			m_CurrentHdr.Load(hdrFullFileName);
			m_CurrentDat = new DatFile(m_CurrentHdr.NSamples);
			m_CurrentDat.Load(datFullFileName);
			SaveInRam(baseFileName);
			statusBarLeft.Text = baseFileName + " Imported.";
		}

		private void ImportAllSelectedSpeech()
		{
			foreach (string baseFileName in listBoxLeft.SelectedItems)
			{
				string fileName = ListItemToFileName (baseFileName);
				ImportSpeech(fileName);
			}
		}

		/// <summary>
		/// Reuses the RAM slot of an entry already held in RAM, otherwise takes the next free slot.
		/// Example: the first import uses slot 0 and m_IndexInRAM becomes 1; importing the same
		/// name again overwrites slot 0.
		/// </summary>
		private void SaveInRam(string fileName)
		{
			int k = m_HdrBig.GetIndex(fileName);
			int m;

			if ( (k != -1) && (m_HdrBig.GetFileState(k) == TFileState.InRAM) )
				m = m_HdrBig.GetIndexInRAM(k);
			else
			{
				// Nothing is stored once all 9500 slots are used.
				if (m_IndexInRAM >= 9500)
				{
					Win32.MessageBox(0, "No more space for new files", 
						"Error - Commentary Master 2005", 0);
					return;
				}
				m = m_IndexInRAM;
				m_IndexInRAM += 1;
			}
			m_InRamHdr[m] = m_CurrentHdr;
			// The same slot number is registered in both archives, which LoadCurrentSpeech relies
			// on when it reads both tables with one index.
			m_HdrBig.AddFileInRAM(fileName, m_InRamHdr[m], m);

			m_InRamDat[m] = m_CurrentDat;
			m_DatBig.AddFileInRAM(fileName, m_InRamDat[m], m);
		}

		// Remove a player
		private void RemovePlayer()
		{
			string fileName = (string)listBoxLeft.SelectedItem;
			fileName = ListItemToFileName(fileName);

			// Only entries without letters A to Z can be removed; named entries such as "COMMON"
			// are refused.
			if (!IsNumeric(fileName))
			{
				Win32.MessageBox (0, "Cannot remove " + fileName, "Error - Commentary Master 2005", 0);
				return;
			}

			int index = listBoxLeft.SelectedIndex;
			string itemToRemove = (string)listBoxLeft.SelectedItem;

			RemoveSinglePlayer (fileName, itemToRemove);
			// Keeps the selection at the same position, or moves it up one when the last item was
			// removed. Example: removing index 4 of 5 leaves 4 items, so index 3 is selected.
			if (index == listBoxLeft.Items.Count)
				index--;
			listBoxLeft.SelectedIndex = index;
		}

		// Remove unknown players
		private void RemoveUnknownPlayers()
		{
			string baseFileName;
			string itemName;

			// Walks backwards so removing an item does not shift the items still to be visited.
			for (int k=listBoxLeft.Items.Count - 1; k >= 0; k--)
			{
				itemName = (string)listBoxLeft.Items[k];
				baseFileName = ListItemToFileName(itemName);

				// The whole item text is tested as well as the entry name, so only entries shown
				// without a player name are removed; entries with a name appended from
				// PlayersList.csv fail the test because of its letters.
				if (IsNumeric(baseFileName) && (IsNumeric(itemName)))
				{
					RemoveSinglePlayer(baseFileName, itemName);
				}
			}
		}

		private void RemoveSinglePlayer(string fileName, string itemName)
		{
			// The index is taken before the list item is removed, and the same index marks the
			// entry as removed in both archives.
			int idx = m_HdrBig.GetIndex(fileName);

			listBoxLeft.Items.Remove (itemName);

			m_HdrBig.MarkAsRemoved (idx);
			m_DatBig.MarkAsRemoved (idx);
		}		

		// Duplicate a player speech
		private void DuplicatePlayer ()
		{
			string fileName = (string)listBoxLeft.SelectedItem;
			fileName = ListItemToFileName(fileName);

			// This index is replaced below by the lookup of the new name.
			int m = m_HdrBig.GetIndex(fileName);
			uint n1 = (uint)Utils.FileNameToInt(fileName);
			int n2 = fileName.IndexOfAny(m_Letters);

			// Only entries without letters A to Z can be cloned, since their names convert to a
			// player ID.
			if (n2 >= 0)
			{
				Win32.MessageBox (0, "Cannot duplicate " + fileName, "Error - Commentary Master 2005", 0);
				return;
			}

			// The dialog starts from the current player's number; the chosen ID must not already
			// be an entry.
			formPlayerId f = new formPlayerId(n1, this);
			if (f.ShowDialog(this) != DialogResult.OK)
			{
				f.Dispose();
				return;
			}

			uint p = f.PlayerID;
			f.Dispose();

			string newFileName = Utils.IntToFileName (p);
			m = m_HdrBig.GetIndex (newFileName);
			if (m != -1)
			{
				Win32.MessageBox (0, "Cannot clone, Player ID " + newFileName + " already used.", 
					"Error - Commentary Master 2005", 0);
				return;
			}

			// The clone copies the current speech into the next RAM slot and registers it in both
			// archives under the new name.
			m_InRamHdr[m_IndexInRAM] = new HdrFile();
			m_InRamHdr[m_IndexInRAM].Load(m_CurrentHdr);
			// Only the low 16 bits of the ID go into the header: 70000 (0x11170) is stored as
			// 0x1170, which is 4464.
			m_InRamHdr[m_IndexInRAM].m_PlayerId = (p & 0xffff);

			m_HdrBig.AddFileInRAM(newFileName, m_InRamHdr[m_IndexInRAM], m_IndexInRAM);

			m_InRamDat[m_IndexInRAM] = new DatFile(m_CurrentHdr.NSamples);
			m_InRamDat[m_IndexInRAM].Load(m_CurrentDat);

			m_DatBig.AddFileInRAM(newFileName, m_InRamDat[m_IndexInRAM], m_IndexInRAM);

			m_IndexInRAM++;

			string name = PlayerIdToPlayerName((int)p);
			if (name != null)
				newFileName += " " + name;

			// The list is sorted, so the new item appears in order among the others.
			listBoxLeft.Items.Add(newFileName);
		}


		//
		// right ListBox
		//
		private void ExportSounds()
		{
			// Works on the first selected speech, which is the one loaded into m_CurrentDat.
			string fileName = (string)listBoxLeft.SelectedItem;
			fileName = ListItemToFileName(fileName);

			int n = listBoxRight.SelectedIndices.Count;
			string[] asfFileName = new string [n];
			string[] wavFileName = new string [n];

			int k = 0;
			string baseFileName;

			// Example: speech "1234", sample 2 gives 1234_Sample_2.asf in the working folder,
			// converted to 1234_Sample_2.wav and copied into Samples, overwriting any earlier
			// export.
			foreach (int i in listBoxRight.SelectedIndices)
			{
				baseFileName = fileName + "_Sample_" + i.ToString();

				asfFileName[k] = baseFileName + ".asf";
				wavFileName[k] = baseFileName + ".wav";

				m_CurrentDat.m_AsfFile[i].Save (m_WorkingFolder + asfFileName[k]);

				processSX.StartInfo.WorkingDirectory = m_WorkingFolder;
				processSX.StartInfo.FileName = "sx";
				processSX.StartInfo.CreateNoWindow = true;
				processSX.StartInfo.UseShellExecute = false;
				// Each conversion is awaited so the .wav exists before it is copied; the temporary
				// files are then deleted from the working folder.
				processSX.StartInfo.Arguments = "-wave " + asfFileName[k] + " -=" + wavFileName[k];
				processSX.StartInfo.RedirectStandardOutput = false;

				processSX.Start();
				processSX.WaitForExit();

				System.IO.File.Copy (m_WorkingFolder+wavFileName[k], m_SamplesFolder+wavFileName[k], true);
				System.IO.File.Delete (m_WorkingFolder+asfFileName[k]);
				System.IO.File.Delete (m_WorkingFolder+wavFileName[k]);				
			
				statusBarRight.Text = baseFileName + " Exported.";
				k++;
			}
		}

		// Update current player and load current sample(s)
		private void ImportSounds()
		{
			string fileName = (string)listBoxLeft.SelectedItem;
			fileName = ListItemToFileName(fileName);

			int n = listBoxRight.SelectedIndices.Count;
			string[] asfFileName = new string [n];
			string[] wavFileName = new string [n];

			int k = 0;
			string baseFileName;

			// Reads the .wav files named as ExportSounds writes them. A missing file shows an
			// error and leaves that sample unchanged, and the loop continues.
			foreach (int i in listBoxRight.SelectedIndices)
			{
				baseFileName = fileName + "_Sample_" + i.ToString();

				asfFileName[k] = baseFileName + ".asf";
				wavFileName[k] = baseFileName + ".wav";

				if (File.Exists(m_SamplesFolder+wavFileName[k]))
				{
					System.IO.File.Copy (m_SamplesFolder+wavFileName[k], m_WorkingFolder+wavFileName[k], true);
				
					processSX.StartInfo.WorkingDirectory = m_WorkingFolder;
					processSX.StartInfo.FileName = "sx";
					processSX.StartInfo.CreateNoWindow = true;
					processSX.StartInfo.UseShellExecute = false;
					processSX.StartInfo.Arguments = "-sndstream " + wavFileName[k] + " -=" + asfFileName[k];
					processSX.StartInfo.RedirectStandardOutput = false;

					processSX.Start();
					processSX.WaitForExit();
				
					m_CurrentDat.m_AsfFile[i].Load (m_WorkingFolder + asfFileName[k]);
					System.IO.File.Delete (m_WorkingFolder + asfFileName[k]);
					System.IO.File.Delete (m_WorkingFolder + wavFileName[k]);
				
					statusBarRight.Text = baseFileName + " Imported.";
				}
				else
				{
					Win32.MessageBox(0, "File Not Found: " + m_SamplesFolder+wavFileName[k],
						"Error - Commentary Master 2005", 0);
				}
				k++;
			}
			// The header is rebuilt from the changed data and the speech is stored in RAM even if
			// no file was found, so the change survives reselecting the speech.
			m_CurrentHdr.Rebuild (m_CurrentDat);
			SaveInRam(fileName);
		}

		// Export sound and edit with sound editor
		private void EditSound ()
		{
			// Only one sample can be edited at a time, because the state for the Exited handler is
			// kept in single fields.
			if (m_EditFileFlag)
			{
				Win32.MessageBox (0, "Already editing a sample. Close it before to edit a new one.", "Error - Commentary Master 2005", 0);
				return;
			}

			string playerName = (string)listBoxLeft.SelectedItem;
			playerName = ListItemToFileName(playerName);

			// SelectedIndex is the first selected sample; the handler reads it again after the
			// editor exits.
			int i = listBoxRight.SelectedIndex;
			string baseFileName = playerName + "_Sample_" + i.ToString();
			
			string asfFileName = baseFileName + ".asf";
			string wavFileName = baseFileName + ".wav";

			m_CurrentDat.m_AsfFile[i].Save (m_WorkingFolder + asfFileName);

			processSX.StartInfo.WorkingDirectory = m_WorkingFolder;
			processSX.StartInfo.FileName = "sx";
			processSX.StartInfo.CreateNoWindow = true;
			processSX.StartInfo.UseShellExecute = false;
			processSX.StartInfo.Arguments = "-wave " + asfFileName + " -=" + wavFileName;
			processSX.StartInfo.RedirectStandardOutput = false;

			processSX.Start();
			processSX.WaitForExit();

			System.IO.File.Delete (m_WorkingFolder + asfFileName);
				
			// The editor gets the .wav in the working folder. The Exited handler deletes this copy
			// and imports only a file of the same name saved into the Samples folder, so edits
			// saved elsewhere are dropped.
			processAudacity.StartInfo.WorkingDirectory = m_WorkingFolder;
			processAudacity.StartInfo.FileName = "audacity";
			processAudacity.StartInfo.CreateNoWindow = false;
			processAudacity.StartInfo.UseShellExecute = false;
			processAudacity.StartInfo.Arguments = wavFileName;

			processAudacity.Start();
			processAudacity.WaitForInputIdle();

			statusBarRight.Text = "Editing " + baseFileName + ". Close it to continue";
			// The window is disabled so the selected speech and sample cannot change before
			// processAudacity_Exited runs.
			this.Enabled = false;

			m_EditFileFlag = true;
			m_EditAsfFileName = asfFileName;
			m_EditWavFileName = wavFileName;
			m_EditBaseFileName = playerName;
		}

		private void UpdateListBoxLeft()
		{
			listBoxLeft.Sorted = false;

			string fileName;
			int num;
			string playerName;

			// Every slot is visited; only entries on disk or in RAM are listed. Removed and
			// nonexistent slots are skipped, and numeric names get a player name appended when one
			// is known.
			for (uint k=0; k < m_HdrBig.m_NSlots; k++)
			{
				switch (m_HdrBig.m_FileState[k])
				{
					case TFileState.InDisk:
					case TFileState.InRAM:
						fileName = m_HdrBig.m_FileNames[k];
						if (IsNumeric(fileName))
						{
							num = Utils.FileNameToInt (fileName);
							if ((playerName = PlayerIdToPlayerName(num)) != null)
								fileName += " " + playerName;
						}
						listBoxLeft.Items.Add (fileName);
						break;

					case TFileState.NotExisting:
					case TFileState.RemovedInDisk:
					case TFileState.RemovedInRAM:
						break;
				}
			}
			// Items are added unsorted and the list is sorted afterwards; it is filled only after
			// both archives loaded, and setting index 0 throws if they hold no entries.
			listBoxLeft.SelectedIndex = 0;
			listBoxLeft.Sorted = true;
		}

		private void UpdateListBoxRight()
		{
			listBoxRight.Items.Clear();
			// One item per sample, so a list index is also the sample index used by ExportSounds,
			// ImportSounds and EditSound.
			for (int k=0; k < m_CurrentHdr.NSamples; k++)
			{
				listBoxRight.Items.Add("Sample " + k.ToString());
			}
			// Setting index 0 throws if the speech has no samples.
			listBoxRight.SelectedIndex = 0;

			statusBarLeft.Text = "Speech: " + listBoxLeft.SelectedItem;
			if (m_CurrentHdr.NSamples == 1)
				statusBarRight.Text = m_CurrentHdr.NSamples.ToString() + " Sample";
			else
				statusBarRight.Text = m_CurrentHdr.NSamples.ToString() + " Samples";
							
		}

		/// <summary>
		/// Runs on the UI thread because the process's SynchronizingObject is this form. It
		/// re-enables the window and reconverts the saved sample into the speech that was current
		/// when editing began.
		/// </summary>
		private void processAudacity_Exited(object sender, System.EventArgs e)
		{
			m_EditFileFlag = false;
			this.Enabled = true;

			string baseFileName = m_EditBaseFileName;
			string asfFileName = m_EditAsfFileName;
			string wavFileName = m_EditWavFileName;
			int numSample;
			
			numSample = listBoxRight.SelectedIndex;
			
			// The working copy the editor opened is always discarded first.
			System.IO.File.Delete (m_WorkingFolder + wavFileName);

			// The result is taken from the Samples folder under the same name, and is converted
			// back with "sx" the same way ImportSounds does it.
			if (File.Exists(m_SamplesFolder+wavFileName))
			{
				System.IO.File.Copy (m_SamplesFolder+wavFileName, m_WorkingFolder+wavFileName, true);

				processSX.StartInfo.WorkingDirectory = m_WorkingFolder;
				processSX.StartInfo.FileName = "sx";
				processSX.StartInfo.CreateNoWindow = true;
				processSX.StartInfo.UseShellExecute = false;
				processSX.StartInfo.Arguments = "-sndstream " + wavFileName + " -=" + asfFileName;
				processSX.StartInfo.RedirectStandardOutput = false;

				processSX.Start();
				processSX.WaitForExit();

				m_CurrentDat.m_AsfFile[numSample].Load (m_WorkingFolder + asfFileName);
				System.IO.File.Delete (m_WorkingFolder + asfFileName);
				System.IO.File.Delete (m_WorkingFolder + wavFileName);

				// As in ImportSounds, the header is rebuilt from the new data and the speech is
				// stored in RAM.
				m_CurrentHdr.Rebuild (m_CurrentDat);
				SaveInRam(baseFileName);

				statusBarRight.Text = wavFileName  + " Imported.";
				statusBarLeft.Text = "Speech " + baseFileName + " Updated.";
			}
			else
			{
				statusBarRight.Text = wavFileName + " not saved.";
			}
		}

		private void menuHelpFile_Click(object sender, System.EventArgs e)
		{
			// The help file name is relative, so it is looked up from the current directory.
			Help.ShowHelp (this, "CM05.htm");
		}

		private void menuAbout_Click(object sender, System.EventArgs e)
		{
			Win32.MessageBox (0, "Release 1.0 by Paolo Verdi", "About Commentary Master 2005", 0);
		}

		/// <summary>
		/// Menu items call the same methods as the toolbar buttons, so both paths behave the same
		/// way.
		/// </summary>
		private void menuSpeechExport_Click(object sender, System.EventArgs e)
		{
			ExportAllSelectedSpeech();
		}

		private void menuSpeechImport_Click(object sender, System.EventArgs e)
		{
			ImportAllSelectedSpeech();
		}

		private void menuImportPlayers_Click(object sender, System.EventArgs e)
		{
			ImportPlusSpeech();
		}

		private void menuClone_Click(object sender, System.EventArgs e)
		{
			DuplicatePlayer();
		}

		private void menuRemove_Click(object sender, System.EventArgs e)
		{
			RemovePlayer();
		}

		private void menuSampleExport_Click(object sender, System.EventArgs e)
		{
			ExportSounds();
		}

		private void menuSampleImport_Click(object sender, System.EventArgs e)
		{
			ImportSounds();
		}

		private void menuEdit_Click(object sender, System.EventArgs e)
		{
			EditSound();
		}

		private void menuRemoveUnknown_Click(object sender, System.EventArgs e)
		{
			RemoveUnknownPlayers();
		}
	}
}
