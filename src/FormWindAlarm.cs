/*
 * Runs a tray application that downloads coded weather reports for chosen stations from NOAA,
 * shows each in a weather control and raises an alarm when wind reaches a set speed. OnLoad loads
 * the XML settings, builds the station tree from stations.xml, adds a control per checked station
 * and starts the timer. Each tick or manual refresh decodes reports into the Metar in each
 * control's Tag, updates the tray icon, checks alarms if a report changed and reschedules. Tree
 * check events and the panel's ControlAdded and ControlRemoved handlers keep the tree, the panel
 * and the saved station list in step.
 */
namespace WindAlarm {
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.Resources;
    using System.Reflection;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Xml;
    using System.Text;
    using System.Runtime.Serialization.Formatters.Soap;
	using Shared.Tools.AppError;
	using Skybound.VisualStyles;

	/// <summary>
	/// The form owns all state. The config fields mirror both the settings file and the Config tab
	/// controls. Each WeatherCtrl's Tag holds the Metar for its station, and the refresh, alarm and
	/// icon code read it back by casting.
	/// </summary>
	public class FormWindAlarm : Form {
        /// <summary>
        /// Looks up localized message strings from the embedded resource named after this namespace
        /// plus ".strings". The lookup uses the UI culture, which Main may set from a -lang=
        /// argument.
        /// </summary>
        private ResourceManager resStrings = new ResourceManager (typeof (FormWindAlarm).Namespace + ".strings", Assembly.GetExecutingAssembly());
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.Label labelWindinfo;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.ImageList lvWindImages;
        private System.Windows.Forms.Timer timerUpdate;
        private System.Windows.Forms.ContextMenu notifyMenu;
        private System.Windows.Forms.MenuItem menuItemRestore;
        private System.Windows.Forms.MenuItem menuItemExit;
        private System.Windows.Forms.TabPage tabPageWind;
        private System.Windows.Forms.TabPage tabPageStations;
        private System.Windows.Forms.TabPage tabPageConfig;
        private System.Windows.Forms.Label lblWindspeedAlarm;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox edtWindAlarmMail;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.RadioButton rbAlarmActionMsgBox;
        private System.Windows.Forms.RadioButton rbAlarmActionRestore;
        private System.Windows.Forms.RadioButton rbAlarmActionMail;
        private System.Windows.Forms.RadioButton rbAlarmActionQuiet;
        private System.Windows.Forms.CheckBox chkAutostart;
        private System.Windows.Forms.ToolTip toolTip;
        private ProgressStatusBar statusBar;
        private ProgressPanel statusBarPanelProgress;
        private TriStateTreeView tvStations;
        /// <summary>
        /// A report counts as expired once its observation time, in local time, is 25 minutes old.
        /// RefreshWeatherCtrls in Expired mode and UpdateTimerInterval in Auto mode both use this
        /// age.
        /// </summary>
        private const double minutesToExpired = 25.0d;
        private MaskEdit edtWindspeedAlarm;
        private MaskEdit edtWindspeedMedium;
        private MaskEdit edtWindspeedHigh;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox edtWindAlarmSound;
        private System.Windows.Forms.RadioButton rbAlarmActionSound;
        private System.Windows.Forms.Panel panelWeather;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItemInfo;
        private System.Windows.Forms.MenuItem menuItemRefresh;
        private System.Windows.Forms.MenuItem menuItemConfig;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.StatusBarPanel statusBarPanelNextUpdate;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.RadioButton rbUpdateAuto;
        private System.Windows.Forms.RadioButton rbUpdateInterval;
        private MaskEdit edtUpdateInterval;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnInfo;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Button btnSelectStorage;
        private System.Windows.Forms.TextBox edtStorageDir;
        private System.Windows.Forms.CheckBox chkStoreData;
        private System.Windows.Forms.Button btnSearchStation;
        private System.Windows.Forms.Button btnReceiveStationList;
        private System.Windows.Forms.TextBox edtSearchStation;
        private System.Windows.Forms.Label lblSearchStation;
	/// <summary>
	/// Holds the WebException from the latest GetWeatherNoaaGovMetarCoded call, or null when that
	/// call had none. RefreshWeatherCtrls reads it right after each download to mark the station,
	/// and again at the end for the status text.
	/// </summary>
	private System.Net.WebException lastWebException;

		/// <summary>
		/// Gets the window's system menu so OnLoad can append an Info entry to it. Passing 0 as
		/// bRevert returns the current menu for changing rather than resetting it.
		/// </summary>
		[System.Runtime.InteropServices.DllImportAttribute("user32.dll", EntryPoint="GetSystemMenu", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern System.IntPtr GetSystemMenu(System.IntPtr hWnd, int bRevert);

        [System.Runtime.InteropServices.DllImportAttribute("user32.dll", EntryPoint = "AppendMenu", CharSet=CharSet.Auto, SetLastError=true)]
        public static extern int AppendMenu(System.IntPtr hMenu, int uFlags, int uIDNewItem, string lpNewItem);

		// Auswahl für WindowsMenu 
		const int MF_STRING = 0x0;
		/// <summary>
		/// MF_STRING and MF_SEPARATOR are the AppendMenu flags for a text item and a divider.
		/// WM_SYSCOMMAND is the message WndProc watches to catch a click on the appended item.
		/// </summary>
		const int MF_SEPARATOR = 0x800; 
		const int WM_SYSCOMMAND = 0x112;
		/// <summary>
		/// Registry key under the current user. It holds the FirstRun flag and, in its Alarms
		/// subkey, the stations that have already raised an alarm.
		/// </summary>
		const string registryPath = @"Software\WindAlarm";

        // Media Flags are used for WAV
        private enum SoundFlags { SND_SYNC = 0x0, // play synchronously (default)
            SND_ASYNC = 0x1, // play asynchronously
            SND_NODEFAULT = 0x2, // silence (!default) if sound not found
            SND_MEMORY = 0x4, // pszSound points to a memory file
            SND_LOOP = 0x8, // loop the sound until next sndPlaySound
            SND_NOSTOP = 0x10, // don't stop any currently playing sound
            SND_NOWAIT  = 0x00002000, // don't wait if the driver is busy
            SND_ALIAS = 0x00010000, // name is a registry alias
            SND_ALIAS_ID = 0x00110000, // alias is a pre d ID
            SND_FILENAME = 0x00020000, // name is file name
            SND_RESOURCE = 0x00040004, // name is resource name or atom
            SND_PURGE = 0x40, // purge non-static events for task
            SND_APPLICATION = 0x80, // look for application specific association
        }

        /// <summary>
        /// Both imports bind to the same winmm PlaySound entry. The byte[] overload passes a WAV
        /// image that must stay in place while SND_MEMORY playback reads it.
        /// </summary>
        [DllImport ("winmm.dll", EntryPoint="PlaySound", CharSet=CharSet.Auto)]
        public static extern int PlaySound(string pszSound, int hmod, int flags);

        [DllImport("winmm.dll", EntryPoint="PlaySound", CharSet=CharSet.Auto)]
        public static extern int PlaySoundMem(byte[] pszSound, int hmod, int flags);

        // The buffer of the last sound played from memory stays pinned until the next one replaces
        // it, so the collector cannot move it while asynchronous playback reads it.
        private static GCHandle soundBufferHandle;

        /// <summary>
        /// Plays an embedded WAV asynchronously. The resource is looked up as the assembly's simple
        /// name, a dot and filename, so res.yippee.wav in an assembly named WindAlarm becomes
        /// WindAlarm.res.yippee.wav. A missing resource gives a null stream, and then nothing
        /// plays.
        /// </summary>
        public static void PlayAudioFromRes(Assembly assembly, string filename) {
            Stream stream = assembly.GetManifestResourceStream(assembly.GetName().Name + "." + filename);
            if(stream != null) {
                // The whole resource is read into one buffer because PlaySound with SND_MEMORY
                // needs the complete file image in memory.
                byte[] soundBuffer = new byte[stream.Length];
                stream.Read(soundBuffer, 0, soundBuffer.Length);
                // The old handle is freed only after PlaySoundMem has started the new sound, which
                // stops the previous one. This way the old buffer is not released while it is
                // still playing.
                GCHandle previous = soundBufferHandle;
                soundBufferHandle = GCHandle.Alloc(soundBuffer, GCHandleType.Pinned);
                PlaySoundMem(soundBuffer, 0, (int)SoundFlags.SND_ASYNC | (int)SoundFlags.SND_MEMORY | (int)SoundFlags.SND_NOWAIT);
                if (previous.IsAllocated) previous.Free();
            }
        }
        /// <summary>
        /// Plays a WAV file by path without blocking. SND_NOWAIT makes the call return at once if
        /// the sound driver is busy, instead of waiting for it.
        /// </summary>
        public static void PlayAudioFromFile(string filename) {
            PlaySound(filename, 0, (int)SoundFlags.SND_ASYNC | (int)SoundFlags.SND_FILENAME | (int)SoundFlags.SND_NOWAIT);
        }

        /// <summary>
        /// Set true at the end of OnLoad, and later Load events then return at once. Until it is
        /// set, the chkAutostart, chkStoreData and tree check handlers ignore the changes that
        /// startup makes to their controls.
        /// </summary>
        private bool bIsLoaded = false;	

        /// <summary>
        /// The numeric values of these enums are what the config file stores in Action and
        /// UpdateMode. Reordering the members changes the meaning of saved settings.
        /// </summary>
        private enum AlarmAction { Quiet, MsgBox, Sound, Restore, Mail }
        private enum UpdateMode { Auto, Interval }
        /// <summary>
        /// All fetches every station. New fetches only stations without a valid report. Expired
        /// fetches only stations whose report is older than minutesToExpired.
        /// </summary>
        public enum RefreshWeatherMode { All, New, Expired }

        /// <summary>
        /// 0 means Auto, which reschedules by report age. 1 means Interval, which fetches every
        /// configUpdateInterval minutes. Both match UpdateMode.
        /// </summary>
        private int                 configUpdateMode            = 0;
        private int                 configUpdateInterval        = 10;
        /// <summary>
        /// True until the first timer tick or manual refresh. While it is true, tab switches and
        /// minimizing do not trigger a refresh, so nothing downloads before the first scheduled
        /// fetch.
        /// </summary>
        private bool                initializing                = true;
        private bool                configStoreData             = false;
        /// <summary>
        /// Last size and position of the window in the normal state. ShowApplication restores them
        /// after the window was minimized.
        /// </summary>
        private System.Drawing.Size szNormal = new System.Drawing.Size (0, 0);
        private System.Drawing.Point ptNormal = new System.Drawing.Point (0, 0);
        /// <summary>
        /// Station codes of the checked stations, each stored as both key and value. SortedList
        /// keeps them ordered by code, and its Add throws on a duplicate key.
        /// </summary>
        private SortedList          configStations              = new SortedList ();
        /// <summary>
        /// Wind thresholds in knots, the unit the tooltip and alarm text append to speeds. A value
        /// of 0 disables that level, and an empty field saves as 0.
        /// </summary>
        private int                 configWindspeedMedium       = 15;
        private int                 configWindspeedHigh         = 20;
        private int                 configWindspeedAlarm        = 15;
        /// <summary>
        /// Index of the chosen AlarmAction. The default 1 selects the message box.
        /// </summary>
        private int                 configAction                = 1;
        private string              configMail                  = string.Empty;
        private string              configSound                 = string.Empty;
        private string              configStorageDir            = string.Empty;
        /// <summary>
        /// Set while ShowApplication or HideApplication change WindowState. OnSizeChanged then
        /// skips its own minimize handling for that change.
        /// </summary>
        private bool                bDoShowHide                 = false;
        /// <summary>
        /// Set while chkAutostart_CheckedChanged flips the check box back, so the CheckedChanged
        /// event raised by that flip does nothing.
        /// </summary>
        private bool                bRestoreChkAutostart        = false;
        /// <summary>
        /// Fixed timer period in minutes. A value of 0 or less makes UpdateTimerInterval compute
        /// the next tick from the update mode instead.
        /// </summary>
        private int                 timerInterval               = -1;

        public FormWindAlarm () {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose (bool disposing) {
            if (disposing) {
                // Mono's NotifyIcon ignores the container, so the tray icon is disposed here.
                notifyIcon.Dispose();
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose (disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        // Required method for Designer support - do not modify
        // the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent () {
            // Components created with this container (tray icon, image list, timer, tooltip) are
            // disposed along with it in Dispose.
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormWindAlarm));
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.notifyMenu = new System.Windows.Forms.ContextMenu();
            this.menuItemRefresh = new System.Windows.Forms.MenuItem();
            this.menuItemRestore = new System.Windows.Forms.MenuItem();
            this.menuItemConfig = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItemInfo = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItemExit = new System.Windows.Forms.MenuItem();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageWind = new System.Windows.Forms.TabPage();
            this.labelWindinfo = new System.Windows.Forms.Label();
            this.panelWeather = new System.Windows.Forms.Panel();
            this.tabPageStations = new System.Windows.Forms.TabPage();
            this.btnSearchStation = new System.Windows.Forms.Button();
            this.btnReceiveStationList = new System.Windows.Forms.Button();
            this.edtSearchStation = new System.Windows.Forms.TextBox();
            this.lblSearchStation = new System.Windows.Forms.Label();
            this.tvStations = new WindAlarm.TriStateTreeView();
            this.label1 = new System.Windows.Forms.Label();
            this.tabPageConfig = new System.Windows.Forms.TabPage();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.btnSelectStorage = new System.Windows.Forms.Button();
            this.edtStorageDir = new System.Windows.Forms.TextBox();
            this.chkStoreData = new System.Windows.Forms.CheckBox();
            this.btnInfo = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.edtUpdateInterval = new WindAlarm.MaskEdit();
            this.rbUpdateInterval = new System.Windows.Forms.RadioButton();
            this.rbUpdateAuto = new System.Windows.Forms.RadioButton();
            this.chkAutostart = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label12 = new System.Windows.Forms.Label();
            this.edtWindAlarmSound = new System.Windows.Forms.TextBox();
            this.rbAlarmActionSound = new System.Windows.Forms.RadioButton();
            this.edtWindspeedAlarm = new WindAlarm.MaskEdit();
            this.label10 = new System.Windows.Forms.Label();
            this.rbAlarmActionQuiet = new System.Windows.Forms.RadioButton();
            this.edtWindAlarmMail = new System.Windows.Forms.TextBox();
            this.rbAlarmActionMail = new System.Windows.Forms.RadioButton();
            this.rbAlarmActionRestore = new System.Windows.Forms.RadioButton();
            this.rbAlarmActionMsgBox = new System.Windows.Forms.RadioButton();
            this.label4 = new System.Windows.Forms.Label();
            this.lblWindspeedAlarm = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.edtWindspeedHigh = new WindAlarm.MaskEdit();
            this.label11 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label7 = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.label6 = new System.Windows.Forms.Label();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.label8 = new System.Windows.Forms.Label();
            this.edtWindspeedMedium = new WindAlarm.MaskEdit();
            this.lvWindImages = new System.Windows.Forms.ImageList(this.components);
            this.timerUpdate = new System.Windows.Forms.Timer(this.components);
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.statusBar = new WindAlarm.ProgressStatusBar();
            this.statusBarPanelProgress = new WindAlarm.ProgressPanel();
            this.statusBarPanelNextUpdate = new System.Windows.Forms.StatusBarPanel();
            this.tabControl.SuspendLayout();
            this.tabPageWind.SuspendLayout();
            this.tabPageStations.SuspendLayout();
            this.tabPageConfig.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelProgress)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelNextUpdate)).BeginInit();
            this.SuspendLayout();
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenu = this.notifyMenu;
            // ApplyResources sets localized properties such as text, icon, position and size from
            // the form's resources under the given name. Most visible values therefore come from
            // the resources, not from this method.
            resources.ApplyResources(this.notifyIcon, "notifyIcon");
            this.notifyIcon.DoubleClick += new System.EventHandler(this.notifyIcon_DoubleClick);
            // 
            // notifyMenu
            // 
            this.notifyMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemRefresh,
            this.menuItemRestore,
            this.menuItemConfig,
            this.menuItem2,
            this.menuItemInfo,
            this.menuItem1,
            this.menuItemExit});
            // Popup runs each time the tray menu opens, so notifyMenu_Popup can set which items
            // are enabled for the current window state.
            this.notifyMenu.Popup += new System.EventHandler(this.notifyMenu_Popup);
            // 
            // menuItemRefresh
            // 
            this.menuItemRefresh.Index = 0;
            resources.ApplyResources(this.menuItemRefresh, "menuItemRefresh");
            this.menuItemRefresh.Click += new System.EventHandler(this.menuItemRefresh_Click);
            // 
            // menuItemRestore
            // 
            this.menuItemRestore.Index = 1;
            resources.ApplyResources(this.menuItemRestore, "menuItemRestore");
            this.menuItemRestore.Click += new System.EventHandler(this.menuItemRestore_Click);
            // 
            // menuItemConfig
            // 
            this.menuItemConfig.Index = 2;
            resources.ApplyResources(this.menuItemConfig, "menuItemConfig");
            this.menuItemConfig.Click += new System.EventHandler(this.menuItemConfig_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 3;
            resources.ApplyResources(this.menuItem2, "menuItem2");
            // 
            // menuItemInfo
            // 
            this.menuItemInfo.Index = 4;
            resources.ApplyResources(this.menuItemInfo, "menuItemInfo");
            this.menuItemInfo.Click += new System.EventHandler(this.menuItemInfo_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 5;
            resources.ApplyResources(this.menuItem1, "menuItem1");
            // 
            // menuItemExit
            // 
            this.menuItemExit.Index = 6;
            resources.ApplyResources(this.menuItemExit, "menuItemExit");
            this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
            // 
            // btnRefresh
            // 
            resources.ApplyResources(this.btnRefresh, "btnRefresh");
            this.btnRefresh.Name = "btnRefresh";
            this.toolTip.SetToolTip(this.btnRefresh, resources.GetString("btnRefresh.ToolTip"));
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPageWind);
            this.tabControl.Controls.Add(this.tabPageStations);
            this.tabControl.Controls.Add(this.tabPageConfig);
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // tabPageWind
            // 
            this.tabPageWind.Controls.Add(this.labelWindinfo);
            this.tabPageWind.Controls.Add(this.btnRefresh);
            this.tabPageWind.Controls.Add(this.panelWeather);
            resources.ApplyResources(this.tabPageWind, "tabPageWind");
            this.tabPageWind.Name = "tabPageWind";
            // 
            // labelWindinfo
            // 
            resources.ApplyResources(this.labelWindinfo, "labelWindinfo");
            this.labelWindinfo.Name = "labelWindinfo";
            // 
            // panelWeather
            // 
            resources.ApplyResources(this.panelWeather, "panelWeather");
            this.panelWeather.Name = "panelWeather";
            this.panelWeather.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.panelWeather_ControlAdded);
            this.panelWeather.ControlRemoved += new System.Windows.Forms.ControlEventHandler(this.panelWeather_ControlRemoved);
            // 
            // tabPageStations
            // 
            this.tabPageStations.Controls.Add(this.btnReceiveStationList);
            this.tabPageStations.Controls.Add(this.btnSearchStation);
            this.tabPageStations.Controls.Add(this.edtSearchStation);
            this.tabPageStations.Controls.Add(this.lblSearchStation);
            this.tabPageStations.Controls.Add(this.tvStations);
            this.tabPageStations.Controls.Add(this.label1);
            resources.ApplyResources(this.tabPageStations, "tabPageStations");
            this.tabPageStations.Name = "tabPageStations";
            // 
            // btnSearchStation
            // 
            resources.ApplyResources(this.btnSearchStation, "btnSearchStation");
            this.btnSearchStation.Name = "btnSearchStation";
            this.toolTip.SetToolTip(this.btnSearchStation, resources.GetString("btnSearchStation.ToolTip"));
            this.btnSearchStation.UseVisualStyleBackColor = true;
            this.btnSearchStation.Click += new System.EventHandler(this.btnSearchStation_Click);
            // 
            // btnReceiveStationList
            // 
            resources.ApplyResources(this.btnReceiveStationList, "btnReceiveStationList");
            this.btnReceiveStationList.Name = "btnReceiveStationList";
            this.btnReceiveStationList.UseVisualStyleBackColor = true;
            this.btnReceiveStationList.Click += new System.EventHandler(this.btnReceiveStationList_Click);
            // 
            // edtSearchStation
            // 
            resources.ApplyResources(this.edtSearchStation, "edtSearchStation");
            this.edtSearchStation.Name = "edtSearchStation";
            // 
            // lblSearchStation
            // 
            resources.ApplyResources(this.lblSearchStation, "lblSearchStation");
            this.lblSearchStation.Name = "lblSearchStation";
            // 
            // tvStations
            // 
            resources.ApplyResources(this.tvStations, "tvStations");
            this.tvStations.ItemHeight = 16;
            this.tvStations.Name = "tvStations";
            this.tvStations.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvStations_BeforeCheck);
            this.tvStations.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvStations_AfterCheck);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // tabPageConfig
            // 
            this.tabPageConfig.Controls.Add(this.groupBox4);
            this.tabPageConfig.Controls.Add(this.btnInfo);
            this.tabPageConfig.Controls.Add(this.groupBox3);
            this.tabPageConfig.Controls.Add(this.chkAutostart);
            this.tabPageConfig.Controls.Add(this.groupBox2);
            this.tabPageConfig.Controls.Add(this.groupBox1);
            resources.ApplyResources(this.tabPageConfig, "tabPageConfig");
            this.tabPageConfig.Name = "tabPageConfig";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.btnSelectStorage);
            this.groupBox4.Controls.Add(this.edtStorageDir);
            this.groupBox4.Controls.Add(this.chkStoreData);
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // btnSelectStorage
            // 
            resources.ApplyResources(this.btnSelectStorage, "btnSelectStorage");
            this.btnSelectStorage.Name = "btnSelectStorage";
            this.toolTip.SetToolTip(this.btnSelectStorage, resources.GetString("btnSelectStorage.ToolTip"));
            this.btnSelectStorage.Click += new System.EventHandler(this.btnSelectStorage_Click);
            // 
            // edtStorageDir
            // 
            resources.ApplyResources(this.edtStorageDir, "edtStorageDir");
            this.edtStorageDir.Name = "edtStorageDir";
            // The storage folder field is read-only and changes only through the folder dialog in
            // btnSelectStorage_Click. Leaving the field still runs the change check.
            this.edtStorageDir.ReadOnly = true;
            this.edtStorageDir.Leave += new System.EventHandler(this.edtStorageDir_Leave);
            // 
            // chkStoreData
            // 
            resources.ApplyResources(this.chkStoreData, "chkStoreData");
            this.chkStoreData.Name = "chkStoreData";
            this.chkStoreData.CheckedChanged += new System.EventHandler(this.chkStoreData_CheckedChanged);
            // 
            // btnInfo
            // 
            resources.ApplyResources(this.btnInfo, "btnInfo");
            this.btnInfo.Name = "btnInfo";
            this.toolTip.SetToolTip(this.btnInfo, resources.GetString("btnInfo.ToolTip"));
            this.btnInfo.Click += new System.EventHandler(this.btnInfo_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.edtUpdateInterval);
            this.groupBox3.Controls.Add(this.rbUpdateInterval);
            this.groupBox3.Controls.Add(this.rbUpdateAuto);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // edtUpdateInterval
            // 
            this.edtUpdateInterval.ConvertCase = false;
            this.edtUpdateInterval.EmptyStringValid = true;
            this.edtUpdateInterval.InValidItems = new string[0];
            resources.ApplyResources(this.edtUpdateInterval, "edtUpdateInterval");
            this.edtUpdateInterval.Name = "edtUpdateInterval";
            // Only digits are accepted for the interval. An empty field is allowed and is read as
            // 10 minutes.
            this.edtUpdateInterval.ValidChars = "0123456789";
            this.edtUpdateInterval.ValidItems = new string[0];
            // Leaving any config control runs CheckConfigControlsForChangeAndSave, so edits are
            // saved when focus moves on rather than on each keystroke.
            this.edtUpdateInterval.Leave += new System.EventHandler(this.LeaveConfigControl);
            // 
            // rbUpdateInterval
            // 
            resources.ApplyResources(this.rbUpdateInterval, "rbUpdateInterval");
            this.rbUpdateInterval.Name = "rbUpdateInterval";
            this.rbUpdateInterval.Leave += new System.EventHandler(this.LeaveConfigControl);
            // 
            // rbUpdateAuto
            // 
            resources.ApplyResources(this.rbUpdateAuto, "rbUpdateAuto");
            this.rbUpdateAuto.Name = "rbUpdateAuto";
            this.rbUpdateAuto.CheckedChanged += new System.EventHandler(this.rbUpdateMode_CheckedChanged);
            this.rbUpdateAuto.Leave += new System.EventHandler(this.LeaveConfigControl);
            // 
            // chkAutostart
            // 
            resources.ApplyResources(this.chkAutostart, "chkAutostart");
            this.chkAutostart.Name = "chkAutostart";
            this.toolTip.SetToolTip(this.chkAutostart, resources.GetString("chkAutostart.ToolTip"));
            this.chkAutostart.CheckedChanged += new System.EventHandler(this.chkAutostart_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label12);
            this.groupBox2.Controls.Add(this.edtWindAlarmSound);
            this.groupBox2.Controls.Add(this.rbAlarmActionSound);
            this.groupBox2.Controls.Add(this.edtWindspeedAlarm);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.rbAlarmActionQuiet);
            this.groupBox2.Controls.Add(this.edtWindAlarmMail);
            this.groupBox2.Controls.Add(this.rbAlarmActionMail);
            this.groupBox2.Controls.Add(this.rbAlarmActionRestore);
            this.groupBox2.Controls.Add(this.rbAlarmActionMsgBox);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.lblWindspeedAlarm);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // edtWindAlarmSound
            // 
            resources.ApplyResources(this.edtWindAlarmSound, "edtWindAlarmSound");
            this.edtWindAlarmSound.Name = "edtWindAlarmSound";
            this.edtWindAlarmSound.Leave += new System.EventHandler(this.LeaveConfigControl);
            // 
            // rbAlarmActionSound
            // 
            resources.ApplyResources(this.rbAlarmActionSound, "rbAlarmActionSound");
            this.rbAlarmActionSound.Name = "rbAlarmActionSound";
            this.rbAlarmActionSound.CheckedChanged += new System.EventHandler(this.rbAlarmAction_CheckedChanged);
            this.rbAlarmActionSound.Leave += new System.EventHandler(this.LeaveConfigControl);
            // 
            // edtWindspeedAlarm
            // 
            this.edtWindspeedAlarm.ConvertCase = false;
            this.edtWindspeedAlarm.EmptyStringValid = true;
            this.edtWindspeedAlarm.InValidItems = new string[0];
            resources.ApplyResources(this.edtWindspeedAlarm, "edtWindspeedAlarm");
            this.edtWindspeedAlarm.Name = "edtWindspeedAlarm";
            // The windspeed fields accept digits and a space. An empty field is read as 0, which
            // turns that threshold off.
            this.edtWindspeedAlarm.ValidChars = "0123456789 ";
            this.edtWindspeedAlarm.ValidItems = new string[0];
            this.edtWindspeedAlarm.Leave += new System.EventHandler(this.LeaveConfigControl);
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // rbAlarmActionQuiet
            // 
            resources.ApplyResources(this.rbAlarmActionQuiet, "rbAlarmActionQuiet");
            this.rbAlarmActionQuiet.Name = "rbAlarmActionQuiet";
            this.rbAlarmActionQuiet.CheckedChanged += new System.EventHandler(this.rbAlarmAction_CheckedChanged);
            this.rbAlarmActionQuiet.Leave += new System.EventHandler(this.LeaveConfigControl);
            // 
            // edtWindAlarmMail
            // 
            resources.ApplyResources(this.edtWindAlarmMail, "edtWindAlarmMail");
            this.edtWindAlarmMail.Name = "edtWindAlarmMail";
            this.edtWindAlarmMail.Leave += new System.EventHandler(this.LeaveConfigControl);
            // 
            // rbAlarmActionMail
            // 
            resources.ApplyResources(this.rbAlarmActionMail, "rbAlarmActionMail");
            this.rbAlarmActionMail.Name = "rbAlarmActionMail";
            this.rbAlarmActionMail.CheckedChanged += new System.EventHandler(this.rbAlarmAction_CheckedChanged);
            this.rbAlarmActionMail.Leave += new System.EventHandler(this.LeaveConfigControl);
            // 
            // rbAlarmActionRestore
            // 
            resources.ApplyResources(this.rbAlarmActionRestore, "rbAlarmActionRestore");
            this.rbAlarmActionRestore.Name = "rbAlarmActionRestore";
            this.rbAlarmActionRestore.CheckedChanged += new System.EventHandler(this.rbAlarmAction_CheckedChanged);
            this.rbAlarmActionRestore.Leave += new System.EventHandler(this.LeaveConfigControl);
            // 
            // rbAlarmActionMsgBox
            // 
            resources.ApplyResources(this.rbAlarmActionMsgBox, "rbAlarmActionMsgBox");
            this.rbAlarmActionMsgBox.Name = "rbAlarmActionMsgBox";
            this.rbAlarmActionMsgBox.CheckedChanged += new System.EventHandler(this.rbAlarmAction_CheckedChanged);
            this.rbAlarmActionMsgBox.Leave += new System.EventHandler(this.LeaveConfigControl);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // lblWindspeedAlarm
            // 
            resources.ApplyResources(this.lblWindspeedAlarm, "lblWindspeedAlarm");
            this.lblWindspeedAlarm.Name = "lblWindspeedAlarm";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.edtWindspeedHigh);
            this.groupBox1.Controls.Add(this.label11);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.pictureBox1);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.pictureBox2);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.pictureBox3);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.edtWindspeedMedium);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // edtWindspeedHigh
            // 
            this.edtWindspeedHigh.ConvertCase = false;
            this.edtWindspeedHigh.EmptyStringValid = true;
            this.edtWindspeedHigh.InValidItems = new string[0];
            resources.ApplyResources(this.edtWindspeedHigh, "edtWindspeedHigh");
            this.edtWindspeedHigh.Name = "edtWindspeedHigh";
            this.edtWindspeedHigh.ValidChars = "0123456789 ";
            this.edtWindspeedHigh.ValidItems = new string[0];
            this.edtWindspeedHigh.Leave += new System.EventHandler(this.LeaveConfigControl);
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // pictureBox2
            // 
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // pictureBox3
            // 
            resources.ApplyResources(this.pictureBox3, "pictureBox3");
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.TabStop = false;
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // edtWindspeedMedium
            // 
            this.edtWindspeedMedium.ConvertCase = false;
            this.edtWindspeedMedium.EmptyStringValid = true;
            this.edtWindspeedMedium.InValidItems = new string[0];
            resources.ApplyResources(this.edtWindspeedMedium, "edtWindspeedMedium");
            this.edtWindspeedMedium.Name = "edtWindspeedMedium";
            this.edtWindspeedMedium.ValidChars = "0123456789 ";
            this.edtWindspeedMedium.ValidItems = new string[0];
            this.edtWindspeedMedium.Leave += new System.EventHandler(this.LeaveConfigControl);
            // 
            // lvWindImages
            // 
            this.lvWindImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            resources.ApplyResources(this.lvWindImages, "lvWindImages");
            this.lvWindImages.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // timerUpdate
            // 
            this.timerUpdate.Interval = 600000;
            this.timerUpdate.Tick += new System.EventHandler(this.timerUpdate_Tick);
            // 
            // statusBar
            // 
            resources.ApplyResources(this.statusBar, "statusBar");
            this.statusBar.Name = "statusBar";
            this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.statusBarPanelProgress,
            this.statusBarPanelNextUpdate});
            this.statusBar.ShowPanels = true;
            this.statusBar.SizingGrip = false;
            // 
            // statusBarPanelProgress
            // 
            this.statusBarPanelProgress.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            resources.ApplyResources(this.statusBarPanelProgress, "statusBarPanelProgress");
            // The progress panel is owner-drawn, so the status bar paints it itself.
            // RefreshWeatherCtrls drives it through statusBar.UpdateValue.
            this.statusBarPanelProgress.Style = System.Windows.Forms.StatusBarPanelStyle.OwnerDraw;
            // 
            // statusBarPanelNextUpdate
            // 
            this.statusBarPanelNextUpdate.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            resources.ApplyResources(this.statusBarPanelNextUpdate, "statusBarPanelNextUpdate");
            // 
            // FormWindAlarm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.tabControl);
            // A fixed dialog border with no maximize box keeps the window at its designed size.
            // Only minimize is left, and the tray logic uses it to hide the window.
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "FormWindAlarm";
            this.tabControl.ResumeLayout(false);
            this.tabPageWind.ResumeLayout(false);
            this.tabPageStations.ResumeLayout(false);
            this.tabPageStations.PerformLayout();
            this.tabPageConfig.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelProgress)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelNextUpdate)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main () {
            // Exceptions raised on the UI thread while the message loop runs go to
            // GlobalExceptionHandler. The try block below sends exceptions from startup and from
            // Application.Run to the same handler.
            Application.ThreadException += new ThreadExceptionEventHandler(GlobalExceptionHandler);
            try {
                String sLang = string.Empty;
                String [] args = Environment.GetCommandLineArgs();
                int nArgs = 0;
                // Arguments after the first one, which is the program path, are scanned for
                // -lang=<culture>, matched without regard to case. For example, -lang=en gives the
                // specific culture en-US for the UI.
                foreach (string sarg in args) {
                    if (nArgs > 0) {
                        if (sarg.ToLower().StartsWith("-lang=")) {
                            // An unknown culture name throws here, and the outer catch passes the
                            // exception to GlobalExceptionHandler.
                            System.Globalization.CultureInfo oCulture = System.Globalization.CultureInfo.CreateSpecificCulture(sarg.ToLower().Substring(6));
                            if (oCulture != null) {
                                // Only the UI language changes. Number and date formats are copied
                                // from the current UI culture onto the new one before it is
                                // assigned.
                                oCulture.NumberFormat = System.Threading.Thread.CurrentThread.CurrentUICulture.NumberFormat;
                                oCulture.DateTimeFormat = System.Threading.Thread.CurrentThread.CurrentUICulture.DateTimeFormat;
                                System.Threading.Thread.CurrentThread.CurrentUICulture = oCulture;
                            }
                        }
                    }
                    nArgs++;
                }
                // The visual-style context stays active for the whole message loop and is disposed
                // once the form closes.
                using (VisualStyleContext.Create()) {
                    Application.Run(new FormWindAlarm());
                }
            } catch (Exception exc) {
                GlobalExceptionHandler(null, new ThreadExceptionEventArgs(exc));
            }
        }

        /// <summary>
        /// Calls to this method are compiled only when DEBUG is defined, so the dialog's debug
        /// button appears only in such builds.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private static void ShowDebugButton(frmExceptionInfo exceptionDialog) {
            exceptionDialog.ShowDebugButton = true;
        }

        /// <summary>
        /// Shows the exception dialog for an unhandled exception, whether it was raised on the UI
        /// thread or caught in Main. It returns after the dialog closes.
        /// </summary>
        public static void GlobalExceptionHandler(object sender, ThreadExceptionEventArgs e) {
            ExceptionInfo oEInfo = new ExceptionInfo(e.Exception);
            StringBuilder oSInfo = new StringBuilder();
            MemoryStream oMemStream = new MemoryStream();

            // The exception details are SOAP-serialized into memory and copied byte by byte into a
            // string builder. A serialization failure is ignored so the dialog still appears.
            try {
                SoapFormatter oSFormat = new SoapFormatter();
                oSFormat.Serialize(oMemStream, oEInfo);
                byte [] oSBuffer = oMemStream.GetBuffer();
            
                foreach (byte o in oSBuffer)
                    oSInfo.Append(Convert.ToChar(o));
            } catch (Exception) {
            } finally {
                oMemStream.Close();
            }

            // The dialog is marked as reporting an unhandled exception and offers to restart the
            // application. It shows the error-report option unchecked, with a mail recipient set
            // for reports.
            frmExceptionInfo oEDialog = new frmExceptionInfo(oEInfo);
            oEDialog.TitleText = string.Format("{0} hat ein Problem festgestellt und muss beendet werden. Klicken Sie auf \"Erweitert\", um sich detaillierte Informationen anzeigen zu lassen!", Application.ProductName);
            oEDialog.UnhandledException = true;
            oEDialog.ShowAppRestart = true;
            oEDialog.MailTo = "support@vendor.example";
            oEDialog.ShowReportErrorLabel = true;
            oEDialog.CheckReportErrorLabel = false;                       
            oEDialog.ShowDialog();  
        }

        public static void GlobalExitHandler(object sender, EventArgs e) {
        }

        /// <summary>
        /// Handles the system menu's Info entry, which OnLoad appends with id 0x10. A WM_SYSCOMMAND
        /// carrying that id opens the about box modally.
        /// </summary>
        protected override void WndProc(ref Message message) {
            bool bCallBase = false;
            switch (message.Msg) {
                case WM_SYSCOMMAND:
                    if (message.WParam.ToInt32() == 0x10) { 
                        FrmAbout oAbout = new FrmAbout();
                        oAbout.ShowDialog(this);
                    }
                    break;
            }
            // Base processing runs for every message, the handled Info command included, since
            // bCallBase stays false.
            if (!bCallBase)
                base.WndProc (ref message);
        }

        /// <summary>
        /// Runs the startup sequence once, and the order matters. The settings must be loaded
        /// before the station tree is built, because the tree checks the stations found in
        /// configStations. The weather controls are then created from those checked nodes.
        /// </summary>
        protected override void OnLoad (EventArgs e) {
            // Mono raises Load again when a change of ShowInTaskbar recreates the handle.
            if (bIsLoaded)
                return;
            // The designer has no real window, so the system menu is extended only at run time. It
            // gets a separator and an Info... item whose id 0x10 WndProc recognises.
            if (!this.DesignMode) {
                IntPtr sysMenu = GetSystemMenu(this.Handle, 0);
                AppendMenu(sysMenu, MF_SEPARATOR, 0, null);
                AppendMenu(sysMenu, MF_STRING, 0x10, "Info...");
            }
            // Starts with the unknown-state tray icon until the first refresh picks one by wind
            // speed.
            Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(Assembly.GetExecutingAssembly().GetName().Name + ".res.WindAlarmUnk.ico");
            if (iconStream != null)
                notifyIcon.Icon = new Icon(iconStream);
            // Any Alarms key left from an earlier run is removed, so stations already above the
            // alarm speed alarm again in this session.
            Microsoft.Win32.RegistryKey subTestKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey (registryPath + @"\Alarms");
            if (subTestKey != null) {
                subTestKey.Close();
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree (registryPath + @"\Alarms");
            }
            base.OnLoad (e);
            // Shows an existing shortcut in the check box. bIsLoaded is still false, so
            // chkAutostart_CheckedChanged does not prompt for this change.
            bool bIsAutoStart = IsAutoStart();
            chkAutostart.Checked = bIsAutoStart;
            if (!bIsAutoStart) {
                Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey (registryPath);
                if (subKey != null) {
                    // The first-run prompt appears when FirstRun is missing or "1". Writing "0"
                    // afterwards means it is offered once, whatever the answer.
                    object oFirstRun = subKey.GetValue("FirstRun");
                    if ((oFirstRun == null) || (oFirstRun.ToString() == "1")) {
                        if (MessageBox.Show(this, resStrings.GetString ("ADD_AUTOSTART"), "WindAlarm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                            AddAutoStart();
                        }
                    }
                    subKey.SetValue("FirstRun", "0");
                }
            }
            LoadConfig();
            FillTreeViewStations();
            AddWeatherCtrlsForCheckedStations(tvStations.Nodes);
            // The first tick comes three seconds after loading, so the window appears before the
            // first downloads. That tick also clears initializing.
            timerUpdate.Interval = 3000;
            timerUpdate.Start();
            // With no saved stations the window stays open on the Stations tab. Otherwise it is
            // minimized to the tray straight away.
            if (configStations.Count == 0) {
                MessageBox.Show(this, resStrings.GetString("MSG_SELECTSTATION"), "WindAlarm", MessageBoxButtons.OK, MessageBoxIcon.Information);
                tabControl.SelectedTab = tabPageStations;
            }
            else
                HideApplication();
            statusBarPanelProgress.Text = resStrings.GetString("STATUS_START");
            // Set last, so the handlers that ignore startup changes start reacting only from here
            // on.
            bIsLoaded = true;
        }

        /// <summary>
        /// Reads the settings XML into the config fields, then copies those fields into the Config
        /// tab controls. The file is looked up first in the parent of the application's local user
        /// data folder, then next to the executable. With neither file present, the defaults stay.
        /// </summary>
        public void LoadConfig() {
            // Cleared first so configStations matches the file, since Station entries are added
            // one by one below.
            configStations.Clear();
            string filename = System.Windows.Forms.Application.LocalUserAppDataPath.Substring(0, System.Windows.Forms.Application.LocalUserAppDataPath.LastIndexOf(Path.DirectorySeparatorChar)) + @"\windalarm.config.xml";
            if (!File.Exists(filename))
                filename = System.Windows.Forms.Application.StartupPath + @"\windalarm.config.xml";
            if (File.Exists(filename)) {
                try {
                    XmlTextReader xmlreader = new XmlTextReader(filename);
                    // A null resolver keeps the reader from fetching external resources such as a
                    // referenced DTD.
                    xmlreader.XmlResolver = null;
                    while (xmlreader.Read()) {
                        // Elements are matched by name at any depth, so the Station entries nested
                        // in Stations are found as well as the top-level values.
                        if (xmlreader.NodeType == XmlNodeType.Element) {
                            if (xmlreader.Name == "WindspeedMedium")
                                configWindspeedMedium = int.Parse(xmlreader.ReadString());
                            if (xmlreader.Name == "WindspeedHigh")
                                configWindspeedHigh = int.Parse(xmlreader.ReadString());
                            if (xmlreader.Name == "WindspeedAlarm")
                                configWindspeedAlarm = int.Parse(xmlreader.ReadString());
                            if (xmlreader.Name == "Action")
                                configAction = int.Parse(xmlreader.ReadString());
                            if (xmlreader.Name == "Mail")
                                configMail = xmlreader.ReadString();
                            if (xmlreader.Name == "Sound")
                                configSound = xmlreader.ReadString();
                            if (xmlreader.Name == "Station") {
                                string sStation = xmlreader.ReadString();
                                // A station listed twice makes SortedList.Add throw, and that
                                // exception leaves LoadConfig.
                                configStations.Add (sStation, sStation);
                            }
                            if (xmlreader.Name == "UpdateMode")
                                configUpdateMode = int.Parse(xmlreader.ReadString());
                            if (xmlreader.Name == "UpdateInterval")
                                configUpdateInterval = int.Parse(xmlreader.ReadString());
                            // Only the text "1" enables storing. Anything else, including an empty
                            // element, disables it.
                            if (xmlreader.Name == "StoreData")
                                configStoreData = xmlreader.ReadString()=="1"?true:false;
                            if (xmlreader.Name == "StorageDir")
                                configStorageDir = xmlreader.ReadString();
                        }
                    }
                    xmlreader.Close();
                } catch (Exception exc) {
                    throw exc;
                }    
            }
            // Without a saved folder, history data defaults to the same folder that holds the user
            // config file.
            if (configStorageDir.Length == 0)
                configStorageDir = System.Windows.Forms.Application.LocalUserAppDataPath.Substring(0, System.Windows.Forms.Application.LocalUserAppDataPath.LastIndexOf(Path.DirectorySeparatorChar));
            // A threshold of 0 shows as an empty field, which SaveConfig turns back into 0, so the
            // two stay in step.
            edtWindspeedAlarm.Text = configWindspeedAlarm > 0 ? configWindspeedAlarm.ToString() : "";
            edtWindspeedMedium.Text = configWindspeedMedium > 0 ? configWindspeedMedium.ToString() : "";
            edtWindspeedHigh.Text = configWindspeedHigh > 0 ? configWindspeedHigh.ToString() : "";
            // Exactly one action radio button is checked when configAction is 0 to 4. Any other
            // value leaves all of them unchecked.
            rbAlarmActionQuiet.Checked = (configAction == (int)AlarmAction.Quiet);
            rbAlarmActionMsgBox.Checked = (configAction == (int)AlarmAction.MsgBox);
            rbAlarmActionSound.Checked = (configAction == (int)AlarmAction.Sound);
            rbAlarmActionRestore.Checked = (configAction == (int)AlarmAction.Restore);
            rbAlarmActionMail.Checked = (configAction == (int)AlarmAction.Mail);
            edtWindAlarmMail.Text = configMail;
            edtWindAlarmSound.Text = configSound;
            rbUpdateAuto.Checked = (configUpdateMode == (int)UpdateMode.Auto);
            rbUpdateInterval.Checked = (configUpdateMode == (int)UpdateMode.Interval);
            // An interval of 0 or less is shown as 10, the same fallback SaveConfig uses for an
            // empty field.
            edtUpdateInterval.Text = configUpdateInterval > 0 ? configUpdateInterval.ToString() : "10";
            chkStoreData.Checked = configStoreData;
            edtStorageDir.Text = configStorageDir;
        }

        /// <summary>
        /// Copies the Config tab controls into the config fields and writes all settings plus
        /// configStations to the user config file. It always writes to the per-user path, even when
        /// LoadConfig read the copy beside the executable.
        /// </summary>
        public void SaveConfig() {
            XmlTextWriter xmlwriter;
            string filename = System.Windows.Forms.Application.LocalUserAppDataPath.Substring (0, System.Windows.Forms.Application.LocalUserAppDataPath.LastIndexOf (Path.DirectorySeparatorChar)) + @"\windalarm.config.xml";
            try {
                // Empty threshold fields save as 0. int.Parse throws on other non-numeric text,
                // and that exception leaves this method before the file is written.
                configWindspeedAlarm = edtWindspeedAlarm.Text.Length > 0 ? int.Parse (edtWindspeedAlarm.Text) : 0;
                configWindspeedMedium = edtWindspeedMedium.Text.Length > 0 ? int.Parse (edtWindspeedMedium.Text) : 0;
                configWindspeedHigh = edtWindspeedHigh.Text.Length > 0 ? int.Parse (edtWindspeedHigh.Text) : 0;
                // The radio buttons are tested in order and the last checked one wins. With none
                // checked, configAction keeps its value.
                if (rbAlarmActionQuiet.Checked)
                    configAction = (int)AlarmAction.Quiet;
                if (rbAlarmActionMsgBox.Checked)
                    configAction = (int)AlarmAction.MsgBox;
                if (rbAlarmActionSound.Checked)
                    configAction = (int)AlarmAction.Sound;
                if (rbAlarmActionRestore.Checked)
                    configAction = (int)AlarmAction.Restore;
                if (rbAlarmActionMail.Checked)
                    configAction = (int)AlarmAction.Mail;
                configMail = edtWindAlarmMail.Text;
                configSound = edtWindAlarmSound.Text;
                if (rbUpdateAuto.Checked)
                    configUpdateMode = (int)UpdateMode.Auto;
                if (rbUpdateInterval.Checked)
                    configUpdateMode = (int)UpdateMode.Interval;
                configUpdateInterval = edtUpdateInterval.Text.Length > 0 ? int.Parse(edtUpdateInterval.Text) : 10;
                configStoreData = chkStoreData.Checked;
                // An empty folder field falls back to the config file's own folder.
                configStorageDir = edtStorageDir.Text.Length > 0 ? edtStorageDir.Text : System.Windows.Forms.Application.LocalUserAppDataPath.Substring(0, System.Windows.Forms.Application.LocalUserAppDataPath.LastIndexOf(Path.DirectorySeparatorChar));
                // The config fields are updated before the file is opened, so after a failed write
                // they already match the controls.
                xmlwriter = new XmlTextWriter(filename, System.Text.Encoding.Default);
                xmlwriter.Formatting = Formatting.Indented;
                xmlwriter.WriteStartDocument();
                xmlwriter.WriteStartElement("ApplicationSettings");
                xmlwriter.WriteElementString("WindspeedMedium", configWindspeedMedium.ToString());
                xmlwriter.WriteElementString("WindspeedHigh", configWindspeedHigh.ToString());
                xmlwriter.WriteElementString("WindspeedAlarm", configWindspeedAlarm.ToString());
                xmlwriter.WriteElementString("Action", configAction.ToString());
                xmlwriter.WriteElementString("Mail", configMail);
                xmlwriter.WriteElementString("Sound", configSound);
                xmlwriter.WriteElementString("UpdateMode", configUpdateMode.ToString());
                xmlwriter.WriteElementString("UpdateInterval", configUpdateInterval.ToString());
                xmlwriter.WriteElementString("StoreData", configStoreData?"1":"0");
                xmlwriter.WriteElementString("StorageDir", configStorageDir);
                // Stations are written in key order, and LoadConfig reads each Station element
                // back into configStations.
                xmlwriter.WriteStartElement("Stations");
                for (int i = 0; i < configStations.Count; i++) {
                    string s = configStations.GetByIndex(i).ToString();
                    if (s != null)
                        xmlwriter.WriteElementString("Station", s);
                }   
                xmlwriter.WriteEndElement();
                xmlwriter.WriteEndDocument();
                xmlwriter.Flush();
                xmlwriter.Close();
            } catch (UnauthorizedAccessException) {
                MessageBox.Show(this, resStrings.GetString("ERR_WRITECONFIGFILE"), "WindAlarm", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            } catch (Exception exc) {
                throw exc;
            }    
        }

        /// <summary>
        /// Saves only when some Config tab control differs from its config field, so leaving a
        /// control without editing writes nothing. Numbers are parsed as SaveConfig parses them:
        /// empty thresholds as 0 and an empty interval as 10. An unchanged empty field is therefore
        /// not seen as a change.
        /// </summary>
        private void CheckConfigControlsForChangeAndSave() {
            bool bDoSave = false;
            bDoSave = bDoSave || (configWindspeedAlarm != (edtWindspeedAlarm.Text.Length > 0 ? int.Parse(edtWindspeedAlarm.Text) : 0));
            bDoSave = bDoSave || (configWindspeedMedium != (edtWindspeedMedium.Text.Length > 0 ? int.Parse(edtWindspeedMedium.Text) : 0));
            bDoSave = bDoSave || (configWindspeedHigh != (edtWindspeedHigh.Text.Length > 0 ? int.Parse(edtWindspeedHigh.Text) : 0));
            // For each radio group it is enough to test whether the stored choice is still
            // checked. If another button was picked, the stored one is now unchecked.
            bDoSave = bDoSave || ((configAction == (int)AlarmAction.Quiet) && !rbAlarmActionQuiet.Checked);
            bDoSave = bDoSave || ((configAction == (int)AlarmAction.MsgBox) && !rbAlarmActionMsgBox.Checked);
            bDoSave = bDoSave || ((configAction == (int)AlarmAction.Sound) && !rbAlarmActionSound.Checked);
            bDoSave = bDoSave || ((configAction == (int)AlarmAction.Restore) && !rbAlarmActionRestore.Checked);
            bDoSave = bDoSave || ((configAction == (int)AlarmAction.Mail) && !rbAlarmActionMail.Checked);
            bDoSave = bDoSave || (configMail != edtWindAlarmMail.Text);
            bDoSave = bDoSave || (configSound != edtWindAlarmSound.Text);
            bDoSave = bDoSave || ((configUpdateMode == (int)UpdateMode.Auto) && !rbUpdateAuto.Checked);
            bDoSave = bDoSave || ((configUpdateMode == (int)UpdateMode.Interval) && !rbUpdateInterval.Checked);
            bDoSave = bDoSave || (configUpdateInterval != (edtUpdateInterval.Text.Length > 0 ? int.Parse(edtUpdateInterval.Text) : 10));
            bDoSave = bDoSave || (configStoreData != chkStoreData.Checked);
            bDoSave = bDoSave || (configStorageDir != edtStorageDir.Text);
            // Worked out before SaveConfig runs. SaveConfig overwrites configStoreData and
            // configStorageDir with the control values, so the comparison would then always be
            // equal.
            bool bDoUpdateStorage = (configStoreData != chkStoreData.Checked) || (configStorageDir != edtStorageDir.Text);
            if (bDoSave)
                SaveConfig();
            if (bDoUpdateStorage) {
                // Each control gets the new history folder, or an empty string when storing is
                // off. A storage change also counts as a change for bDoSave, so the config fields
                // already hold the saved values here.
                foreach (WeatherCtrl w in panelWeather.Controls) {
                    w.HistoryDataDirectory = configStoreData ? configStorageDir : string.Empty;
                    // When storing gets enabled or the folder changes, each station's current
                    // report, if it has one yet, is written at once to the new location.
                    if ((w.Tag != null) && configStoreData) {
                        Metar m = w.Tag as Metar;
                        // A report without an observation time is not written.
                        if ((m != null) && m.HasTime)
                            w.SaveData(m);
                    }
                }
            }
        }

        /// <summary>
        /// The user's start-up folder. Mono has none on Linux, where the XDG autostart folder
        /// stands in for it.
        /// </summary>
        private static string StartupFolder {
            get {
                string folder = Environment.GetFolderPath (Environment.SpecialFolder.Startup);
                // On the fallback path the folder is created if it is missing, so callers can list
                // its files straight away.
                return folder.Length > 0 ? folder : Directory.CreateDirectory (Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData), "autostart")).FullName;
            }
        }

        /// <summary>
        /// Looks for a .lnk shortcut in the start-up folder whose target equals the path the
        /// program was started with, taken from the first command-line argument. The extension test
        /// ignores case.
        /// </summary>
        private bool IsAutoStart() {
            DirectoryInfo dirInfo = new DirectoryInfo(StartupFolder);
            FileInfo[] arrFi = dirInfo.GetFiles();
            ShellLink link = new ShellLink();
            foreach (FileInfo fi in arrFi) {
                if (fi.Extension.ToLower() == ".lnk") {
                    link.Open(fi.FullName);
                    if (link.Target == Environment.GetCommandLineArgs()[0])
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes the first shortcut whose target matches the running program and returns true. It
        /// returns false when none matches, leaving the folder unchanged.
        /// </summary>
        private bool DelAutoStart() {
            DirectoryInfo dirInfo = new DirectoryInfo(StartupFolder);
            FileInfo[] arrFi = dirInfo.GetFiles();
            ShellLink link = new ShellLink();
            foreach (FileInfo fi in arrFi) {
                if (fi.Extension.ToLower() == ".lnk") {
                    link.Open(fi.FullName);
                    if (link.Target == Environment.GetCommandLineArgs()[0]) {
                        File.Delete (fi.FullName);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Creates WindAlarm.lnk in the start-up folder. The shortcut points to WindAlarm.exe in
        /// the application folder and uses that folder as the working directory.
        /// </summary>
        private void AddAutoStart() {
            ShellLink link = new ShellLink(); 
            link.ShortCutFile = StartupFolder + @"\WindAlarm.lnk"; 
            link.Target = Path.Combine (System.Windows.Forms.Application.StartupPath, "WindAlarm.exe"); 
            link.WorkingDirectory = System.Windows.Forms.Application.StartupPath; 
            link.Arguments = ""; 
            link.Description = "WindAlarm"; 
            link.IconPath = string.Empty; 
            link.IconIndex = 0; 
            link.Save();             
        }

		/// <summary>
		/// NOAA's METAR folder, set in the program's .config.
		/// </summary>
		private static string NoaaMetarUrl {
			// Returns null when the .config has no NoaaMetarUrl entry. Callers append paths such
			// as decoded/ or stations/ directly, so the value needs its trailing slash.
			get { return System.Configuration.ConfigurationManager.AppSettings ["NoaaMetarUrl"]; }
		}

		/// <summary>
		/// Every request uses the system proxy settings and sends the current user's default
		/// credentials to that proxy.
		/// </summary>
		private WebRequest CreateWebRequest (string strUrl) {
			WebRequest webrequest = WebRequest.Create (strUrl);
			IWebProxy webproxy = WebRequest.GetSystemWebProxy();
			webproxy.Credentials = CredentialCache.DefaultCredentials;
			webrequest.Proxy = webproxy;
			return webrequest;
		}

        /// <summary>
        /// Fetches the decoded text report for one station from decoded/&lt;id&gt;.TXT and returns
        /// it with line feeds turned into '|'. Network errors are not caught here and reach the
        /// caller.
        /// </summary>
        public string GetWeatherNoaaGovMetarDecoded (string station) {
            string strUrl = NoaaMetarUrl + "decoded/" + station + ".TXT";
            WebRequest webrequest = CreateWebRequest(strUrl);
            WebResponse webresponse = webrequest.GetResponse();
            Stream responsestream = webresponse.GetResponseStream();
            StringBuilder weatherInfo = new StringBuilder();
            if (responsestream != null) {
                Encoding streamencod = System.Text.Encoding.Default;
                StreamReader streamreader = new StreamReader (responsestream, streamencod); 
                // The response is read in 256-character chunks until Read returns 0, so a report
                // of any length is collected.
                Char[] readbuf = new Char[256]; 
                int readcnt = streamreader.Read (readbuf, 0, 256);
                while (readcnt > 0) { 
                    weatherInfo.Append (new String (readbuf, 0, readcnt)); 
                    readcnt = streamreader.Read (readbuf, 0, 256); 
                } 
                streamreader.Close();
            }
            // Only \n is replaced, so carriage returns stay in the returned text.
            return weatherInfo.Replace ("\n", "|").ToString();
        }

        /// <summary>
        /// Fetches the raw coded report for one station from stations/&lt;id&gt;.TXT. It returns an
        /// empty string when the download fails with a WebException, which it records in
        /// lastWebException. It also returns an empty string when the station id does not occur in
        /// the text. Other exceptions reach the caller.
        /// </summary>
        public string GetWeatherNoaaGovMetarCoded (string station) {
            string weatherInfo = string.Empty;
			try {
				// Cleared at the start of every call, so after the call it describes only this
				// download.
				this.lastWebException = null;
				string strUrl = NoaaMetarUrl + "stations/" + station + ".TXT";
				WebRequest webrequest = CreateWebRequest(strUrl);
				WebResponse webresponse = webrequest.GetResponse();
				Stream responsestream = webresponse.GetResponseStream();
				StringBuilder weatherInfoBuffer = new StringBuilder();
				if (responsestream != null) {
					Encoding streamencod = System.Text.Encoding.Default;
					StreamReader streamreader = new StreamReader (responsestream, streamencod); 
					Char[] readbuf = new Char[256]; 
					int readcnt = streamreader.Read (readbuf, 0, 256);
					while (readcnt > 0) { 
						weatherInfoBuffer.Append (new String (readbuf, 0, readcnt)); 
						readcnt = streamreader.Read (readbuf, 0, 256); 
					} 
					streamreader.Close();
				}
				// The report is flattened to one line. The text from the first occurrence of the
				// station id on is kept, which drops the date line before the coded report.
				weatherInfoBuffer.Replace ("\r", "");
				weatherInfoBuffer.Replace ("\n", " ");
				// For example, "header\nABCD ..." becomes "header ABCD ..." and then "ABCD ..."
				// when the station is ABCD.
				int nsep = weatherInfoBuffer.ToString().IndexOf (station);
				if (nsep >= 0)
					weatherInfo = weatherInfoBuffer.ToString().Substring (nsep);
			}
			catch (WebException exc) {
				this.lastWebException = exc;
			}
            return weatherInfo;
        }

        /// <summary>
        /// Builds a station list file from the server. It reads the listing of decoded/, collects
        /// the &lt;id&gt;.TXT names in it, downloads those reports and parses place, country and
        /// position from each first line. The result is written as stations_neu.xml in the current
        /// working directory, in the wasx/area/country/station layout that FillTreeViewStations
        /// reads.
        /// </summary>
        public void RequestWeatherNoaaGovStations () {
            // Keyed by country|place|id, so the sorted order puts stations of the same country
            // next to each other. The writer below relies on that to open each country element
            // once.
            SortedList infolist = new SortedList ();
            ArrayList stationlist = new ArrayList ();
            StringBuilder buffer = new StringBuilder();
            try {
                string strUrl = NoaaMetarUrl + "decoded/";
                WebRequest webrequest = CreateWebRequest(strUrl);
                WebResponse webresponse = webrequest.GetResponse();
                Stream responsestream = webresponse.GetResponseStream();
                if (responsestream != null) {
                    Encoding streamencod = System.Text.Encoding.Default;
                    StreamReader streamreader = new StreamReader (responsestream, streamencod); 
                    Char[] readbuf = new Char[256]; 
                    int readcnt = streamreader.Read (readbuf, 0, 256);
                    while (readcnt > 0) { 
                        buffer.Append (new String (readbuf, 0, readcnt)); 
                        readcnt = streamreader.Read (readbuf, 0, 256); 
                    } 
                    streamreader.Close();
                }
            } catch (Exception exc) {
                MessageBox.Show(this, exc.Message);
            }
            // Each ".TXT" in the listing marks a file name, and the four characters before it plus
            // the extension are kept. For example, "...ABCD.TXT" yields "ABCD.TXT", and
            // "XABCD.TXT" also yields "ABCD.TXT".
            int n = buffer.ToString().IndexOf (".TXT", 0);
            while (n >= 0) {
                String s = buffer.ToString().Substring (n - 4, 8);
                stationlist.Add (s);
                n = buffer.ToString().IndexOf (".TXT", n + 1);
            }
            for (int i = 0; i < stationlist.Count; i++) {
                WebResponse webresponse = null;
                try {
                    string strUrl = NoaaMetarUrl + "decoded/" + stationlist [i].ToString();
                    WebRequest webrequest = CreateWebRequest(strUrl);
                    webresponse = webrequest.GetResponse();
                    Stream responsestream = webresponse.GetResponseStream();
                    // The station id is the first four characters of the file name.
                    string stationid = stationlist [i].ToString().Substring (0, 4);
                    string stationplace = string.Empty;
                    string stationcountry = string.Empty;
                    string stationlat = string.Empty;
                    string stationlon = string.Empty;
                    string stationalt = string.Empty;
                    Encoding streamencod = System.Text.Encoding.Default;
                    StreamReader streamreader = new StreamReader (responsestream, streamencod); 
                    Char[] readbuf = new Char[256]; 
                    int readcnt = streamreader.Read (readbuf, 0, 256);
                    // Only the first chunk of up to 256 characters is parsed, cut at its first
                    // line feed.
                    if (readcnt > 0) {
                        string sBuffer = new String (readbuf, 0, readcnt);
                        int nNewLine = sBuffer.IndexOf ('\n');
                        if (nNewLine > 0)
                            sBuffer = sBuffer.Substring (0, nNewLine);
                        int n1, n2;
                        //METAR TEST Vaux-Le Hameauw, Belgium is located at 50-5 N, 5-5 E, and is approximately 80 meters above sea level.  It will be found on page 164 in the most recent "Office Note 45".
                        n1 = sBuffer.IndexOf(","); 
                        n2 = sBuffer.IndexOf ("(" + stationid + ")"); 
                        if (n1 > 0) {
                            stationplace = sBuffer.Substring (0, n1);
                            if (n2 > n1) {
                                // The comma-separated country parts are joined in reverse order. "
                                // Region, Country " becomes " Country ,  Region", and its outer
                                // spaces are trimmed only when written.
                                string [] sCountryPath = sBuffer.Substring (n1 + 1, n2 - n1 - 1).Split (new char [] {','});
                                for (int i0 = sCountryPath.Length - 1; i0 >= 0; i0--) {
                                    if (i0 < sCountryPath.Length - 1)
                                        stationcountry += ", ";
                                    stationcountry += sCountryPath [i0];
                                }
                                // The offset 7 skips the six characters of "(ABCD)" and the space
                                // after them, which fits a four-character id like the one taken
                                // above.
                                string [] sIsLocated = sBuffer.Substring (n2 + 7).Split (new char [] {' '});
                                if (sIsLocated.Length >= 1)
                                    stationlat = sIsLocated [0];
                                if (sIsLocated.Length >= 2)
                                    stationlon = sIsLocated [1];
                                if (sIsLocated.Length >= 3)
                                    stationalt = sIsLocated [2];
                            }
                        }                            
                    }
                    i++;
                    // A line that does not match the pattern still produces an entry with empty
                    // fields. A key that is already present makes Add throw, and the empty catch
                    // below skips that station.
                    infolist.Add (stationcountry + "|" + stationplace + "|" + stationid, stationcountry + "|" + stationplace + "|" + stationid + "|" + stationlat + "|" + stationlon + "|" + stationalt);
                    streamreader.Close();
                } catch (Exception) {
                } finally {
                    // Closing the response closes its stream too, also when a station failed.
                    if (webresponse != null) webresponse.Close();
                }
            }
            string prevCountry = null;
            // Written in the system's default encoding to a relative path, so the file lands in
            // the current working directory.
            XmlTextWriter xmlwriter = new XmlTextWriter(@"stations_neu.xml", System.Text.Encoding.Default);
            xmlwriter.Formatting = Formatting.Indented;
            xmlwriter.WriteStartDocument();
            xmlwriter.WriteStartElement("wasx");
            xmlwriter.WriteAttributeString("version", "1.0");
            xmlwriter.WriteAttributeString("creator", "WindAlarmStations - http://www.vendor.example/windalarm/windalarm.htm");
            xmlwriter.WriteStartElement("area");
            xmlwriter.WriteElementString("name", "world");

            // Each record is country|place|id|lat|lon|alt. A change of country closes the previous
            // country element, except before the first record, and opens a new one with its name.
            for (int i = 0; i < infolist.Count; i++) {
                string [] st = infolist.GetByIndex(i).ToString().Split (new char [] {'|'});
                if (prevCountry != st [0].Trim()) {
                    if (i > 0) xmlwriter.WriteEndElement();
                    xmlwriter.WriteStartElement("country");
                    prevCountry = st [0].Trim();
                    xmlwriter.WriteElementString("name", prevCountry);
                }
                xmlwriter.WriteStartElement("station");
                xmlwriter.WriteAttributeString("lat", st [3].Trim());
                xmlwriter.WriteAttributeString("lon", st [4].Trim());
                xmlwriter.WriteAttributeString("alt", st [5].Trim());
                xmlwriter.WriteElementString("name", st [1].Trim());
                xmlwriter.WriteElementString("source", "NOAA");
                xmlwriter.WriteElementString("code", st [2].Trim());
                xmlwriter.WriteEndElement();
            }   
            // Closes the last country element if any station was written, then the area and root
            // elements.
            if (prevCountry != null) xmlwriter.WriteEndElement();
            xmlwriter.WriteEndElement();
            xmlwriter.WriteEndElement();
            xmlwriter.WriteEndDocument();
            xmlwriter.Flush();
            xmlwriter.Close();
        }

        /// <summary>
        /// Sets the tray icon and tooltip from the valid report with the highest wind speed. The
        /// level is Low by default, Medium at or above configWindspeedMedium and High at or above
        /// configWindspeedHigh, and a threshold of 0 is skipped. For example, 17 kts with
        /// thresholds 15 and 20 gives Medium. Without any valid report, the unknown icon is shown
        /// with a no-data or no-stations text.
        /// </summary>
        private void UpdateNotifyIcon () {
            Metar mMax = null;
            foreach (WeatherCtrl w in panelWeather.Controls) {
                Metar m = w.Tag as Metar;
                // On equal speeds the first control in panel order is kept, since only a strictly
                // higher speed replaces the current maximum.
                if ((m != null) && m.Valid) {
                    if (mMax == null || m.WindSpeed > mMax.WindSpeed)
                        mMax = m;                            
                }
            }
            string iconName = ".res.WindAlarmUnk.ico";
            if ((mMax != null) && mMax.Valid) {
                iconName = ".res.WindAlarmLow.ico";
                if ((configWindspeedMedium > 0) && (mMax.WindSpeed >= configWindspeedMedium))
                    iconName = ".res.WindAlarmMedium.ico";
                if ((configWindspeedHigh > 0) && (mMax.WindSpeed >= configWindspeedHigh))
                    iconName = ".res.WindAlarmHigh.ico";

                // Builds tooltip text such as "NW (315°) 18kts(25) Place". It holds the direction
                // text, the degrees when known (negative means unknown), the speed, the gusts when
                // not NaN, and the station name.
                StringBuilder buffer = new StringBuilder();
                buffer.Append (mMax.WindDirectionText);
                if (mMax.WindDirectionDeg >= 0)
                    buffer.Append (" (" + mMax.WindDirectionDeg + "°)");
                buffer.Append (" ");
                buffer.Append (mMax.WindSpeed.ToString());
                buffer.Append ("kts");
                if (!double.IsNaN(mMax.WindGusts))
                    buffer.Append ("(" + mMax.WindGusts + ")");
                buffer.Append (" ");
                buffer.Append (mMax.StationName);

                // NotifyIcon.Text accepts at most 63 characters, so longer text is cut to 59
                // characters plus "...". The full text goes to Tag, which the Quiet alarm shows in
                // its balloon.
                if (buffer.Length > 63) {
                    notifyIcon.Text = buffer.ToString (0, 59) + "...";
                } else {
                    notifyIcon.Text = buffer.ToString();
                }
                notifyIcon.Tag = buffer.ToString();
            } else {
                notifyIcon.Text = panelWeather.Controls.Count > 0 ? resStrings.GetString("NOTIFY_NODATA") : resStrings.GetString("NOTIFY_NOSTATIONS");
            }
            // A missing icon resource leaves the current icon in place.
            Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(Assembly.GetExecutingAssembly().GetName().Name + iconName);
            if (iconStream != null)
                notifyIcon.Icon = new Icon(iconStream);
        }

        /// <summary>
        /// Double-clicking the tray icon toggles between the restored window and the tray.
        /// </summary>
        private void notifyIcon_DoubleClick (object sender, EventArgs e) {
            if (WindowState == FormWindowState.Minimized) {
                ShowApplication();
            }
            else {
                HideApplication();
            }
        }

        /// <summary>
        /// Restores the window from the tray at its last normal size and position and brings it to
        /// the front. Thread priority goes back to normal because HideApplication lowered it.
        /// </summary>
        private void ShowApplication () {
            if (WindowState == FormWindowState.Minimized) {
                Thread.CurrentThread.Priority = ThreadPriority.Normal;
                // bDoShowHide makes OnSizeChanged skip its minimize branch while the state changes
                // here.
                bDoShowHide = true;
                // Size and location are set before the state change so the window reappears where
                // it was.
                this.Size = new System.Drawing.Size (szNormal.Width, szNormal.Height);
                this.Location = new System.Drawing.Point (ptNormal.X, ptNormal.Y);
                this.WindowState = System.Windows.Forms.FormWindowState.Normal; 
                bDoShowHide = false;
                this.Activate ();
            }
        }

        /// <summary>
        /// Saves the window bounds for ShowApplication, then minimizes the window. OnSizeChanged
        /// turns the minimize into hiding it from the taskbar. The UI thread runs at below-normal
        /// priority while hidden.
        /// </summary>
        private void HideApplication () {
            if (WindowState != FormWindowState.Minimized) {
                bDoShowHide = true;
                Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                szNormal = new System.Drawing.Size (this.Width, this.Height);
				ptNormal = new System.Drawing.Point (this.Location.X, this.Location.Y);
                this.WindowState = FormWindowState.Minimized; 
                // Hiding while the Stations tab (index 1) is open fetches reports for stations
                // without valid data, such as ones just checked. Before the first tick, while
                // initializing is true, nothing is fetched.
                if ((tabControl.SelectedIndex == 1) && !initializing)
                    RefreshWeatherCtrls (RefreshWeatherMode.New);
                bDoShowHide = false;
            }
        }

        /// <summary>
        /// Restore and Config are enabled only while the window is minimized. Refresh, Info and
        /// Exit are left as they are.
        /// </summary>
        private void notifyMenu_Popup (object sender, EventArgs e) {
            this.menuItemRestore.Enabled = (WindowState == FormWindowState.Minimized);
            this.menuItemConfig.Enabled = (WindowState == FormWindowState.Minimized);
        }

        private void menuItemRestore_Click (object sender, EventArgs e) {
            if (WindowState == FormWindowState.Minimized) {
                ShowApplication();
            }
        }

        /// <summary>
        /// Close runs OnClosing, which saves pending config changes before the main form, and with
        /// it the application, ends.
        /// </summary>
        private void menuItemExit_Click (object sender, EventArgs e) {
            Close();
        }

        private void menuItemInfo_Click (object sender, EventArgs e) {
            FrmAbout oAbout = new FrmAbout();
            oAbout.ShowDialog(this);
        }

        /// <summary>
        /// Refreshes every station from the tray menu. Unlike btnRefresh_Click, it does not
        /// reschedule the timer.
        /// </summary>
        private void menuItemRefresh_Click (object sender, EventArgs e) {
            RefreshWeatherCtrls (RefreshWeatherMode.All);
        }

        /// <summary>
        /// Opens the window if needed and switches to the Config tab.
        /// </summary>
        private void menuItemConfig_Click (object sender, EventArgs e) {
            if (WindowState == FormWindowState.Minimized) {
                ShowApplication();
            }
            tabControl.SelectedTab = tabPageConfig;
        }

        /// <summary>
        /// Keeps the taskbar button only for a visible window, so minimizing sends the application
        /// to the tray. A minimize the user makes, rather than one by HideApplication, gets the
        /// same priority drop and refresh as HideApplication. In that branch base.OnSizeChanged is
        /// not called.
        /// </summary>
        protected override void OnSizeChanged (EventArgs e) {
            ShowInTaskbar = (WindowState != FormWindowState.Minimized);
            if ((WindowState == FormWindowState.Minimized) && !bDoShowHide) {
				Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
				if ((tabControl.SelectedIndex == 1) && !initializing)
					RefreshWeatherCtrls (RefreshWeatherMode.New);
            }
            else {
                base.OnSizeChanged (e);
				// Bounds are tracked only in the normal state, so maximized or minimized sizes
				// never overwrite them.
				if (WindowState == FormWindowState.Normal) {
					this.szNormal = new System.Drawing.Size (this.Width, this.Height);
					this.ptNormal = new System.Drawing.Point (this.Location.X, this.Location.Y);
				}
            }
        }

        /// <summary>
        /// Saves any unsaved config edits. It then deletes every subdirectory of the parent of the
        /// local user data folder except the current data folder itself. Files in that parent, such
        /// as windalarm.config.xml, are left in place.
        /// </summary>
        protected override void OnClosing (System.ComponentModel.CancelEventArgs e) {
            CheckConfigControlsForChangeAndSave();
            string userTempPath = System.Windows.Forms.Application.LocalUserAppDataPath.Substring (0, System.Windows.Forms.Application.LocalUserAppDataPath.LastIndexOf (Path.DirectorySeparatorChar));
            if (Directory.Exists (userTempPath)) {
                string [] userTemps = Directory.GetDirectories (userTempPath);
                for (int i = 0; i < userTemps.Length; i++) {
                    if (userTemps [i] != System.Windows.Forms.Application.LocalUserAppDataPath) {
                        // Each other subfolder is removed recursively with all its contents.
                        Directory.Delete (userTemps [i], true);
                    }
                }
            }
            base.OnClosing (e);
        }

        /// <summary>
        /// Converts degrees, minutes and seconds to decimal degrees without sign. For example,
        /// 50°5'0" gives 50 + (5·60 + 0)/3600 ≈ 50.0833. Out-of-range parts give 0: degrees beyond
        /// ±180, or minutes or seconds outside 0–59. The caller applies the hemisphere sign.
        /// </summary>
        private double GeoToDec (double valDeg, double valMin, double valSec) {
            try {
                if (valDeg < -180.0 || valDeg > 180.0)
                    return 0;
                if (valMin < 0 || valMin > 59)
                    return 0;
                if (valSec < 0 || valSec > 59)
                    return 0;
                return System.Math.Abs (valDeg) + (valMin * 60 + valSec) / 3600.0;
            }
            catch {} 
            return 0;
        }
        
        /// <summary>
        /// Turns NOAA position text such as "50-05N" and "005-05E" into a point, with X as
        /// longitude and Y as latitude in decimal degrees. The last character, the hemisphere
        /// letter, is dropped, and the rest is split on '-' into degrees, minutes and optional
        /// seconds. S and W make the value negative, so "005-05W" gives about -5.0833.
        /// </summary>
        private PointF MapPositionFromNoaa (string sLat, string sLon) {
            string [] sVert = sLat.Substring (0, sLat.Length - 1).Split(new char [] {'-'});
            string [] sHorz = sLon.Substring (0, sLon.Length - 1).Split (new char [] {'-'});
            if ((sVert.Length < 1) || (sHorz.Length < 1)) 
                return PointF.Empty;
            double lat1 = (sVert.Length >= 1) ? System.Convert.ToDouble (sVert [0]) : 0;
            double lat2 = (sVert.Length >= 2) ? System.Convert.ToDouble (sVert [1]) : 0;
            double lat3 = (sVert.Length >= 3) ? System.Convert.ToDouble (sVert [2]) : 0;
            double latD = GeoToDec (lat1, lat2, lat3);
            if (sLat.EndsWith ("S")) latD = -latD;
            
            double lon1 = (sHorz.Length >= 1) ? System.Convert.ToDouble (sHorz [0]) : 0;
            double lon2 = (sHorz.Length >= 2) ? System.Convert.ToDouble (sHorz [1]) : 0;
            double lon3 = (sHorz.Length >= 3) ? System.Convert.ToDouble (sHorz [2]) : 0;
            double lonD = GeoToDec (lon1, lon2, lon3);
            if (sLon.EndsWith ("W")) lonD = -lonD;

            return new PointF ((Single)lonD, (Single)latD);
        }

        /// <summary>
        /// Creates a weather control for a checked station node whose Tag is the station's XML
        /// element, if that element has a name, a code and source NOAA. The control carries a new
        /// Metar with id, name and coordinates in its Tag and is placed under the existing
        /// controls. Through panelWeather_ControlAdded, it also adds the station to the saved list.
        /// </summary>
        private void AddWeatherCtrlForStation (TreeNode node) {
            XmlNode xmlNode = node.Tag as XmlNode;
            if (xmlNode != null) {
                XmlElement nameElement = xmlNode["name"];
                XmlElement codeElement = xmlNode["code"];
                XmlElement sourceElement = xmlNode["source"];
                if ((nameElement != null) && (codeElement != null) && (sourceElement != null)) {
                    if (sourceElement.InnerText == "NOAA") {
                        WeatherCtrl wc = new WeatherCtrl();
                        
                        Metar m = new Metar();
                        m.StationId = codeElement.InnerText;
                        m.StationName = nameElement.InnerText;
                        XmlAttribute attrLat = xmlNode.Attributes ["lat"];
                        XmlAttribute attrLon = xmlNode.Attributes ["lon"];
                        XmlAttribute attrAlt = xmlNode.Attributes ["alt"];
                        // Coordinates are set only when both lat and lon have more than one
                        // character, since MapPositionFromNoaa drops the last character of each.
                        if ((attrLat.Value != null) && (attrLat.Value.Trim().Length > 1)
                            && (attrLon.Value != null) && (attrLon.Value.Trim().Length > 1)) {
                            PointF pos = this.MapPositionFromNoaa (attrLat.Value, attrLon.Value);
                            m.Coordinates = pos;
                        }
                        wc.Tag = m;
                        // Controls are stacked by count. With three controls of height 40, the
                        // fourth goes at Y = 120. panelWeather_ControlRemoved closes gaps on
                        // removal, so this layout holds.
                        wc.Location = new Point (8, panelWeather.Controls.Count * wc.Height);
                        // The unknown status image stays until the first refresh downloads a
                        // report for this station.
                        wc.SetStatusImage ("WindAlarmUnk");
                        wc.SetData (m);
                        wc.Width = panelWeather.ClientSize.Width - 8;
                        // Storing history is set per control here.
                        // CheckConfigControlsForChangeAndSave updates the folder later for
                        // controls that already exist.
                        if (configStoreData)
                            wc.HistoryDataDirectory = configStorageDir;
                        // Adding the control raises ControlAdded, which records the station in
                        // configStations and saves the config if the station is new.
                        panelWeather.Controls.Add(wc);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the control whose Metar id equals the node's Name, which FillTreeViewStations
        /// sets to the station code. It returns right after removing, because changing the
        /// collection invalidates the foreach enumerator.
        /// </summary>
        private void RemoveWeatherCtrlForStation (TreeNode node) {
            foreach (WeatherCtrl w in panelWeather.Controls) {
                Metar m = w.Tag as Metar;
                if ((m != null) && (m.StationId == node.Name)) {
                    // Removal raises ControlRemoved, which closes the gap, unchecks the node and
                    // drops the station from the saved list.
                    panelWeather.Controls.Remove (w);
                    return;
                }
            }
        }

        /// <summary>
        /// Walks the station tree depth-first and adds a control for every checked node with a Tag.
        /// Only the top-level call, passed tvStations.Nodes, clears the panel first; recursive
        /// calls on child collections add to it.
        /// </summary>
        private void AddWeatherCtrlsForCheckedStations (TreeNodeCollection nodes) {
            if (nodes == tvStations.Nodes)
                panelWeather.Controls.Clear();
            if (nodes == null) return;
            if (nodes.Count == 0) return;
            foreach (TreeNode node in nodes) {
                if ((this.tvStations.GetChecked (node) == TriStateTreeView.CheckState.Checked) && (node.Tag != null))
                    AddWeatherCtrlForStation (node);
                AddWeatherCtrlsForCheckedStations (node.Nodes);
            }
        }

        /// <summary>
        /// Downloads and decodes reports for the controls selected by mode, updating each control's
        /// data, status image and history file. A progress bar in the status bar tracks the work.
        /// Afterwards it sets the status text and recomputes the tray icon. It runs UpdateAlarm
        /// only if some station's coded report text changed.
        /// </summary>
        private void RefreshWeatherCtrls (RefreshWeatherMode mode) {
            bool bNewWeatherData = false;
            statusBarPanelProgress.Text = string.Format("{0} - {1}/{2}", resStrings.GetString("STATUS_UPDATE"), 0, panelWeather.Controls.Count);
            statusBarPanelProgress.Minimum = 0;
            statusBarPanelProgress.Maximum = panelWeather.Controls.Count; 
            statusBarPanelProgress.Value = 0;
            // The loading icon shows in the tray while downloads run, and UpdateNotifyIcon
            // replaces it at the end.
            Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(Assembly.GetExecutingAssembly().GetName().Name + ".res.WindAlarmLoad.ico");
            if (iconStream != null)
                notifyIcon.Icon = new Icon(iconStream);
            string iconName;
            foreach (WeatherCtrl w in panelWeather.Controls) {
                // Progress advances for every control, including skipped ones, so the bar reaches
                // the control count.
                statusBar.UpdateValue(statusBarPanelProgress, statusBarPanelProgress.Value + 1);
                statusBarPanelProgress.Text = string.Format("{0} - {1}/{2}", resStrings.GetString("STATUS_UPDATE"), statusBarPanelProgress.Value, panelWeather.Controls.Count);
                Metar m = w.Tag as Metar;
                if (m != null) {
                    // New skips stations that already have a valid report. Expired skips reports
                    // less than minutesToExpired old. For example, a report observed at 10:00
                    // local time is skipped until 10:25 and fetched after that.
                    if (mode == RefreshWeatherMode.New) {
                        if (m.Valid)
                            continue;
                    } else if (mode == RefreshWeatherMode.Expired) {
                        // TimeMetar is converted to local time before the comparison with
                        // DateTime.Now.
                        DateTime tm = TimeZone.CurrentTimeZone.ToLocalTime (m.TimeMetar);
                        if (tm.AddMinutes (minutesToExpired) >= DateTime.Now)
                            continue;
                    }
                    // The previous coded text is kept to tell whether the download brought a
                    // different report. An unchanged report neither triggers the alarm check nor
                    // writes history again.
                    string sPrevCoded = m.Coded;
                    w.SetStatusImage ("WindAlarmLoad");
                    // A failed download returns an empty string, which is decoded like any other
                    // text, and lastWebException then holds the error.
                    string sCoded = GetWeatherNoaaGovMetarCoded (m.StationId);
                    m.Decode (sCoded);
                    m.TimeDownload = DateTime.Now;
                    bool bStationNewData = sPrevCoded != m.Coded;
                    bNewWeatherData = bNewWeatherData || bStationNewData;
                    iconName = "WindAlarmUnk";
                    // Sets the icon level for this control. Any speed of 0 or more gives Low, and
                    // the nonzero thresholds then give Medium and High. For example, 22 kts with
                    // thresholds 15 and 20 gives High. An invalid report or a negative speed keeps
                    // the unknown image.
                    if (m.Valid) {
                        w.SetData (m);
                        if (m.WindSpeed >= 0)
                            iconName = "WindAlarmLow";
                        if ((configWindspeedMedium > 0) && (m.WindSpeed >= configWindspeedMedium))
                            iconName = "WindAlarmMedium";
                        if ((configWindspeedHigh > 0) && (m.WindSpeed >= configWindspeedHigh))
                            iconName = "WindAlarmHigh";
                        // History is written only for a changed report with a known observation
                        // time while storing is on, so repeated downloads of the same report add
                        // nothing.
                        if (bStationNewData && configStoreData)
                            if (m.HasTime)
                                w.SaveData (m);
                    }
		    else if (this.lastWebException != null) {
			// An invalid report after a failed download shows the error on the control.
			w.SetError (this.lastWebException);
		    }
		    w.SetStatusImage (iconName);
                }
            }
            // lastWebException reflects the most recent download. The status shows that download's
            // error message, or the ready text when it had none.
            if (this.lastWebException != null) {
		statusBarPanelProgress.Text = this.lastWebException.Message;
	    } else {
	        statusBarPanelProgress.Text = resStrings.GetString ("STATUS_READY");
	    }
            // Resets the progress bar to empty once all controls are processed.
            statusBar.UpdateValue(statusBarPanelProgress, 0);
            UpdateNotifyIcon();
            // Alarms are evaluated only when at least one station got a report that differs from
            // its previous text.
            if (bNewWeatherData)
                UpdateAlarm ();
        }

        /// <summary>
        /// Raises at most one alarm per station until its wind drops again. A station at or above
        /// configWindspeedAlarm is recorded in the Alarms registry key and reported only if it was
        /// not recorded yet; falling below the threshold deletes its record. With 15 kts, 18 alarms
        /// and records, 20 does nothing, 12 clears, and 16 alarms again. All new alarms of one call
        /// are reported together through the configured action.
        /// </summary>
        private void UpdateAlarm () {
            Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey (registryPath + @"\Alarms");
            MessageBoxWindAlarm wAlarm = new MessageBoxWindAlarm();
            StringBuilder buffer = new StringBuilder();
            bool bNoMsgWrite = true;

            foreach (WeatherCtrl w in panelWeather.Controls) {
                Metar m = w.Tag as Metar;
                if ((m != null) && m.Valid) {
                    // The stored value is the coded report that started the alarm, but only
                    // whether it exists is checked.
                    object oStationStored = subKey.GetValue (m.StationId);
                    // A threshold of 0 turns alarms off. Every station is then treated as below
                    // it, which clears any record.
                    if ((configWindspeedAlarm > 0) && (m.WindSpeed >= configWindspeedAlarm)) {
                        if (oStationStored == null) {
                            subKey.SetValue (m.StationId, m.Coded);
                            wAlarm.AddAlarm (m);

                            // Builds the mail body line for this station, such as "Place NW (315°)
                            // 18kts(25)".
                            buffer.Append (m.StationName);
                            buffer.Append (" ");
                            buffer.Append (m.WindDirectionText);
                            if (m.WindDirectionDeg >= 0)
                                buffer.Append (" (" + m.WindDirectionDeg + "°)");
                            buffer.Append (" ");
                            buffer.Append (m.WindSpeed.ToString());
                            buffer.Append ("kts");
                            if (!double.IsNaN(m.WindGusts))
                                buffer.Append ("(" + m.WindGusts + ")");
                            buffer.Append (Environment.NewLine);
                            bNoMsgWrite = false;
                        }
                    } else {
                        if (oStationStored != null)
                            subKey.DeleteValue (m.StationId);
                    }
                }
            }
            // The key is closed before the action runs, since the action may show a modal dialog.
            subKey.Close();
            if (!bNoMsgWrite) {
                switch (configAction) {
                    case (int)AlarmAction.Quiet:
                        // Quiet shows a ten-second balloon with the full tooltip text kept in Tag.
                        // That text describes the windiest station, not the list of new alarms.
                        notifyIcon.ShowBalloonTip (10000, "WindAlarm", (notifyIcon.Tag != null) ? (string)notifyIcon.Tag : notifyIcon.Text, ToolTipIcon.Info);
                        break;
                    case (int)AlarmAction.MsgBox:
                        // OK in the alarm box restores the window. Abort starts an immediate
                        // system shutdown through shutdown.exe, with a comment naming the program.
                        DialogResult res = wAlarm.ShowDialog (this);
                        if (res == DialogResult.OK) {
                            ShowApplication();
                        }
                        if (res == DialogResult.Abort) {
                            System.Diagnostics.Process.Start ("shutdown.exe", "-s -t 00 " + "-c \"WindAlarm\"");
                        }
                        break;
                    case (int)AlarmAction.Sound:
                        // A configured WAV file is played if it exists. Otherwise the embedded
                        // default sound is used.
                        if (configSound != string.Empty && File.Exists(configSound))
                            PlayAudioFromFile(configSound);
                        else
                            PlayAudioFromRes (Assembly.GetExecutingAssembly(), "res.yippee.wav");
                        break;
                    case (int)AlarmAction.Restore:
                        ShowApplication();
                        break;
                    case (int)AlarmAction.Mail:
                        DictionaryEntry [] entToList = null;
                        DictionaryEntry [] entToCcList = null;
                        // Addresses are separated by ';' and each is passed as both name and
                        // address. With an empty setting, no mail is sent.
                        if (configMail.Length > 0) {
                            string [] mails = configMail.Split (';');
                            if (mails.Length > 0) {
                                entToList = new DictionaryEntry[mails.Length];
                                for (int i = 0; i < mails.Length; i++) {
                                    entToList [i] = new DictionaryEntry (mails.GetValue (i), mails.GetValue (i));
                                }
                            }
                        }
                        if (entToList != null) {
                            try {
                                // The subject carries the current time and the body carries the
                                // lines built above. A mail failure is reported in a message box
                                // and does not stop the refresh.
                                Shared.Tools.Mail.SendMailMapi.SendMail ("WindAlarm - " + DateTime.Now.ToString(), buffer.ToString(), entToList, entToCcList, false);
                            } catch (Shared.Tools.Mail.MapiException exc) {
                                MessageBox.Show (this, resStrings.GetString ("ERR_SENDMAIL") + Environment.NewLine + exc.Message, "WindAlarm", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the timer period for the next tick and shows the expected time in the status bar.
        /// Times are measured from the start of the next full minute, so at 10:17:42 that is
        /// 10:18:00.
        /// </summary>
        private void UpdateTimerInterval () {
            DateTime now = DateTime.Now;
            DateTime nextUpdate = new DateTime (now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).AddMinutes (1);
            DateTime firstExpired = nextUpdate;
            if (timerInterval > 0) {
                // A positive timerInterval is a fixed period in minutes, so 5 gives 300000 ms.
                timerUpdate.Interval = timerInterval * 60000;
            }
            else {
                if (configUpdateMode == (int)UpdateMode.Interval) {
                    // In Interval mode the next tick is configUpdateInterval minutes after the
                    // next full minute. A value of 10 at 10:17:42 gives 10:28:00, a period of
                    // about 10 min 18 s.
                    firstExpired = nextUpdate.AddMinutes (configUpdateInterval);
                } else {
                    // search first expirend weather data
                    foreach (WeatherCtrl w in panelWeather.Controls) {
                        Metar m = w.Tag as Metar;
                        if ((m != null) && (m.Valid)) {
                            // Auto mode looks for the oldest valid report in local time.
                            // firstExpired starts at the next full minute, so when no valid report
                            // is older, planning starts from there.
                            if (TimeZone.CurrentTimeZone.ToLocalTime (m.TimeMetar) < firstExpired) {
                                firstExpired = TimeZone.CurrentTimeZone.ToLocalTime (m.TimeMetar);
                            }
                        }
                    }
                    // That time is cut to the whole minute and the expiry age is added, so a
                    // report from 10:00 gives 10:25.
                    DateTime expiredMinute = new DateTime (firstExpired.Year, firstExpired.Month, firstExpired.Day, firstExpired.Hour, firstExpired.Minute, 0);
                    firstExpired = expiredMinute.AddMinutes (minutesToExpired);
                    // If that is already before the next full minute, the tick goes five minutes
                    // after the next full minute. For example, a 09:50 report gives 10:15, so at
                    // 10:17:42 the tick is set for 10:23.
                    if (firstExpired < nextUpdate) {
                        expiredMinute = new DateTime (nextUpdate.Year, nextUpdate.Month, nextUpdate.Day, nextUpdate.Hour, nextUpdate.Minute, 0);
                        firstExpired = expiredMinute.AddMinutes (5);
                    }
                }
                TimeSpan ts = firstExpired - DateTime.Now;
                // The period is the rounded number of milliseconds from now to the planned time.
                timerUpdate.Interval = Convert.ToInt32 (Math.Round (ts.TotalMilliseconds));
            }
            now = DateTime.Now;
            nextUpdate = now.AddMilliseconds (timerUpdate.Interval);
            // The shown time adds the actual period to now, so it matches when the timer will
            // fire.
            statusBarPanelNextUpdate.Text = resStrings.GetString("STATUS_NEXTUPDATE") + nextUpdate;
        }

        /// <summary>
        /// Clears initializing, so later tab switches and minimizing may refresh. It then refreshes
        /// all stations in Interval mode, or only expired ones in Auto mode. The timer is stopped
        /// during the refresh and restarted with the period from UpdateTimerInterval, so that
        /// period counts from the end of the refresh.
        /// </summary>
        private void timerUpdate_Tick(object sender, EventArgs e) {
            timerUpdate.Stop();
            initializing = false;
            RefreshWeatherCtrls (configUpdateMode == (int)UpdateMode.Interval ? RefreshWeatherMode.All : RefreshWeatherMode.Expired);
            UpdateTimerInterval();
            timerUpdate.Start();
        }

        /// <summary>
        /// Rebuilds the three-level area/country/station tree from stations.xml beside the
        /// executable. It checks the stations listed in configStations and expands their area and
        /// country. A missing file shows an error and ends the process.
        /// </summary>
        protected void FillTreeViewStations () {
            tvStations.Nodes.Clear();
            String st = Path.Combine(Application.StartupPath, "stations.xml");
            if (!File.Exists(st)) {
				MessageBox.Show (this, String.Format(resStrings.GetString("ERR_APPFILE_NOTFOUND"), "stations.xml") + Environment.NewLine + st, "WindAlarm", MessageBoxButtons.OK, MessageBoxIcon.Error);
				Environment.Exit (0);
				return;
			}
            XmlDocument xmldoc = new XmlDocument();
			xmldoc.Load (st);
            XmlElement xmle = xmldoc.DocumentElement;
            XmlNamespaceManager nsmgr = new XmlNamespaceManager (xmldoc.NameTable);
            // The prefix is bound to the root element's namespace, so the XPath queries match the
            // elements in whatever namespace the root element uses.
            nsmgr.AddNamespace ("windalarm", xmle.NamespaceURI);
            XmlNodeList xmlAreas = xmle.SelectNodes ("/windalarm:wasx/windalarm:area", nsmgr);
            int i = 0;
            foreach (XmlNode xmlArea in xmlAreas) {
                i++;
                XmlElement xmlAreaName = xmlArea ["name"];
                // Elements without a name get a numbered placeholder such as "Area 2", counted
                // within their parent.
                String sAreaName = "Area " + i.ToString();
                if ((xmlAreaName != null) && (xmlAreaName.InnerText != ""))
                    sAreaName = xmlAreaName.InnerText;
                TreeNode tAreaNode = new TreeNode (sAreaName);
                tvStations.Nodes.Add(tAreaNode);
                XmlNodeList xmlCountries = xmlArea.SelectNodes ("windalarm:country", nsmgr);
                int j = 0;
                foreach (XmlNode xmlCountry in xmlCountries) {
                    j++;
                    XmlElement xmlCountryName = xmlCountry ["name"];
                    String sCountryName = "Country " + j.ToString();
                    if ((xmlCountryName != null) && (xmlCountryName.InnerText != ""))
                        sCountryName = xmlCountryName.InnerText;
                    TreeNode tCountryNode = new TreeNode (sCountryName);
                    tAreaNode.Nodes.Add (tCountryNode);
                    XmlNodeList xmlStations = xmlCountry.SelectNodes ("windalarm:station", nsmgr);
                    int k = 0;
                    foreach (XmlNode xmlStation in xmlStations) {
                        k++;
                        XmlElement xmlStationName = xmlStation ["name"];
                        String sStationName = "Station " + k.ToString();
                        if ((xmlStationName != null) && (xmlStationName.InnerText != ""))
                            sStationName = xmlStationName.InnerText;
                        TreeNode tStationNode = new TreeNode (sStationName);
                        // The station's XML element is kept in Tag. AddWeatherCtrlForStation reads
                        // name, code, source and position from it, and tvStations_BeforeCheck
                        // allows checking only nodes with a Tag.
                        tStationNode.Tag = xmlStation;
                        tCountryNode.Nodes.Add (tStationNode);
                        XmlElement xmlStationCode = xmlStation ["code"];
                        if ((xmlStationCode != null) && (xmlStationCode.InnerText != "")) {
                            // Name holds the station code so Nodes.Find and
                            // RemoveWeatherCtrlForStation can match nodes to Metar station ids.
                            tStationNode.Name = xmlStationCode.InnerText;
                            if (configStations.Contains (xmlStationCode.InnerText)) {
                                tvStations.SetChecked (tStationNode, TriStateTreeView.CheckState.Checked);
                                tAreaNode.Expand();
                                tCountryNode.Expand();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only leaf nodes with a Tag, that is stations, can be checked. Area and country nodes
        /// refuse check changes.
        /// </summary>
        private void tvStations_BeforeCheck (object sender, TreeViewCancelEventArgs e) {
            e.Cancel = (e.Node.Nodes.Count > 0 || e.Node.Tag == null);
        }

        /// <summary>
        /// Keeps the weather panel in step with the tree after startup. Checking a station adds its
        /// control, and unchecking removes it.
        /// </summary>
        private void tvStations_AfterCheck (object sender, TreeViewEventArgs e) {
            if (!bIsLoaded)
	        return;
            if (e.Node.Tag is XmlNode) {
                if (this.tvStations.GetChecked (e.Node) == TriStateTreeView.CheckState.Checked)
                    AddWeatherCtrlForStation (e.Node);
                else
                    RemoveWeatherCtrlForStation (e.Node);
            }
        }

        /// <summary>
        /// Finds the next station node after the selected one, or after the first root node, whose
        /// text contains pattern, ignoring case, and brings it into view. The walk stops when it
        /// returns to the start node or runs out of nodes. An empty pattern or an empty tree does
        /// nothing.
        /// </summary>
        private void SearchStation (string pattern) {
            if (this.tvStations.Nodes.Count == 0)
                return;
            if (pattern == string.Empty)
                return;
            TreeNode searchNode = (this.tvStations.SelectedNode != null) ? this.tvStations.SelectedNode : this.tvStations.Nodes [0];
            TreeNode nextNode = this.tvStations.NextNodeInHierarchy(searchNode, false);
            while (nextNode != null && nextNode != searchNode) {
                if ((nextNode.Tag != null) && (nextNode.Text.ToLower().Contains(pattern.ToLower()))) {
                    tvStations.Focus();
                    tvStations.EnsureNodeIsExpandedAndVisible(nextNode);
                    return;
                }
                nextNode = this.tvStations.NextNodeInHierarchy(nextNode, true);
            }
            // The start node is tested only after the walk, so repeating a search from a match
            // moves on to the next match.
            if ((searchNode.Tag != null) && (searchNode.Text.ToLower().Contains(pattern.ToLower()))) {
                tvStations.Focus();
                tvStations.EnsureNodeIsExpandedAndVisible(searchNode);
                return;
            }
            MessageBox.Show (this, string.Format (this.resStrings.GetString ("MSG_SEARCH_NOT_FOUND"), pattern), "WindAlarm", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Manual refresh of every station. As in timerUpdate_Tick, the timer is stopped first and
        /// restarted with a newly computed period. initializing is cleared, so automatic refreshes
        /// on tab switch and minimize are enabled afterwards.
        /// </summary>
        private void btnRefresh_Click (object sender, EventArgs e) {
            timerUpdate.Stop();
            initializing = false;
            RefreshWeatherCtrls (RefreshWeatherMode.All);
            UpdateTimerInterval();
            timerUpdate.Start();            
        }

        /// <summary>
        /// Switching to the Wind tab fetches reports for stations without valid data, such as ones
        /// checked on the Stations tab, once the first tick has run.
        /// </summary>
        private void tabControl_SelectedIndexChanged (object sender, EventArgs e) {
            if ((tabControl.SelectedIndex == 0) && !initializing)
                RefreshWeatherCtrls (RefreshWeatherMode.New);
        }

        private void LeaveConfigControl (object sender, EventArgs e) {
            CheckConfigControlsForChangeAndSave();
        }

        /// <summary>
        /// All action radio buttons share this handler. The sound file and mail address fields are
        /// editable only while their action is selected.
        /// </summary>
        private void rbAlarmAction_CheckedChanged (object sender, EventArgs e) {
            edtWindAlarmSound.Enabled = rbAlarmActionSound.Checked;
            edtWindAlarmMail.Enabled = rbAlarmActionMail.Checked;
        }

        /// <summary>
        /// The interval field is editable only in Interval mode.
        /// </summary>
        private void rbUpdateMode_CheckedChanged (object sender, EventArgs e) {
            edtUpdateInterval.Enabled = rbUpdateInterval.Checked;
        }

        /// <summary>
        /// Asks before adding or removing the start-up shortcut. If the user says no, the box is
        /// flipped back, with bRestoreChkAutostart set so that flip does not ask again.
        /// </summary>
        private void chkAutostart_CheckedChanged (object sender, EventArgs e) {
            if (!bIsLoaded) return;
            if (bRestoreChkAutostart) return;
            if (chkAutostart.Checked) {
                if (MessageBox.Show(this, resStrings.GetString ("ADD_AUTOSTART"), "WindAlarm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                    AddAutoStart();
                }
                else {
                    bRestoreChkAutostart = true;
                    chkAutostart.Checked = !chkAutostart.Checked;
                    bRestoreChkAutostart = false;
                }
            } else {
                if (MessageBox.Show(this, resStrings.GetString ("DEL_AUTOSTART"), "WindAlarm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                    DelAutoStart();
                }
                else {
                    bRestoreChkAutostart = true;
                    chkAutostart.Checked = !chkAutostart.Checked;
                    bRestoreChkAutostart = false;
                }
            }
        }

        private void btnInfo_Click(object sender, EventArgs e) {
            FrmAbout oAbout = new FrmAbout();
            oAbout.ShowDialog(this);
        }

        /// <summary>
        /// Rebuilds the station list file from the server. This runs on the UI thread, which waits
        /// while all station reports download.
        /// </summary>
        private void btnReceiveStationList_Click(object sender, EventArgs e) {
            RequestWeatherNoaaGovStations();
        }
        /// <summary>
        /// Preselects the current folder with a trailing backslash. On OK it stores the choice and
        /// saves at once, which also points each control's history storage to the new folder.
        /// </summary>
        private void btnSelectStorage_Click(object sender, EventArgs e) {
            FolderBrowserDialog od = new FolderBrowserDialog();
            if (this.edtStorageDir.Text.Trim().Length > 0)
                od.SelectedPath = this.edtStorageDir.Text.EndsWith (@"\") ? this.edtStorageDir.Text : this.edtStorageDir.Text + @"\";
            if (od.ShowDialog() == DialogResult.OK) {
                this.edtStorageDir.Text = od.SelectedPath;
                CheckConfigControlsForChangeAndSave();
            }
        }

        /// <summary>
        /// Saves on each toggle after startup. During LoadConfig the change is ignored because
        /// bIsLoaded is still false.
        /// </summary>
        private void chkStoreData_CheckedChanged(object sender, EventArgs e) {
            if (!bIsLoaded) return;
            CheckConfigControlsForChangeAndSave();
        }

        private void edtStorageDir_Leave(object sender, EventArgs e) {
            CheckConfigControlsForChangeAndSave();
        }

        private void btnSearchStation_Click (object sender, EventArgs e) {
            SearchStation (this.edtSearchStation.Text);
        }

        /// <summary>
        /// Records a newly shown station in configStations and saves the config. Stations already
        /// listed, as at startup, cause no write.
        /// </summary>
        private void panelWeather_ControlAdded (object sender, ControlEventArgs e) {
            Metar m = e.Control.Tag as Metar;
            if (m != null) {
                if (!configStations.Contains (m.StationId)) {
                    configStations.Add (m.StationId, m.StationId);
                    SaveConfig();
                }
            }
        }

        /// <summary>
        /// Closes the gap by moving every control below the removed one up by its height. With
        /// height 40, removing the one at Y = 40 moves the control at Y = 80 to Y = 40. It then
        /// unchecks the station's tree node if exactly one node has that code, and removes the
        /// station from configStations with a save.
        /// </summary>
        private void panelWeather_ControlRemoved (object sender, ControlEventArgs e) {
            foreach (WeatherCtrl w in panelWeather.Controls) {
                if (w.Location.Y > e.Control.Location.Y)
                    w.Location = new Point (w.Location.X, w.Location.Y - e.Control.Height);
            }
            Metar m = e.Control.Tag as Metar;
            if (m != null) {
                // Find searches node Names across the whole tree, and FillTreeViewStations sets
                // those Names to station codes.
                TreeNode [] foundNodes = tvStations.Nodes.Find (m.StationId, true);
                if ((foundNodes != null) && (foundNodes.Length == 1)) {
                    if (tvStations.GetChecked (foundNodes [0]) == TriStateTreeView.CheckState.Checked)
                        tvStations.SetChecked (foundNodes [0], TriStateTreeView.CheckState.Unchecked);
                }
                if (configStations.Contains (m.StationId)) {
                    configStations.Remove (m.StationId);
                    SaveConfig();
                }
            }
        }
	}
}
