/*
 * Holds the main student window's controls and state, its start-up, and the code for its title
 * bar, menus, tray icon, status area and wait pop-up. The constructor reads the process command
 * line into uiData, loads resources and adds the player controls; MainForm_Load then runs
 * initLocals, sets up the tray icon, file watchers, player and file associations, centres the
 * window and opens any file given at start. Menus set item visibility and state each time they pop
 * up, from the feature mask, the connection and the player. Several methods re-post themselves to
 * the UI thread with BeginInvoke, and a close goes through only when IsExitPermitted allows it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CMCCommon;
using GUICommon.Enums;
using NCommon;
using PlayerControl;
using StudentApplication.Class;
using StudentApplication.Forms;

namespace StudentApplication
{
    public partial class MainForm : LockNotificationForm, Subtitle.PlayerInterface
    {
        #region Designer fields

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ContextMenu fileMenu;
        private System.Windows.Forms.ContextMenu toolsMenu;
        private System.Windows.Forms.ContextMenu helpMenu;
        private System.Windows.Forms.ContextMenu notifyIconContextMenu;
        private System.Windows.Forms.MenuItem menuItemNew;
        private System.Windows.Forms.MenuItem menuItemOpen;
        private System.Windows.Forms.MenuItem menuItemSave;
        private System.Windows.Forms.MenuItem menuItemAudioWizard;
        private System.Windows.Forms.MenuItem menuItemHelp;
        private System.Windows.Forms.MenuItem menuItemExit;
        private System.Windows.Forms.MenuItem menuItemAbout;
        private System.Windows.Forms.MenuItem menuItemReturnHomework;
        private System.Windows.Forms.MenuItem menuItemSaveAs;
        private System.Windows.Forms.MenuItem menuItemClearStudentTracks;
        private System.Windows.Forms.MenuItem menuItemFileSeparator;
        private System.Windows.Forms.MenuItem menuItemSettings;
        private System.Windows.Forms.MenuItem menuItemTrayShow;
        private System.Windows.Forms.MenuItem menuItemTrayExit;
        private System.Windows.Forms.MenuItem menuItemPersonalData;
        private System.Windows.Forms.MenuItem menuItemAudioLineIn;
        private System.Windows.Forms.MenuItem menuItemAdmin;
        private System.Windows.Forms.MenuItem menuItemAdminSettings;
        private System.Windows.Forms.MenuItem menuItemWhiteBoard;
        private System.Windows.Forms.MenuItem menuItemAdminLicense;
        private System.Windows.Forms.MenuItem menuItemOpenStream;
        private System.Windows.Forms.MenuItem menuItemTutorSelection;
        private System.Windows.Forms.MenuItem menuChangeServer;
        private System.Windows.Forms.MenuItem menuConnectTo;
        private System.Windows.Forms.MenuItem menuDisconnect;
        private System.Windows.Forms.MenuItem menuItemSoundSet;
        private System.Windows.Forms.MenuItem menuItemSubtitles;
        private System.Windows.Forms.MenuItem menuItemTTS;
        private System.Windows.Forms.MenuItem menuItemInstructions;
        private System.Windows.Forms.MenuItem menuItemRippingTool;
        private System.Windows.Forms.MenuItem menuItemOpenMMS;
        private System.Windows.Forms.MenuItem menuItemImportContent;
        private System.Windows.Forms.Label fileLabel;
        private System.Windows.Forms.Label toolsLabel;
        private System.Windows.Forms.Label helpLabel;
        private System.Windows.Forms.Label nameLabel;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private StatusAreaWindow StatusAreaWindow1;
        private System.Windows.Forms.Panel panelWindowTitle;
        private ButtonControl.Button closeButton;
        private ButtonControl.Button minimizeButton;
        private ButtonControl.Button buttonTrashFile;
        private System.Windows.Forms.PictureBox pictureTitleLogo;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.Timer errorTimer;
        private System.Windows.Forms.Timer timerStartup;
        private System.Windows.Forms.Timer timerTest;

        #endregion

        #region Fields

        /// <summary>
        /// WM_USER starts the range of private window messages, so WM_USER + 1 and WM_USER + 2
        /// below are messages of this program's own.
        /// </summary>
        private const int WM_USER = 0x400;
        private const int WM_COPYDATA = 0x4A;
        private const int MENU_TEXT_ICON_OFFSET = 17;
        private const int WM_MY_KILLAPPMESSAGE = WM_USER + 1;
        private const int WM_MY_SHOWAPPMESSAGE = WM_USER + 2;
        private const int IDDWDATA_OPENFILE = 1;
        private const string LOGFILES_FOLDER = "StudentLogs";
        /// <summary>
        /// The first pattern accepts a two-letter lowercase code with optional dash-separated
        /// letter parts, such as "en" or "en-US"; the second accepts only codes starting with "en"
        /// or "zh".
        /// </summary>
        private const string regEx_AllLanguages = "^[a-z]{2}(-[A-Za-z]+)*$";
        private const string regEx_Study1280Languages = "^(en|zh)(-[A-Za-z]+)*$";
        private const string defaultTranslationFile = "Student";

        private ResourceManager rm;
        private ConnectivityApi cApi;
        private UserInterfaceData uiData;
        private DataReader myDataReader;
        private RegistryReader.StudentConfiguration config;
        private string logIdPrefix;
        private StyleGuide styleGuide;
        private BitmapBmpLibraryControl.BitmapBmpControl bmpLibrary;
        private VisualPlayer.CVisualPlayer playerHandler;
        private PlayerUI playerUI;
        private Volumebar volumebar1;
        private ButtonArea ButtonAreaControl1;
        private Subtitle.Client SubtitleClient;
        private ScreenTransferWindow screenTransferWin;
        private SettingsControlWindow settingsControlWindow;
        private AdminSettingsWindow frmAdminSettings;
        private AboutWindowControl aboutWindowControl;
        private ContentWindow.ContentForm frmExercise;
        private MessageWindowControl frmTutorMessage;
        private MessageWindowControl frmStudentMessage;
        private HomeworkReturnWindow frmHomeworkReturnWindow;
        private QueryWindow frmQueryWindow;
        private QueryWindow frmLiteQueryWindow;
        private WaitEventWindow frmWaitPopup;
        private TutorSelectionWindow frmTutorSelectionWindow;
        private WantSaveWindow frmDoYouWantToSave;
        private WantSaveWindow frmDoYouWantToClearStudentTracks;
        private ProfileSelectionWindow frmWmaProfileSelection;
        private OpenStreamWindow frmOpenStreamWindow;
        private WhiteBoardWindow frmWhiteBoard;
        private GroupMessageWindow GroupMemberWindow;
        private BookmarkNameWindowControl BookmarkNameWindowControl;
        private Instructions frmInstructions;
        private InstructionsShow frmInstructionsShow;
        /// <summary>
        /// Open personal data windows, one per int key.
        /// </summary>
        private Dictionary<int, PersonalDataWindow> frmPersonaldataList = new Dictionary<int, PersonalDataWindow>();
        private Brand.Brand myBrand;
        private NotifyIcon notifyUpdateIcon;
        private FileSystemWatcher myFilesWatcher;
        private FileSystemWatcher sessionFilesWatcher;
        private FileStateManager sM = new FileStateManager();
        private StateManagerApi.StatusUI stsUI = new StateManagerApi.StatusUI();
        private PhoneControl.PhoneUI phoneUI = new PhoneControl.PhoneUI();
        private StateManagerApi.SessionActivity myActivity = new StateManagerApi.SessionActivity();
        private List<IPlayerAnnotation> subtitleAnnotationsList = new List<IPlayerAnnotation>();
        private MediaDriveCD AudioCD;
        private MediaDvdDrive videoDvd;
        /// <summary>
        /// Set by the /PRODUCT switch and left at 0 without one; settingsMenu_Popup compares it
        /// with the Solo mode.
        /// </summary>
        private int initialProgramIdentity;
        internal bool internal_IsTutorPlayer;
        private string actionLogFileName;
        private string componentLogFileName;
        private string errorLogFileName;
        private string eventLogFileName;
        private string m_UpdatePackageSourceFile = "";
        private string m_UpdatePackageDestinationFile = "";
        private string m_FileTransferTempSave;
        private string m_FileTransferCollectShare;
        private string m_FileCollectPathName;
        private CollectType m_CollectType;
        private bool m_CollectedPlayer;
        private bool m_CollectedPronounce;
        private bool m_CollectedScreen;
        private bool m_MultipleFilesToCollect;
        private Queue<string> m_FilesToCollect = new Queue<string>();
        private int m_iScreenTransferWindowHandle;
        private string aboutLicenseText = "";
        /// <summary>
        /// Lets the next close through; MainForm_Load sets it when initialisation fails, and
        /// closeButton_EventButton sets it before Close.
        /// </summary>
        private bool exitApproved;
        private bool baudioDeviceMessageBoxShowing;
        private bool bHandleHtmlAnnotationEvent;
        /// <summary>
        /// Product and classroom of the current classroom connection; a non-empty classroom is
        /// appended to the connected status text.
        /// </summary>
        private int classroomChange_ProductID = (int)ProductID.Student;
        private string classroomChange_Classroom = "";
        /// <summary>
        /// Never null: the constructor turns a null args into an empty array.
        /// </summary>
        private readonly string[] initialArguments;
        private string currentFileName;
        /// <summary>
        /// Cursor position minus window position at the left button press, used by form_MoveForm to
        /// keep the window under the cursor.
        /// </summary>
        private Point dragOffset;
        private bool dragging;

        public event Subtitle.AnnotationsUpdatedHandler OnAnnotationsUpdated;
        public event Subtitle.AnnotationListCompleteHandler OnAnnotationListComplete;

        /// <summary>
        /// A file can be opened unless a wait pop-up (open, save, transfer) is showing.
        /// </summary>
        internal bool CanOpenFile
        {
            get { return frmWaitPopup == null || !frmWaitPopup.Visible; }
        }

        #endregion

        #region Win32

        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        private static extern int SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Overload for WM_COPYDATA, whose lParam must point to a COPYDATASTRUCT; ref passes the
        /// struct's address.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        private static extern int SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        [DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, int desiredAccess, ref IntPtr tokenHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, int lParam);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll", EntryPoint = "GetWindowTextW", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(int hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", EntryPoint = "SetWindowTextW", CharSet = CharSet.Unicode)]
        private static extern bool SetWindowText(int hWnd, string lpString);

        [DllImport("user32.dll")]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        #endregion

        #region Constructor and start

        /// <summary>
        /// args are the non-flag arguments that StudentApplicationBase kept: a file to open at
        /// start. The switches are read from the process's own command line.
        /// </summary>
        public MainForm(string[] args)
        {
            // With null turned into an empty array, MainForm_Load can test Length without a null
            // check.
            initialArguments = args ?? new string[0];
            uiData = new UserInterfaceData();
            // uiData must exist before this call, because readCommandLine writes the switches into
            // it.
            readCommandLine(Environment.GetCommandLineArgs());
            rm = new ResourceManager("StudentApplication.Strings", typeof(MainForm).Assembly);
            styleGuide = new StyleGuide();
            InitializeComponent();
            // Must follow InitializeComponent, because it sizes the window from
            // panelWindowTitle.Width.
            initPlayerControls();
        }

        /// <summary>
        /// Applies the switches of fixedArgumentTable: /LOG, /POSTFIX=x, /UI, /CONNECTIONID=x and
        /// /PRODUCT=1200|TUTORPLAYER|LITE. No /PRODUCT switch is the networked classroom student.
        /// </summary>
        private void readCommandLine(string[] commandLine)
        {
            MainParameters mainParameters = new MainParameters();
            // Skip(1) passes over the first element, the program's own path. Later switches
            // overwrite earlier ones, so with /PRODUCT=LITE followed by /PRODUCT=1200 the class
            // program wins.
            foreach (string arg in commandLine.Skip(1))
            {
                switch (fixedArgument(arg))
                {
                    case ArgumentType.StartLogging: mainParameters.Logging = true; break;
                    case ArgumentType.KillExistingInstance: mainParameters.KillInstance = true; break;
                    case ArgumentType.Postfix: mainParameters.Postfix = getArgumentValue(arg); break;
                    case ArgumentType.ReplaceInstance: mainParameters.ReplaceInstance = true; break;
                    case ArgumentType.ShowUI: mainParameters.ShowUI = true; break;
                    case ArgumentType.Product1200: initialProgramIdentity = (int)StudentProgramMode.ClassProgram; break;
                    case ArgumentType.ProductTutorPlayer: initialProgramIdentity = 95; break;
                    case ArgumentType.ProductLite: initialProgramIdentity = (int)StudentProgramMode.SoloProgram; break;
                    case ArgumentType.ConnectionID: mainParameters.ConnectionID = getArgumentValue(arg); break;
                }
            }
            Logger.LoggerClient.Log.LogInformation("Student_main", "Command line switches: " + mainParameters.ToString());
            uiData.LogWriting = mainParameters.Logging;
            uiData.Postfix = mainParameters.Postfix;
            uiData.ConnectionID = mainParameters.ConnectionID;
            uiData.ShowUIAtStart = mainParameters.ShowUI;
            // Only the Solo switch changes ProductID; the class-program and tutor-player switches
            // change only initialProgramIdentity.
            if (initialProgramIdentity == (int)StudentProgramMode.SoloProgram)
            {
                uiData.ProductID = ProductID.Solo;
            }
        }

        /// <summary>
        /// The player control, the volume bar and the button area sit between the title bar and
        /// the status area.
        /// </summary>
        private void initPlayerControls()
        {
            // The client width follows the title panel; the height of 285 holds the player at y 36
            // to 228 and the volume bar and button area at y 240 to 270.
            ClientSize = new Size(panelWindowTitle.Width, 285);
            playerUI = new PlayerUI();
            playerUI.Location = new Point(10, 36);
            playerUI.Size = new Size(535, 192);
            playerUI.EventPlayer += playerUI_EventPlayer;
            volumebar1 = new Volumebar();
            volumebar1.Location = new Point(190, 240);
            volumebar1.Size = new Size(180, 30);
            ButtonAreaControl1 = new ButtonArea();
            // The button area spans x 390 to 545, ending at the same right edge as the player (10
            // + 535).
            ButtonAreaControl1.Location = new Point(390, 240);
            ButtonAreaControl1.Size = new Size(155, 30);
            Controls.Add(playerUI);
            Controls.Add(volumebar1);
            Controls.Add(ButtonAreaControl1);
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            Logger.LoggerClient.Log.LogInformation("Student_main", "MainForm_Load");
            // On failure, exitApproved lets the close pass MainForm_FormClosing, and Close is
            // posted with BeginInvoke so it runs after Load returns rather than from inside it.
            if (!initLocals())
            {
                Logger.LoggerClient.Log.LogError("Student_main", "Initialisation failed, the program ends.");
                exitApproved = true;
                BeginInvoke(new MethodInvoker(Close));
                return;
            }
            loadNotifyIcon();
            loadNotifyIconText();
            loadFilesWatchers();
            initializePlayer();
            updateMixerView();
            uiData.AudioGraphShowing = readAudioGraphState();
            SetMFFAssociation();
            SetSTXTAssociation();
            Thread windowsNamerThread = new Thread(WindowsNamerThread);
            // As a background thread it does not keep the process alive once the window has
            // closed.
            windowsNamerThread.IsBackground = true;
            windowsNamerThread.Start();

            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // Centres on the primary working area; with a working area 1920 wide from x 0 and a
            // window 600 wide, X is (1920 - 600) / 2 = 660.
            Location = new Point(area.Left + (area.Width - Width) / 2, area.Top + (area.Height - Height) / 2);
            if (!uiData.ShowUIAtStart)
            {
                // Posted rather than called, so the hide comes after the window's first show
                // instead of being undone by it.
                BeginInvoke(new MethodInvoker(() => toggleHidden(true, false)));
            }
            if (initialArguments.Length > 0)
            {
                // The kept arguments are joined with spaces, so a path split at its space, such as
                // C:\My and File.mff, becomes C:\My File.mff again.
                LoadFile(string.Join(" ", initialArguments));
            }
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A refused close is cancelled and the window goes to the tray instead, so the program
            // keeps running.
            if (!IsExitPermitted(e.CloseReason))
            {
                Logger.LoggerClient.Log.LogInformation("Student_main", "Exit refused: " + e.CloseReason);
                e.Cancel = true;
                toggleHidden(true, false);
                return;
            }
            Logger.LoggerClient.Log.LogInformation("Student_main", "Closing: " + e.CloseReason);
            // Watchers stop and the connection closes only on a permitted exit; cApi is
            // null-checked because Load can end before it is set.
            unLoadFilesWatchers();
            if (cApi != null)
            {
                cApi.Close();
            }
            notifyIcon1.Visible = false;
        }

        #endregion

        #region Texts, images and features

        private void loadPopUpWindowTexts(PopUpWindowTypes type)
        {
            loadPopUpWindowTexts(type, null);
        }

        private void loadComponentImages()
        {
            BackColor = styleGuide.GetPropertyColor(StyleGuideType.MainBackgroundColor);
            panelWindowTitle.BackColor = styleGuide.GetPropertyColor(StyleGuideType.MainTitleBackgroundColor);
            playerUI.BackColor = styleGuide.GetPropertyColor(StyleGuideType.MainPlayerBackgroundColor);
            pictureTitleLogo.Image = bmpLibrary.GetImage(BitmapBmpLibraryControl.BitmapLibrary.TitleLogo);
            closeButton.Image = bmpLibrary.GetImage(BitmapBmpLibraryControl.BitmapLibrary.CloseButton);
            minimizeButton.Image = bmpLibrary.GetImage(BitmapBmpLibraryControl.BitmapLibrary.MinimizeButton);
        }

        private void loadTranslationTexts()
        {
            fileLabel.Text = rm.GetString("menuFile");
            toolsLabel.Text = rm.GetString("menuTools");
            helpLabel.Text = rm.GetString("menuHelp");
            // The texts changed the label widths: move the labels along the chain again.
            toolsLabel.Location = new Point(fileLabel.Right, fileLabel.Top);
            // Each label starts at the right edge of the one before it, at the File label's top.
            helpLabel.Location = new Point(toolsLabel.Right, fileLabel.Top);
            menuItemNew.Text = rm.GetString("menuNew");
            menuItemOpen.Text = rm.GetString("menuOpen");
            menuItemOpenStream.Text = rm.GetString("menuOpenStream");
            menuItemSave.Text = rm.GetString("menuSave");
            menuItemSaveAs.Text = rm.GetString("menuSaveAs");
            menuItemReturnHomework.Text = rm.GetString("menuReturnHomework");
            menuItemClearStudentTracks.Text = rm.GetString("menuClearStudentTracks");
            menuItemExit.Text = rm.GetString("menuExit");
            menuItemTutorSelection.Text = rm.GetString("menuTutorSelection");
            menuItemAudioWizard.Text = rm.GetString("menuAudioWizard");
            menuItemSettings.Text = rm.GetString("menuSettings");
            menuItemPersonalData.Text = rm.GetString("menuPersonalData");
            menuItemHelp.Text = rm.GetString("menuHelpItem");
            menuItemAbout.Text = rm.GetString("menuAbout");
            menuItemTrayShow.Text = rm.GetString("menuShow");
            menuItemTrayExit.Text = rm.GetString("menuExit");
            updatePlayerTexts(playerControlType.Speak);
            updatePlayerTexts(playerControlType.Record);
            // The status is set last, so it too uses the newly loaded texts.
            setStatusConnectedDisconnected();
        }

        private bool InThisModule(moduleFeatureTypes feature)
        {
            // True when the feature's mask from FeatureMapTable shares a bit with FeatureSystem; a
            // mask of 0x4 with FeatureSystem 0x6 gives 0x4, so the feature is in.
            return (uiData.FeatureSystem & uiData.FeatureMapTable[(int)feature]) != 0;
        }

        /// <summary>
        /// Shows the parts of the window that the module's features allow.
        /// </summary>
        private void featureLaunch(long features)
        {
            // The features value is only logged in hexadecimal; both stream items follow the
            // openStream feature.
            Logger.LoggerClient.Log.LogInformation("Student_main", "featureLaunch " + features.ToString("X"));
            menuItemOpenMMS.Visible = InThisModule(moduleFeatureTypes.openStream);
            menuItemOpenStream.Visible = InThisModule(moduleFeatureTypes.openStream);
        }

        private static bool stringToBoolean(string value)
        {
            // Null counts as false; case and surrounding spaces are ignored, so " Yes " is true
            // and "on" is false.
            value = (value ?? "").Trim().ToLowerInvariant();
            return value == "true" || value == "1" || value == "yes";
        }

        private string GetLocalizedString(string key, string defaultValue)
        {
            // ResourceManager.GetString returns null for a missing key, which selects
            // defaultValue.
            return rm.GetString(key) ?? defaultValue;
        }

        /// <summary>
        /// An icon embedded in the program under its resource name.
        /// </summary>
        private Stream GetObfuscatedResource(string name)
        {
            // Looks the resource up as "StudentApplication." plus name; GetManifestResourceStream
            // returns null when no resource has that name.
            return typeof(MainForm).Assembly.GetManifestResourceStream("StudentApplication." + name);
        }

        private string GetCorridorName()
        {
            return config.GetDefaultEntry(RegistryReader.StudentRegistryEntry.Context);
        }

        private string GetProductCode(ProductID productID)
        {
            // Solo and StudentSolo share the Solo code; every other product, Student included,
            // gets the classroom code.
            switch (productID)
            {
                case ProductID.Tutor: return Win32Security.ProductCodes.CONTENT_TUTOR;
                case ProductID.Solo:
                case ProductID.StudentSolo: return Win32Security.ProductCodes.CONTENT_SOLO;
                default: return Win32Security.ProductCodes.CONTENT_CLASSROOM;
            }
        }

        private string GetProductNameWithoutVersion()
        {
            return Brand.Brand.ApplicationName;
        }

        private string GetProductVersion()
        {
            return Application.ProductVersion;
        }

        private bool IsSoloActivated()
        {
            // Counts as activated when UpdateMyLicenses returns at least one entry for the Solo
            // code.
            return DRM.LicenseHelper.UpdateMyLicenses(new string[] { Win32Security.ProductCodes.CONTENT_SOLO }).Length > 0;
        }

        /// <summary>
        /// A Solo program without a Solo licence asks for activation; a refused activation ends
        /// the start.
        /// </summary>
        private bool SoloActivationCheck()
        {
            if (IsSoloActivated())
            {
                return true;
            }
            if (DRM.LicenseHelper.Activate(Win32Security.ProductCodes.CONTENT_SOLO))
            {
                return true;
            }
            Logger.LoggerClient.Log.LogError("Student_main", rm.GetString("activationRefused"));
            return false;
        }

        private void updateProductNameIn(PNProperty property)
        {
            // Name and version are joined by one space and used for both targets.
            string name = GetProductNameWithoutVersion() + " " + GetProductVersion();
            switch (property)
            {
                case PNProperty.AboutDialogProgramNameText:
                    if (aboutWindowControl != null)
                        aboutWindowControl.SetPropertyText(AboutWindowControlType.TitleText, name);
                    break;
                case PNProperty.NotifyIconText:
                    // The tray text is cut to at most 63 characters, so a 70-character name keeps
                    // only its first 63.
                    notifyIcon1.Text = name.Length > 63 ? name.Substring(0, 63) : name;
                    break;
            }
        }

        private void updateModuleNameIn(MNProperty property)
        {
            if (property == MNProperty.AboutDialogModuleNames && aboutWindowControl != null)
            {
                // The lite status text follows on a new line unless this is the plain Student
                // product and not the tutor player.
                aboutWindowControl.SetPropertyText(AboutWindowControlType.AboutText, rm.GetString("aboutWinText") + (uiData.ProductID == ProductID.Student && !IsTutorPlayer() ? "" : "\n" + GetLiteTypeStatusText()));
            }
        }

        #endregion

        #region Wait pop-up

        private void showWaitPopup(waitPopupType type)
        {
            // Calls from other threads are posted to the UI thread, which owns the pop-up.
            if (InvokeRequired)
            {
                BeginInvoke(new delegateShowWaitPopup(showWaitPopup), type);
                return;
            }
            // A pop-up that was closed has been disposed, so a new one is made; as an owned window
            // it stays above the main window.
            if (frmWaitPopup == null || frmWaitPopup.IsDisposed)
            {
                frmWaitPopup = new WaitEventWindow();
                frmWaitPopup.Owner = this;
            }
            switch (type)
            {
                // None leaves the pop-up created but neither moved nor shown.
                case waitPopupType.None:
                    return;
                case waitPopupType.Open:
                    loadPopUpWindowTexts(PopUpWindowTypes.WaitOpeningPopup);
                    break;
                case waitPopupType.Save:
                    loadPopUpWindowTexts(PopUpWindowTypes.WaitSavingPopup);
                    break;
                case waitPopupType.LoadSubtitle:
                    loadPopUpWindowTexts(PopUpWindowTypes.WaitSubtitleLoadPopup);
                    break;
            }
            // Centres the pop-up on the main window: a main window at X 100 and 600 wide with a
            // pop-up 260 wide gives X = 100 + (600 - 260) / 2 = 270.
            frmWaitPopup.Location = new Point(Location.X + (Width - frmWaitPopup.Width) / 2, Location.Y + (Height - frmWaitPopup.Height) / 2);
            frmWaitPopup.Show();
        }

        private void InvokeHideWaitPopup()
        {
            if (InvokeRequired)
            {
                // Posts itself to the UI thread when needed; a pop-up never created is left alone.
                BeginInvoke(new MethodInvoker(InvokeHideWaitPopup));
                return;
            }
            if (frmWaitPopup != null)
            {
                frmWaitPopup.Hide();
            }
        }

        private void OpeningPopupRemove()
        {
            InvokeHideWaitPopup();
        }

        #endregion

        #region Window state, status and errors

        /// <summary>
        /// Hides the window to the tray, or shows and restores it.
        /// </summary>
        private void toggleHidden(bool hide, bool activate)
        {
            if (hide)
            {
                Hide();
                return;
            }
            Show();
            // Show alone leaves a minimised window minimised, so it is restored here.
            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
            }
            if (activate)
            {
                // Only a request with activate takes the focus and moves the window to the front.
                Activate();
                BringToFront();
            }
        }

        private void setStatusConnectedDisconnected()
        {
            if (InvokeRequired)
            {
                // Control updates must run on the UI thread, so calls from other threads are
                // posted there.
                BeginInvoke(new MethodInvoker(setStatusConnectedDisconnected));
                return;
            }
            bool connected = cApi != null && cApi.IsConnected;
            string status = rm.GetString(connected ? "statusConnected" : "statusDisconnected");
            // The classroom name is added only when connected and non-empty.
            if (connected && classroomChange_Classroom.Length > 0)
            {
                status += ": " + classroomChange_Classroom;
            }
            StatusAreaWindow1.StatusText = status;
            // Call and chat buttons are enabled and disabled together with the connection.
            ButtonAreaControl1.SetCommand(connected ? ControlAreaCommand.EnableCallButton : ControlAreaCommand.DisableCallButton);
            ButtonAreaControl1.SetCommand(connected ? ControlAreaCommand.EnableChatButton : ControlAreaCommand.DisableChatButton);
        }

        /// <summary>
        /// Logs the error and shows it in the status area until errorTimer clears it.
        /// </summary>
        private void errorFound(ErrorType type, object data)
        {
            if (InvokeRequired)
            {
                // Posted with both arguments so the control updates run on the UI thread.
                BeginInvoke(new Action<ErrorType, object>(errorFound), type, data);
                return;
            }
            string text;
            switch (type)
            {
                case ErrorType.SelectRecordingDevice: text = rm.GetString("errorSelectRecordingDevice"); break;
                case ErrorType.RegistryEntryLocalMachine: text = rm.GetString("errorRegistry"); break;
                case ErrorType.PlayerSetPosition: text = rm.GetString("errorPlayerPosition"); break;
                // Any type not listed falls back to the screen-view text.
                default: text = rm.GetString("errorScreenView"); break;
            }
            Logger.LoggerClient.Log.LogError(logIdPrefix + "_error", "errorFound " + type + ": " + text);
            showStatusText(text);
        }

        /// <summary>
        /// Shows a text in the status area for five seconds; errorTimer_Tick clears it.
        /// </summary>
        private void showStatusText(string text)
        {
            // A newer text replaces whatever the status area shows.
            StatusAreaWindow1.ErrorText = text;
            errorTimer.Interval = 5000;
            errorTimer.Enabled = true;
        }

        private void errorTimer_Tick(object sender, EventArgs e)
        {
            // The timer acts once: its first tick stops it and clears the text.
            errorTimer.Enabled = false;
            StatusAreaWindow1.ErrorText = "";
        }

        private void flashWindow(IntPtr hwnd, int count)
        {
            FLASHWINFO info = new FLASHWINFO();
            // cbSize must hold the struct's size for FlashWindowEx to read it.
            info.cbSize = Marshal.SizeOf(typeof(FLASHWINFO));
            info.hwnd = hwnd;
            info.dwFlags = 3;
            info.uCount = count;
            try
            {
                FlashWindowEx(ref info);
            }
            catch (Exception e)
            {
                Logger.LoggerClient.Log.LogWarning("Student_main", "flashWindow: " + e.Message);
            }
        }

        private void ShowScreenTransferWindow()
        {
            screenTransferScreenShow();
            // timerTest starts only after the screen transfer window has been shown.
            timerTest.Enabled = true;
        }

        private void ShowUpdateRequest()
        {
            notifyIcon1.BalloonTipTitle = Text;
            notifyIcon1.BalloonTipText = rm.GetString("notifyNewVersion");
            // The balloon is asked for with a 30000 millisecond timeout and uses the window title
            // as its heading.
            notifyIcon1.ShowBalloonTip(30000);
        }

        private void SetExerciseStudentName()
        {
            if (frmExercise != null && !frmExercise.IsDisposed && nameLabel.Text.Length > 0)
            {
                // Keeps the part after the last " - " and puts the student name in front: a title
                // "X - Lesson 3" with name "Y" becomes "Y - Lesson 3"; a title with no " - " keeps
                // its whole text after the name.
                frmExercise.Text = nameLabel.Text + " - " + frmExercise.Text.Split(new[] { " - " }, StringSplitOptions.None).Last();
            }
        }

        private void adminSettingsPlaybackVolumeCallback(int volume)
        {
            // The volume may be reported while no admin window is open; then nothing happens.
            if (frmAdminSettings != null && !frmAdminSettings.IsDisposed)
            {
                frmAdminSettings.SetPlaybackVolume(volume);
            }
        }

        #endregion

        #region Title bar, labels and menus

        private void form_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                dragging = true;
                // With the cursor at (300, 200) and the window at (250, 180), the offset is (50,
                // 20); a cursor move to (400, 260) then puts the window at (350, 240).
                dragOffset = new Point(Cursor.Position.X - Location.X, Cursor.Position.Y - Location.Y);
            }
        }

        private void form_MoveForm(object sender, MouseEventArgs e)
        {
            if (dragging)
            {
                Location = new Point(Cursor.Position.X - dragOffset.X, Cursor.Position.Y - dragOffset.Y);
            }
        }

        private void form_MouseUp(object sender, MouseEventArgs e)
        {
            dragging = false;
        }

        /// <summary>
        /// A right click on the logo opens the administrator settings for an admin user.
        /// </summary>
        private void hiddenMenu_Click(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
            {
                return;
            }
            adminSettingsWindowShow();
        }

        private void adminSettingsWindowShow()
        {
            // Only admin users get the window; without config nothing happens.
            if (config == null || !config.AdminUser)
            {
                return;
            }
            frmAdminSettings = new AdminSettingsWindow();
            if (!string.IsNullOrEmpty(uiData.Postfix))
                frmAdminSettings.RegistryPath = Brand.Brand.RegistryFullPath.Replace("\\Student\\", "\\Student_" + uiData.Postfix + "\\");
            loadPopUpWindowTexts(PopUpWindowTypes.AdminSettings);
            frmAdminSettings.Associate = Convert.ToBoolean(myDataReader.Get(DataReader.ReaderDataType.StartupFileAssociate));
            frmAdminSettings.TutorSelection = readTutorSelection();
            updateMixerView();
            if (frmAdminSettings.ShowDialog(this) == DialogResult.OK)
            {
                writeTutorSelection(frmAdminSettings.TutorSelection);
                writeFileAssociate(frmAdminSettings.Associate);
                makeFileAssociations(frmAdminSettings.Associate);
            }
            // Disposed and cleared, so adminSettingsPlaybackVolumeCallback finds no window
            // afterwards.
            frmAdminSettings.Dispose();
            frmAdminSettings = null;
        }

        private void closeButton_EventButton(object sender, EventArgs e)
        {
            // exitApproved is set to the opposite of readExitFake; Close then raises FormClosing,
            // where IsExitPermitted decides.
            exitApproved = !readExitFake();
            Close();
        }

        private void minimizeButton_EventButton(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Minimized;
        }

        private void menuLabel_MouseEnter(object sender, EventArgs e)
        {
            Label label = (Label)sender;
            // Hover colors; MouseLeave puts back the normal label colors.
            label.BackColor = styleGuide.GetPropertyColor(StyleGuideType.ButtonYellowBackgroundColor);
            label.ForeColor = styleGuide.GetPropertyColor(StyleGuideType.TextGreenForegroundColor);
        }

        private void menuLabel_MouseLeave(object sender, EventArgs e)
        {
            Label label = (Label)sender;
            label.BackColor = styleGuide.GetPropertyColor(StyleGuideType.FileLabelBackgroundColor);
            label.ForeColor = styleGuide.GetPropertyColor(StyleGuideType.TextBlackForegroundColor);
        }

        private void fileLabel_MouseDown(object sender, MouseEventArgs e)
        {
            // Each menu opens directly below its label, at an offset of the label's height.
            fileMenu.Show(fileLabel, new Point(0, fileLabel.Height));
        }

        private void toolsLabel_MouseDown(object sender, MouseEventArgs e)
        {
            toolsMenu.Show(toolsLabel, new Point(0, toolsLabel.Height));
        }

        private void helpLabel_MouseDown(object sender, MouseEventArgs e)
        {
            helpMenu.Show(helpLabel, new Point(0, helpLabel.Height));
        }

        private void fileMenu_Popup(object sender, EventArgs e)
        {
            // Recomputed on every opening, so the items follow the current player and connection.
            PlayerEngine.MediaPlayer player = cApi != null ? cApi.GetPlayerInterface() : null;
            bool connected = cApi != null && cApi.IsConnected;
            menuItemSave.Visible = menuItemSaveAs.Visible = InThisModule(moduleFeatureTypes.save);
            // Save needs a player whose length is above zero.
            menuItemSave.Enabled = menuItemSaveAs.Enabled = player != null && player.Length > 0;
            menuItemOpenStream.Visible = menuItemOpenMMS.Visible = InThisModule(moduleFeatureTypes.openStream);
            menuItemReturnHomework.Enabled = connected;
            // Clearing is offered only when the player has a student track.
            menuItemClearStudentTracks.Enabled = player != null && player.HasStudentTrack;
        }

        private void settingsMenu_Popup(object sender, EventArgs e)
        {
            bool connected = cApi != null && cApi.IsConnected;
            // Classroom items show for every program but Solo, and for Solo only in lite
            // connection mode.
            bool classroom = initialProgramIdentity != (int)StudentProgramMode.SoloProgram || uiData.LiteConnectionModeEnabled;
            menuItemTutorSelection.Enabled = connected && readTutorSelection();
            menuItemWhiteBoard.Visible = InThisModule(moduleFeatureTypes.whiteBoard);
            menuItemAdmin.Visible = config != null && config.AdminUser;
            menuChangeServer.Visible = classroom;
            // Connect and Disconnect exclude each other: in classroom mode exactly one of them
            // shows.
            menuConnectTo.Visible = classroom && !connected;
            menuDisconnect.Visible = classroom && connected;
            menuItemSubtitles.Visible = InThisModule(moduleFeatureTypes.modeSubtitlesVisible);
            menuItemTTS.Visible = InThisModule(moduleFeatureTypes.TextToSpeech);
            menuItemImportContent.Visible = InThisModule(moduleFeatureTypes.ImportContent);
        }

        private void helpMenu_Popup(object sender, EventArgs e)
        {
            // About stays disabled while an About window exists.
            menuItemAbout.Enabled = aboutWindowControl == null;
        }

        private void notifyIconContextMenu_Popup(object sender, EventArgs e)
        {
            // Show is offered only when the window is hidden or minimised.
            menuItemTrayShow.Enabled = !Visible || WindowState == FormWindowState.Minimized;
        }

        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Ctrl combinations count, mapped to the File items: Ctrl+N, Ctrl+O and Ctrl+S.
            if (!e.Control)
                return;
            switch (e.KeyCode)
            {
                case Keys.N: menuItemNew_Click(sender, e); break;
                case Keys.O: menuItemOpen_Click(sender, e); break;
                case Keys.S: menuItemSave_Click(sender, e); break;
            }
        }

        private void MainForm_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            // Handled stops the help request from going on to the parent controls.
            hlpevent.Handled = true;
            menuItemHelp_Click(sender, hlpevent);
        }

        #endregion

        #region Tray icon

        private void notifyIcon1_DoubleClick(object sender, EventArgs e)
        {
            toggleHidden(false, true);
        }

        private void notifyIcon1_BalloonTipClicked(object sender, EventArgs e)
        {
            toggleHidden(false, true);
            // Without a downloaded update package, a balloon click instead tries Solo activation
            // and logs the result.
            if (m_UpdatePackageDestinationFile.Length == 0)
            {
                Logger.LoggerClient.Log.LogInformation("Student_main", "Binding unbound tokens: " + DRM.LicenseHelper.Activate(Win32Security.ProductCodes.CONTENT_SOLO));
            }
        }

        private void notifyIcon1_Click(object sender, EventArgs e)
        {
            // Starts the update only if its path is set and the file still exists; UseShellExecute
            // lets the shell decide how to open it.
            if (m_UpdatePackageDestinationFile.Length == 0 || !File.Exists(m_UpdatePackageDestinationFile))
                return;
            Logger.LoggerClient.Log.LogInformation("Student_main", "Starting update " + m_UpdatePackageDestinationFile);
            Process.Start(new ProcessStartInfo(m_UpdatePackageDestinationFile) { UseShellExecute = true });
        }

        private void menuItemTrayShow_Click(object sender, EventArgs e)
        {
            toggleHidden(false, true);
        }

        private void menuItemTrayExit_Click(object sender, EventArgs e)
        {
            // Tray Exit takes the same path as Exit in the File menu.
            menuItemExit_Click(sender, e);
        }

        #endregion
    }
}
