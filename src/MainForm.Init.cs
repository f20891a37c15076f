/*
 * Brings up the student main form and wires it to the connectivity layer. initLocals runs the
 * startup steps in a fixed order: window title and log paths, player, brand, configuration,
 * activation checks, UI components, control callbacks, connectivity, then licensing. It returns
 * false when configuration or activation fails so startup can stop. The cApi object created in
 * initConnectivity is shared state that content keys, mixer reinitialisation and connection
 * opening all use, so it must exist before them. Sound device wizard exits, mixer device events
 * and update-transfer events from cApi are marshalled to the UI thread, where they reinitialise
 * audio or change the tray icons.
 */
using System;
using System.Management;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Resources;
using System.Xml;
using System.ServiceModel;

using Microsoft.Win32;


using CMCCommon;

using Win32Security;

using GUICommon;
using GUICommon.Enums;
using NCommon;
using System.Globalization;

using Brand;
using StudentApplication.Forms;

using StudentApplication.Class;
using BitmapBmpLibraryControl;
using CMCCommon;


namespace StudentApplication
{
    public partial class MainForm : LockNotificationForm, Subtitle.PlayerInterface
    {
        #region init, open and close methods

        /// <summary>
        /// Raised on a worker thread when the wizard process exits, so it re-posts itself to the UI
        /// thread with the same sender and arguments. Audio is reinitialised only when the wizard's
        /// exit code equals the saved code; any other code is logged and ignored.
        /// </summary>
        private void SoundDeviceWizard_Exited(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EventHandler(SoundDeviceWizard_Exited), new object[] { sender, e });
                return;
            }
            // Exit code that the wizard returns after saving settings; any other value means
            // nothing changed.
            const int SoundDeviceWizard_ExitCodeOnSaved = 100;
            try
            {
                if (((Process)sender).ExitCode != SoundDeviceWizard_ExitCodeOnSaved)
                {
                    Logger.LoggerClient.Log.LogInformation("Student_main", "Sound settings were not modified.");
                    return;
                }
            }
            catch (InvalidCastException ex)
            {
                // A sender that is not a Process is logged, and execution then falls through to
                // the reinitialisation below rather than returning.
                Logger.LoggerClient.Log.LogError(logIdPrefix + "_error", ex.ToString());
            }
            UpdateSoundDeviceWithSaveNotification();
        }

        /// <summary>
        /// Shared by the wizard exit handler and the mixer device event. It reinitialises the
        /// mixer, then the player devices, then asks cApi to verify the devices through
        /// audioVerifyAudioDevicesCallback. While the sequence runs, baudioDeviceMessageBoxShowing
        /// is true, so a nested call made during it is skipped.
        /// </summary>
        private void UpdateSoundDeviceWithSaveNotification()
        {
            if (this.InvokeRequired)
            {
                // The delegate takes no arguments, so BeginInvoke is called without an argument
                // array.
                this.BeginInvoke(new delegateUpdateSoundDeviceWithSaveNotification(UpdateSoundDeviceWithSaveNotification));
                return;
            }

            try
            {
                if (baudioDeviceMessageBoxShowing == false)
                {
                    baudioDeviceMessageBoxShowing = true;
                    Logger.LoggerClient.Log.LogInformation("Student_main", "Re-initializing mixer...");
                    // The mixer name is built the same way as in initConnectivity: the stored
                    // postfix followed by uiData.Postfix.
                    cApi.InitMixer(readPostfix() + uiData.Postfix);
                    cApi.PlayerReinitDevices(null);
                    cApi.VerifyAudioDevices(audioVerifyAudioDevicesCallback);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, not the stack trace.
                Logger.LoggerClient.Log.LogError("Student_main", "Re-initializing mixer caused exception: " + ex.Message);
            }
            finally
            {
                // Cleared in finally so that an exception in the sequence does not block later
                // device events.
                baudioDeviceMessageBoxShowing = false;
            }
        }


        /// <summary>
        /// Starts the wizard from the application's base directory and passes /fromstudent as its
        /// argument. The working directory is set to the same folder.
        /// </summary>
        private void menuItemSoundSet_Click(object sender, System.EventArgs e)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory + "SoundDeviceWizard.exe");
                info.Arguments = "/fromstudent";
                info.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                Process p = Process.Start(info);
                // Exited is raised only when EnableRaisingEvents is true, so this must be set for
                // SoundDeviceWizard_Exited to run.
                p.EnableRaisingEvents = true;
                p.Exited += new EventHandler(SoundDeviceWizard_Exited);
            }
            catch (Exception ex)
            {
                Logger.LoggerClient.Log.LogError("Student_main", "Exception: " + ex.ToString());
            }
        }


        /// <summary>
        /// Step order matters here. The title is set first because logIdPrefix and the log file
        /// names come from it. playerHandler is created before its interface is assigned from cApi.
        /// cApi is created in initConnectivity before UpdateContentKeys uses it. Returns false only
        /// when configuration or solo activation fails.
        /// </summary>
        private bool initLocals()
        {
            initAppName();
            // logIdPrefix becomes the window title. It is used as the prefix of log ids such as
            // "_action" and "_error", and it is passed to cApi and the readers.
            logIdPrefix = this.Text;
            // Each path is inside the system log folder. The file name comes from
            // Logger.Common.GetDayLogFileName, using the user name, the current process's session
            // id and the prefix plus a suffix.
            actionLogFileName = Path.Combine(Logger.Common.GetSystemLogFileFolder(), Logger.Common.GetDayLogFileName(Environment.UserName, Process.GetCurrentProcess().SessionId, logIdPrefix + "_action"));
            componentLogFileName = Path.Combine(Logger.Common.GetSystemLogFileFolder(), Logger.Common.GetDayLogFileName(Environment.UserName, Process.GetCurrentProcess().SessionId, logIdPrefix + "_eventComponent"));
            errorLogFileName = Path.Combine(Logger.Common.GetSystemLogFileFolder(), Logger.Common.GetDayLogFileName(Environment.UserName, Process.GetCurrentProcess().SessionId, logIdPrefix + "_error"));
            eventLogFileName = Path.Combine(Logger.Common.GetSystemLogFileFolder(), Logger.Common.GetDayLogFileName(Environment.UserName, Process.GetCurrentProcess().SessionId, logIdPrefix + "_event"));

            initDlls();

            initBrand();

            Logger.LoggerClient.Log.LogInformation("Student_main", "  initialising configuration");
            // initConfiguration opens the data reader and the registry configuration. Later steps
            // read both, so a failure ends startup here.
            if (!initConfiguration())
                return false;

            // Only solo and class program identities go through this block. A tutor player forces
            // the solo recorder UI and skips the activation check.
            if (initialProgramIdentity == (int)StudentProgramMode.SoloProgram || initialProgramIdentity == (int)StudentProgramMode.ClassProgram)
            {
                if (IsTutorPlayer())
                {
                    uiData.RecorderFeatureMode = UserInterfaceData.RecorderUIMode.Solo;
                }
                else
                {
                    // A failed activation check aborts startup. The launch message and version
                    // check run only when activated, and IsNewLogon, which writes the session
                    // signature, is evaluated only after IsSoloActivated returns true.
                    if (!SoloActivationCheck())
                    {
                        return false;
                    }
                    // 115162: Solo law - application launch message
                    if (IsSoloActivated() && IsNewLogon())
                        PushMessageAndVersionCheck();
                }
            }

            Logger.LoggerClient.Log.LogInformation("Student_main", "  initialising UI components");
            initializeUiComponents();

            initCallbacks();

            Logger.LoggerClient.Log.LogInformation("Student_main", "  initialising connections...");
            initConnectivity();
            // cApi exists only after initConnectivity, so the player interface can be taken from
            // it only at this point.
            playerHandler.PlayerInterface = cApi.GetPlayerInterface();
            Logger.LoggerClient.Log.LogInformation("Student_main", "  ...initialising connections done.");

            // Licences are refreshed for five product codes. The result feeds both the content
            // keys and the unbound-token check below.
            License[] licenses = DRM.LicenseHelper.UpdateMyLicenses(new string[] {
                ProductCodes.CONTENT_SOLO,
                ProductCodes.CONTENT_BOTH,
                ProductCodes.MP3,
                ProductCodes.TTS,
                ProductCodes.SCREEN_RECORD
            });

            UpdateContentKeys(licenses);

            // When unbound tokens are found, a tray balloon is shown for 30000 ms. It uses the
            // localised text, or the built-in English text when the resource is missing.
            if (DRM.LicenseHelper.IsUnboundTokensPresent(licenses))
            {
                string info = "";
                if (rm.GetString("ACTIVATIONTOOL_TOOLTIP_BIND") != null)
                {
                    info = rm.GetString("ACTIVATIONTOOL_TOOLTIP_BIND");
                }
                else
                {
                    info = "Unbound tokens were found. Please, bind unbound tokens to an user account by clicking here.";
                }
                notifyIcon1.BalloonTipText = info;
                notifyIcon1.BalloonTipTitle = this.Text;
                notifyIcon1.BalloonTipIcon = ToolTipIcon.Info;
                notifyIcon1.ShowBalloonTip(30000);
            }
            return true;
        }

        // 115162: Solo law - application launch message
        private void PushMessageAndVersionCheck()
        {
            // Starts two helper executables from the startup folder without waiting for either.
            // The second one receives the product version in its arguments.
            Process.Start(new ProcessStartInfo {
                WorkingDirectory = Application.StartupPath,
                FileName = Application.StartupPath + @"\checkmsg.exe",
                Arguments = @"StudySolo"
            });

            Process.Start(new ProcessStartInfo {
                WorkingDirectory = Application.StartupPath,
                FileName = Application.StartupPath + @"\checknew.exe",
                Arguments = @"StudySolo " + GetProductVersion() + @" ""Study Solo"" nodisp"
            });
        }

        /// <summary>
        /// Compares the signature stored under the current user's registry root with the current
        /// session's signature. On a mismatch it stores the new signature, so it returns true once
        /// for each new signature. A missing value reads as "".
        /// </summary>
        private bool IsNewLogon()
        {
            RegistryKey r = Registry.CurrentUser.OpenSubKey(CMCCommonDefs.GetStudyRegistryRoot(), true);
            var prev = (string)r.GetValue("SessionSignature", "");
            var curr = new MySessionInfo().sessionSignature;
            if (prev == curr)
            {
                r.Close();
                return false;
            }
            r.SetValue("SessionSignature", curr);
            r.Close();
            return true;
        }

        /// <summary>
        /// A tutor player uses the classroom, both and tutor content codes; every other player uses
        /// both and solo. The keys taken from the licences are handed to cApi, which must already
        /// exist.
        /// </summary>
        private void UpdateContentKeys(License[] licenses)
        {
            string[] productCodes;

            if (IsTutorPlayer())
            {
                productCodes = new string[] { ProductCodes.CONTENT_CLASSROOM, ProductCodes.CONTENT_BOTH,
                    ProductCodes.CONTENT_TUTOR
                };
            }
            else
            {
                productCodes = new string[] { ProductCodes.CONTENT_BOTH, ProductCodes.CONTENT_SOLO };
            }

            string[] contentKeys = DRM.LicenseHelper.GetContentKeys(licenses, productCodes);

            cApi.SetLocalContentKeys(contentKeys);
        }

        /// <summary>
        /// Maps uiData.ProductID to a brand application type; any unlisted product falls back to
        /// Student. The brand id and name are then read from static members and logged.
        /// </summary>
        private void initBrand()
        {
            if (uiData.ProductID == ProductID.Tutor)
            {
                myBrand = new Brand.Brand(Brand.Brand.AppType.Tutor);
            }
            else if (uiData.ProductID == ProductID.Solo)
            {
                myBrand = new Brand.Brand(Brand.Brand.AppType.Solo);
            }
            else if (uiData.ProductID == ProductID.StudentSolo)
            {
                myBrand = new Brand.Brand(Brand.Brand.AppType.StudentSolo);
            }
            else
            {
                myBrand = new Brand.Brand(Brand.Brand.AppType.Student);
            }

            Logger.LoggerClient.Log.LogInformation(logIdPrefix + "_action", "MainForm initBrand Id:" + Brand.Brand.BrandId.ToString() + " Name:" + Brand.Brand.BrandName);

            Logger.LoggerClient.Log.LogInformation("Student_main", "initBrand: Brand.Brand.BrandId == " + Brand.Brand.BrandId.ToString());
        }

        private void initAppName()
        {
            Text = Brand.Brand.ApplicationName;
        }


        /// <summary>
        /// Creates the visual player with docked windows and opens it on this form. It then loads
        /// the popup texts for the video and image windows.
        /// </summary>
        private void initDlls()
        {

            playerHandler = new VisualPlayer.CVisualPlayer();

            playerHandler.DockWindows = true;
            playerHandler.Open(this);

            loadPopUpWindowTexts(PopUpWindowTypes.VideoWindow);
            loadPopUpWindowTexts(PopUpWindowTypes.ImageWindow);
        }

        /// <summary>
        /// Chooses the bitmap library type with the same ProductID mapping as initBrand. It then
        /// loads images, locations, data and translations, and writes the current UI culture name.
        /// </summary>
        private void initializeUiComponents()
        {
            if (uiData.ProductID == ProductID.Tutor)
            {
                bmpLibrary = new BitmapBmpControl(BitmapBmpControl.AppType.Tutor);
            }
            else if (uiData.ProductID == ProductID.Solo)
            {
                bmpLibrary = new BitmapBmpControl(BitmapBmpControl.AppType.Solo);
            }
            else if (uiData.ProductID == ProductID.StudentSolo)
            {
                bmpLibrary = new BitmapBmpControl(BitmapBmpControl.AppType.StudentSolo);
            }
            else
            {
                bmpLibrary = new BitmapBmpControl(BitmapBmpControl.AppType.Student);
            }

            loadComponentImages();
            loadComponentLocations();
            loadComponentData();
            loadTranslationTexts();
            WriteUtilityCulture(CultureInfo.CurrentUICulture.Name);

            // The wait popup is shown with type None and then hidden, so it ends up hidden after
            // setup.
            showWaitPopup(waitPopupType.None);
            frmWaitPopup.Hide();
        }

        /// <summary>
        /// Subscribes this form to events from the volume bar, the button area and the status area.
        /// </summary>
        private void initCallbacks()
        {
            volumebar1.EventVolumebar += new MyEventHandler(volumebar1_EventVolumebar);
            ButtonAreaControl1.EventButtonarea += new ButtonareaEventHandler(ButtonAreaControl1_EventButtonarea);

            StatusAreaWindow1.EventStatusArea += new StatusAreaEventHandler(StatusAreaWindow1_EventStatusArea);
        }


        /// <summary>
        /// Creates the CD and DVD helpers and cApi, and subscribes every cApi event before Init and
        /// InitMixer run. Solo programs do not connect here; every other identity opens the
        /// connection at the end.
        /// </summary>
        private void initConnectivity()
        {
            AudioCD = new MediaDriveCD();
            videoDvd = new MediaDvdDrive();
            cApi = new ConnectivityApi(logIdPrefix);
            cApi.Parent = this;
            cApi.ConnectivityEventsAnnotation += new ConnectivityApi.PlayerAnnotationCallbackEventHandler(cApi_ConnectivityEventsAnnotation);
            cApi.ConnectivityEventsTimelineInfo += new PlayerTimelineInfoEventHandler(cApi_ConnectivityEventsTimelineInfo);

            cApi.ConnectivityEventsPlayer += new ConnectivityApi.PlayerCallbackEventHandler(cApi_ConnectivityEventsPlayer);

            cApi.ConnectivityEventsUserInterface += new NotifyEventHandler(apiCB_CallbackConnection);
            cApi.ConnectivityEventsUserMessage += new UserInterfaceMessageEventHandler(apiCB_CallbackUserMessage);
            cApi.ConnectivityEventsSessionMessage += new UserInterfaceSessionMessageEventHandler(apiCB_CallbackSessionMessage);
            cApi.ConnectivityEventsScreenTransfer += new ScreenTransferEventHandler(apiCB_CallbackScreen);
            cApi.ConnectivityEventsAudio += new AudioEventHandler(apiCB_CallbackAudioEvent);
            cApi.ConnectivityEventsLicense += new LicenseEventHandler(cApi_ConnectivityEventsLicense);
            cApi.ConnectivityEventFileStartReceive += new FileStartReceiveEventHander(cApi_ConnectivityEventFileStartReceive);
            cApi.ConnectivityEventFileStartSend += new FileStartSendEventHander(cApi_ConnectivityEventFileStartSend);
            cApi.ConnectivityEventsFileListReceived += new FileListReceivedEventHander(cApi_ConnectivityEventsFileListReceived);
            cApi.ConnectivityEventsFileShareListReceived += new FileShareListReceivedEventHander(cApi_ConnectivityEventsFileShareListReceived);
            cApi.ConnectivityEventsFileFolderUpdated += new FileFolderUpdatedEventHander(cApi_ConnectivityEventsFileFolderUpdated);
            cApi.EventMixerVolume += new MixerVolumeEventDelegate(cApi_EventMixerVolume);
            cApi.EventMixerSidetone += new MixerSidetoneEventDelegate(cApi_EventMixerSidetone);
            cApi.EventMixerAudioDeviceEvent += new MixerAudioDeviceEventOccuredDelegate(cApi_EventMixerAudioDeviceEvent);

            cApi.eUpdateFinished += new STM.Events.STMUpdateFileTransferFinished(cApi_eUpdateFinished);
            cApi.eUpdateStarted += new STM.Events.STMUpdateFileTransferStarted(cApi_eUpdateStarted);
            cApi.eUpdateError += new STM.Events.STMUpdateFileTransferError(cApi_eUpdateError);
            cApi.SelectRecordingDeviceFail2 += new ConnectivityApi.SelectRecordingDeviceFailHandler2(SelectRecordingDeviceFailHandler2);
            // cApi raises LockWindowCreating to ask which control the lock window belongs to; this
            // form returns itself through the ref parameter.
            cApi.LockWindowCreating += CApi_LockWindowCreating;
            cApi.eKeyboardDriverError += CApi_EKeyboardDriverError;

            // cApi.Init receives the log-writing flag and a log folder under the temp path.
            cApi.Init(this, uiData.LogWriting, Path.GetTempPath() + LOGFILES_FOLDER);
            cApi.InitMixer(readPostfix() + uiData.Postfix);

            // The status UI is given cApi's state-manager interface, so cApi must already be
            // initialised.
            stsUI.SetSTMInterface(cApi.GetSTMInterface());

            if (initialProgramIdentity != (int)StudentProgramMode.SoloProgram)
            {
                openConnectivity();
            }
        }

        /// <summary>
        /// Reports a missing keyboard blocker driver by setting the player error text property in
        /// the state manager.
        /// </summary>
        private void CApi_EKeyboardDriverError()
        {
            cApi.SetStmProperty(StateManagerApi.StmProperty.UserPlayerErrorErrorText,
                "Keyboard blocker driver not installed / PC not restarted after installation!");
        }

        private void CApi_LockWindowCreating(ref object a_MainWindowControl)
        {
            a_MainWindowControl = this;
        }

        #endregion

        #region cApi callbacks

        /// <summary>
        /// Reports the recording-device error through errorFound and logs it.
        /// </summary>
        public void SelectRecordingDeviceFailHandler2(string device)
        {
            errorFound(ErrorType.SelectRecordingDevice, null);
            Logger.LoggerClient.Log.LogError(logIdPrefix + "_error", "Failed to select recording device");
        }

        #endregion

        /// <summary>
        /// Acts only for the Solo product. The lite mode is read from the data reader and parsed as
        /// an integer into the enum. For a solo program, a static server connects with the stored
        /// settings. A changeable server, or the default mode with lite connection enabled, asks
        /// for a server: it connects when the query succeeds and switches to the lite UI otherwise.
        /// Other identities connect with the stored settings.
        /// </summary>
        private void openLiteConnectivity()
        {
            string lmd = myDataReader.Get(StudentApplication.Class.DataReader.ReaderDataType.LiteConnectionMode).ToString();

            if (lmd != null)
                uiData.LiteMode = (StudentApplication.Class.LiteConnectionMode)int.Parse(lmd);
            else
                uiData.LiteMode = LiteConnectionMode.None;

            if (uiData.ProductID == ProductID.Solo)
            {
                if (initialProgramIdentity == (int)StudentProgramMode.SoloProgram)
                {
                    string server = "";
                    switch (uiData.LiteMode)
                    {               
                        case LiteConnectionMode.StaticServer:
                            openConnectivity();
                            return;
                        case LiteConnectionMode.ChangeableServer:
                            server = "";
                            if (liteConnectionQueryWindowShow(ref server))
                                Connect(server);
                            else
                                switchToLiteUI();

                            return;

                        default:
                            if (uiData.LiteConnectionModeEnabled)
                            {
                                server = "";
                                if (liteConnectionQueryWindowShow(ref server))
                                    Connect(server);
                                else
                                    switchToLiteUI();
                            }
                            return;
                    }
                }
                else
                {
                    openConnectivity();
                }
            }
        }

        private void cApi_eUpdateError(string src, string dst, string error)
        {
        }

        /// <summary>
        /// Stores the source and destination for cApi_eUpdateFinished, which checks the
        /// destination. The download tray icon is created once, then shown.
        /// </summary>
        private void cApi_eUpdateStarted(string src, string dst)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new STM.Events.STMUpdateFileTransferStarted(cApi_eUpdateStarted), new object[] { src, dst });
                return;
            }
            m_UpdatePackageSourceFile = src;
            m_UpdatePackageDestinationFile = dst;

            if (notifyUpdateIcon == null)
            {
                notifyUpdateIcon = new NotifyIcon();
                notifyUpdateIcon.Icon = new System.Drawing.Icon(GetObfuscatedResource("Icons.download.ico"));
                notifyUpdateIcon.Text = rm.GetString("notifyUpdating");
            }
            // Place the icon in the system tray and change its appearance
            // to show busy-status.
            notifyUpdateIcon.Visible = true;
            return;
        }

        /// <summary>
        /// Removes and disposes the download icon and sets it to null, so the next update start
        /// creates a new one. When a destination was recorded, the main tray icon switches to the
        /// update icon and text, and the update request is shown.
        /// </summary>
        private void cApi_eUpdateFinished(string src, string dst)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new STM.Events.STMUpdateFileTransferFinished(cApi_eUpdateFinished), new object[] { src, dst });
                return;
            }
            // Clear the busy-icon
            if (notifyUpdateIcon != null)
            {
                notifyUpdateIcon.Visible = false;
                notifyUpdateIcon.Dispose();
                notifyUpdateIcon = null;
            }

            // Change the notify icon layout and show the
            // balloon tip.
            if (notifyIcon1 != null && m_UpdatePackageDestinationFile.Length != 0)
            {
                notifyIcon1.Icon = new System.Drawing.Icon(GetObfuscatedResource("Icons.StudUpdate.ico"));
                notifyIcon1.Text = rm.GetString("notifyNewVersion");
                // Removing the handler before adding it keeps a single Click subscription, however
                // many updates finish.
                notifyIcon1.Click -= new EventHandler(notifyIcon1_Click);
                notifyIcon1.Click += new EventHandler(notifyIcon1_Click);

                ShowUpdateRequest();
            }
        }

        /// <summary>
        /// Only StudentIn volume changes reach the volume bar. The value is scaled by 100000, so a
        /// volume of 0.5 becomes 50000.
        /// </summary>
        private void cApi_EventMixerVolume(object sender, MixerControl.VolumeChangedEventArgs arg)
        {
            if (arg.Device == MixerControl.StudyAudioDevice.StudentIn)
            {
                volumebar1.SetProperty(VolumeBarProperty.VolumePercentage, (long)(arg.Volume * 100000));
            }
        }

        /// <summary>
        /// The sidetone mute flag is passed straight to the volume bar's DisableSideTone property.
        /// </summary>
        private void cApi_EventMixerSidetone(object sender, MixerControl.SidetoneChangedEventArgs arg)
        {
            volumebar1.SetProperty(VolumeBarProperty.DisableSideTone, arg.IsMuted);
        }

        /// <summary>
        /// Any mixer audio-device event runs the same reinitialisation sequence as a saved wizard
        /// run.
        /// </summary>
        private void cApi_EventMixerAudioDeviceEvent(object sender, System.EventArgs arg)
        {
            UpdateSoundDeviceWithSaveNotification();
        }
        #region open and close

        /// <summary>
        /// Passes nulls so that the server and context come from the stored settings. Any exception
        /// is shown in a message box with its full text.
        /// </summary>
        private void openConnectivity()
        {
            try
            {
                openConnectivity(null, null, null);
            }
            catch(Exception e)
            {
                MessageBox.Show("openConnectivity exception: " + e.ToString());
            }
        }

        /// <summary>
        /// A null context is read from settings, and an empty one falls back to the configuration
        /// default. A null server is read from settings. When there is still no server, the
        /// server-name query window opens and no connection is attempted.
        /// </summary>
        private void openConnectivity(string server, string context, string postfix)
        {
            if (context == null)
            {
                context = readContext();
            }

            if (context.Length == 0)
            {
                context = config.GetDefaultEntry(RegistryReader.StudentRegistryEntry.Context);
            }

            if (server == null)
            {
                server = readServer();
            }

            if (server == null || server.Length == 0)
            {
                queryWindowShow(QueryWindowType.ServerName);
                return;
            }

            Logger.LoggerClient.Log.LogInformation(logIdPrefix + "_action", "MainForm openConnectivity server:" + server);
            Logger.LoggerClient.Log.LogInformation("Student_main", "Connecting to " + server);

            // Whatever postfix the caller passed is replaced with the stored one.
            postfix = readPostfix();
            bool tutorChecked = readTutorSelection();

            // The connection name joins the stored postfix, uiData.Postfix and the connection id.
            // Version numbers come from config, and the final argument is the negation of the
            // tutor selection.
            cApi.Open(server, context, postfix + uiData.Postfix + uiData.ConnectionID, config.GetPropertyInt(RegistryReader.ConfigEntry.MajorVersion), config.GetPropertyInt(RegistryReader.ConfigEntry.MinorVersion), config.GetPropertyString(RegistryReader.ConfigEntry.BuildVersion), "StudentUPDATE", !tutorChecked);
        }
        #endregion


        #region init config and data
        private void loadComponentData()
        {
            // The call button starts disabled.
            ButtonAreaControl1.SetCommand(ControlAreaCommand.DisableCallButton);

            playerUI.SetCommand((PlayerControl.CommandType) 46, true);
        }

        private void loadComponentLocations()
        {
            // The button area is made transparent, and the chat button starts disabled.
            ButtonAreaControl1.SetTransparent();
            ButtonAreaControl1.SetCommand(ControlAreaCommand.DisableChatButton);
        }


        /// <summary>
        /// Opens the data reader on the application data file, named start + postfix + end, and
        /// reads the MyFiles directory. An XmlException deletes that file and reads again. A failed
        /// delete, a failed re-read or denied access shows a message and returns false. A registry
        /// open failure is reported, but setup continues.
        /// </summary>
        private bool initConfiguration()
        {
            Logger.LoggerClient.Log.LogInformation(logIdPrefix + "_action", "MainForm initConfiguration");

            // A non-null Postfix becomes "_" followed by the postfix, so an empty but non-null
            // Postfix still gives "_".
            string postfix = uiData.Postfix != null ? "_" + uiData.Postfix : uiData.Empty;
            myDataReader = new StudentApplication.Class.DataReader(logIdPrefix);
            myDataReader.Open(Brand.Brand.ApplicationDataPath + uiData.Slash,
                Brand.Brand.ApplicationDataFileNameStart + postfix + Brand.Brand.ApplicationDataFileNameEnd,
                Brand.Brand.RegistryMainPath + uiData.Slash,
                Brand.Brand.RegistrySubPath,
                postfix);

            string dir;

            try
            {
                dir = readMyFilesDirectorySetting();
            }
            catch (XmlException)
            {
                try
                {
                    File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + Brand.Brand.ApplicationDataPath + uiData.Slash + Brand.Brand.ApplicationDataFileNameStart + postfix + Brand.Brand.ApplicationDataFileNameEnd);
                }
                catch
                {
                    MessageBox.Show("Detected corruption on " + Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + Brand.Brand.ApplicationDataPath + uiData.Slash + Brand.Brand.ApplicationDataFileNameStart + postfix + Brand.Brand.ApplicationDataFileNameEnd + " file.\n\nRemoving the file failed. Application is shutting down", "Study Student", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }

                try
                {
                    dir = readMyFilesDirectorySetting();
                }
                catch
                {
                    MessageBox.Show("Detected corruption on " + Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + Brand.Brand.ApplicationDataPath + uiData.Slash + Brand.Brand.ApplicationDataFileNameStart + postfix + Brand.Brand.ApplicationDataFileNameEnd + " file.\n\nRemoving the file failed. Application is shutting down", "Study Student", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }
            catch (UnauthorizedAccessException e)
            {
                MessageBox.Show("File access denied on " + Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + Brand.Brand.ApplicationDataPath + uiData.Slash + Brand.Brand.ApplicationDataFileNameStart + postfix + Brand.Brand.ApplicationDataFileNameEnd + " file.\n " + e.ToString() + "\nApplication is shutting down", "Study Student", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            if (uiData.Postfix != null && uiData.Postfix != "")
            {
                // With postfix "2", "\Student\" in the registry path becomes "\Student_2\".
                config = new RegistryReader.StudentConfiguration(logIdPrefix, Brand.Brand.RegistryFullPath.Replace("\\Student\\", "\\Student_" + uiData.Postfix + "\\"), dir);
            }
            else
            {
                config = new RegistryReader.StudentConfiguration(logIdPrefix, Brand.Brand.RegistryFullPath, dir);
            }

            RegistryReader.OpenReturnValue r = config.Open();

            if (r != RegistryReader.OpenReturnValue.Ok)
            {
                errorFound(ErrorType.RegistryEntryLocalMachine, null);
            }

            // The callback is subscribed only after Open, so events from opening are not delivered
            // to config_CallbackEvent.
            config.CallbackEvent += config_CallbackEvent;

            readCulture();
            readTopMost();

            if (config != null)
            {
                config.SetPropertyString(RegistryReader.ConfigEntry.Title, this.Text);
            }

            // The stored startup-association value is converted to a bool; file associations are
            // made only when it is true.
            if (Convert.ToBoolean(myDataReader.Get(StudentApplication.Class.DataReader.ReaderDataType.StartupFileAssociate)))
                makeFileAssociations(true);

            // The MyFiles directory is created from the path read above.
            config.CreateDirectory(RegistryReader.StudentConfiguration.CreateDirectoryType.MyFiles, dir);
            
            // The stored input and output sound device names are copied into uiData.
            uiData.InputSoundDeviceName = (string)myDataReader.Get(StudentApplication.Class.DataReader.ReaderDataType.InputSoundDevice);
            uiData.OutputSoundDeviceName = (string)myDataReader.Get(StudentApplication.Class.DataReader.ReaderDataType.OutputSoundDevice);
            
            return true;
        }
        #endregion

    }


}
