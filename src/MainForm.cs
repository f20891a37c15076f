/*
 * Builds the borderless student main window and handles several of its Tools and File menu
 * actions. Menu labels in a custom title panel open context menus on mouse down. Their positions
 * are chained through LocationChanged and SizeChanged handlers, so each label follows the one
 * before it. Annotation changes go through cApi as asynchronous calls, and their callbacks are
 * marshalled back to the UI thread. A subtitle window, once created, stays docked at the form's
 * right edge whenever the form moves or resizes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Management;
using System.ServiceModel;
using System.Timers;
using System.Windows.Forms;
using ConnectivityApi;
using NCommon;
using PlayerControl;
using Subtitle;
using Timer = System.Windows.Forms.Timer;
using HttpUtility = System.Web.HttpUtility;

namespace StudentApplication
{
    public partial class MainForm : StudentApplication.Forms.LockNotificationForm, PlayerInterface
    {
        /// <summary>
        /// Lays out the title panel so that logo resize moves fileLabel, which moves toolsLabel,
        /// which moves helpLabel, which re-fits nameLabel. For example, if helpLabel.Right is 170,
        /// nameLabel starts at Math.Max(192, 180) = 192 and is 515 - 192 - 10 = 313 wide when
        /// minimizeButton.Left is 515. These handlers are attached after the initial Location
        /// values, so those hard-coded points hold until the logo first resizes. The form starts at
        /// (-190, -290) with manual start position.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
            fileMenu = new System.Windows.Forms.ContextMenu();
            menuItemNew = new System.Windows.Forms.MenuItem();
            menuItemOpen = new System.Windows.Forms.MenuItem();
            menuItemOpenStream = new System.Windows.Forms.MenuItem();
            menuItemSave = new System.Windows.Forms.MenuItem();
            menuItemSaveAs = new System.Windows.Forms.MenuItem();
            menuItemReturnHomework = new System.Windows.Forms.MenuItem();
            menuItemClearStudentTracks = new System.Windows.Forms.MenuItem();
            menuItemFileSeparator = new System.Windows.Forms.MenuItem();
            menuItemExit = new System.Windows.Forms.MenuItem();
            toolsMenu = new System.Windows.Forms.ContextMenu();
            menuItemTutorSelection = new System.Windows.Forms.MenuItem();
            menuItemAudioWizard = new System.Windows.Forms.MenuItem();
            menuItemSettings = new System.Windows.Forms.MenuItem();
            menuItemPersonalData = new System.Windows.Forms.MenuItem();
            menuItemAudioLineIn = new System.Windows.Forms.MenuItem();
            menuItemWhiteBoard = new System.Windows.Forms.MenuItem();
            menuItemAdmin = new System.Windows.Forms.MenuItem();
            menuItemAdminSettings = new System.Windows.Forms.MenuItem();
            menuItemAdminLicense = new System.Windows.Forms.MenuItem();
            menuChangeServer = new System.Windows.Forms.MenuItem();
            menuConnectTo = new System.Windows.Forms.MenuItem();
            menuDisconnect = new System.Windows.Forms.MenuItem();
            helpMenu = new System.Windows.Forms.ContextMenu();
            menuItemHelp = new System.Windows.Forms.MenuItem();
            menuItemAbout = new System.Windows.Forms.MenuItem();
            fileLabel = new System.Windows.Forms.Label();
            toolsLabel = new System.Windows.Forms.Label();
            helpLabel = new System.Windows.Forms.Label();
            openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            StatusAreaWindow1 = new StatusAreaWindow();
            panelWindowTitle = new System.Windows.Forms.Panel();
            nameLabel = new System.Windows.Forms.Label();
            closeButton = new ButtonControl.Button();
            minimizeButton = new ButtonControl.Button();
            pictureTitleLogo = new System.Windows.Forms.PictureBox();
            notifyIcon1 = new System.Windows.Forms.NotifyIcon(components);
            notifyIconContextMenu = new System.Windows.Forms.ContextMenu();
            menuItemTrayShow = new System.Windows.Forms.MenuItem();
            menuItemTrayExit = new System.Windows.Forms.MenuItem();
            errorTimer = new System.Windows.Forms.Timer(components);
            timerStartup = new System.Windows.Forms.Timer(components);
            timerTest = new System.Windows.Forms.Timer(components);
            buttonTrashFile = new ButtonControl.Button();
            menuItemSoundSet = new System.Windows.Forms.MenuItem();
            menuItemSubtitles = new System.Windows.Forms.MenuItem();
            menuItemTTS = new System.Windows.Forms.MenuItem();
            menuItemInstructions = new System.Windows.Forms.MenuItem();
            menuItemRippingTool = new System.Windows.Forms.MenuItem();
            menuItemOpenMMS = new System.Windows.Forms.MenuItem();
            menuItemImportContent = new System.Windows.Forms.MenuItem();
            panelWindowTitle.SuspendLayout();
            SuspendLayout();
            // 
            // fileMenu
            // 
            fileMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { menuItemNew, menuItemOpen, menuItemOpenMMS,
                    menuItemOpenStream, menuItemSave, menuItemSaveAs, menuItemReturnHomework, menuItemClearStudentTracks, menuItemFileSeparator, menuItemExit });
            fileMenu.Popup += new System.EventHandler(this.fileMenu_Popup);
            // 
            // menuItemNew
            // 
            menuItemNew.Index = 0;
            menuItemNew.Text = "";
            menuItemNew.Click += new System.EventHandler(this.menuItemNew_Click);
            // 
            // menuItemOpen
            // 
            menuItemOpen.Index = 1;
            menuItemOpen.Text = "";
            menuItemOpen.Click += new System.EventHandler(this.menuItemOpen_Click);
            // 
            // menuItemOpenMMS
            //             
            menuItemOpenMMS.Index = 2;
            menuItemOpenMMS.Text = "Open MMS Stream...";
            menuItemOpenMMS.Visible = true;
            menuItemOpenMMS.Click += new System.EventHandler(this.menuItemOpenMMS_Click);
            // 
            // menuItemOpenStream
            // 
            menuItemOpenStream.Index = 3;
            menuItemOpenStream.Text = "";
            menuItemOpenStream.Click += new System.EventHandler(this.menuItemOpenStream_Click);
            // 
            // menuItemSave
            // 
            menuItemSave.Index = 4;
            menuItemSave.Text = "";
            menuItemSave.Click += new System.EventHandler(this.menuItemSave_Click);
			// 
            // menuItemSaveAs
            // 
            menuItemSaveAs.Index = 5;
            menuItemSaveAs.Text = "";
            menuItemSaveAs.Click += new System.EventHandler(this.menuItemSaveAs_Click);
            // 
            // menuItemReturnHomework
            // 
            menuItemReturnHomework.Index = 6;
            menuItemReturnHomework.Text = "";
            menuItemReturnHomework.Click += new System.EventHandler(this.menuItemReturnHomework_Click);
            // 
            // menuItemClearStudentTracks
            // 
            menuItemClearStudentTracks.Enabled = false;
            menuItemClearStudentTracks.Index = 7;
            menuItemClearStudentTracks.Text = "";
            menuItemClearStudentTracks.Click += new System.EventHandler(this.menuItemClearStudentTracks_Click);
            // 
            // menuItemFileSeparator
            // 
            menuItemFileSeparator.Index = 8;
            menuItemFileSeparator.Text = "-";
            // 
            // menuItemExit
            // 
            menuItemExit.Index = 9;
            menuItemExit.Text = "";
            menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
            // 
            // toolsMenu
            // 
            toolsMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { menuItemTutorSelection, menuItemAudioWizard, menuItemSettings, menuItemPersonalData, menuItemWhiteBoard, menuItemAdmin,
                    menuChangeServer, menuConnectTo, menuDisconnect, menuItemSoundSet, menuItemSubtitles, menuItemInstructions, menuItemTTS,
                    menuItemRippingTool, menuItemImportContent });
            toolsMenu.Popup += new System.EventHandler(this.settingsMenu_Popup);
            // 
            // menuItemTutorSelection
            // 
            menuItemTutorSelection.Enabled = false;
            menuItemTutorSelection.Index = 0;
            menuItemTutorSelection.Text = "Tutor selection...";
            menuItemTutorSelection.Click += new System.EventHandler(this.menuItemTutorSelection_Click);
            //
            // menuItemAudioWizard
            //
            menuItemAudioWizard.Index = 1;
            menuItemAudioWizard.Text = "Audio Wizard";
            menuItemAudioWizard.Click += new System.EventHandler(this.menuItemAudioWizard_Click);
            // 
            // menuItemSettings
            // 
            menuItemSettings.Index = 2;
            menuItemSettings.Text = "Settings";
            menuItemSettings.Click += new System.EventHandler(this.menuItemSettings_Click);
            // 
            // menuItemPersonalData
            // 
            menuItemPersonalData.Index = 3;
            menuItemPersonalData.Text = "Personal data";
            menuItemPersonalData.Click += new System.EventHandler(this.menuItemPersonalData_Click);
            // 
            // menuItemAudioLineIn
            // 
            menuItemAudioLineIn.Index = 5;
            menuItemAudioLineIn.Text = "Audio (Line in)";
            menuItemAudioLineIn.Click += new System.EventHandler(this.menuItemAudioLineIn_Click);
            // 
            // menuItemWhiteBoard
            // 
            menuItemWhiteBoard.Index = 6;
            menuItemWhiteBoard.Text = "WhiteBoard";
            menuItemWhiteBoard.Click += new System.EventHandler(this.menuItemWhiteBoard_Click);
            // 
            // menuItemAdmin
            // 
            menuItemAdmin.Index = 8;
            menuItemAdmin.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { menuItemAdminSettings, menuItemAdminLicense });
            menuItemAdmin.Text = "Admin";
            // 
            // menuItemAdminSettings
            // 
            menuItemAdminSettings.Index = 0;
            menuItemAdminSettings.Text = "Settings";
            menuItemAdminSettings.Click += new System.EventHandler(this.menuItemAdminSettings_Click);
            // 
            // menuItemAdminLicense
            // 
            menuItemAdminLicense.Index = 1;
            menuItemAdminLicense.Text = "License";
            // 
            // menuChangeServer
            //             
            menuChangeServer.Index = 2;
            menuChangeServer.Text = "Change classroom server...";
            menuChangeServer.Visible = false;
            menuChangeServer.Click += new System.EventHandler(this.menuChangeServer_Click);

            // 
            // menuConnectTo
            //             
            menuConnectTo.Index = 3;
            menuConnectTo.Text = "Connect to...";
            menuConnectTo.Visible = false;
            menuConnectTo.Click += new System.EventHandler(this.menuConnectTo_Click);
            // 
            // menuDisconnect
            // 
            menuDisconnect.Index = 4;
            menuDisconnect.Text = "Disconnect";
            menuDisconnect.Visible = false;
            menuDisconnect.Click += new System.EventHandler(this.menuDisconnect_Click);
            // 
            // menuItemSoundSet
            // 
            menuItemSoundSet.Index = 5;
            menuItemSoundSet.Text = "Sound Settings";
            menuItemSoundSet.Visible = true;
            menuItemSoundSet.Click += new System.EventHandler(menuItemSoundSet_Click);
            menuItemSoundSet.OwnerDraw = true;
            menuItemSoundSet.DrawItem += new System.Windows.Forms.DrawItemEventHandler(menuItemSoundSet_DrawItem);
            menuItemSoundSet.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(menuItemSoundSet_MeasureItem);
            // 
            // menuItemSubtitles
            //             
            menuItemSubtitles.Index = 7;
            menuItemSubtitles.Text = "Add Subtitles...";
            menuItemSubtitles.Visible = true;
            menuItemSubtitles.Click += new System.EventHandler(menuItemSubtitles_Click);

            // 
            // menuItemInstructions
            //             
            menuItemInstructions.Index = 8;
            menuItemInstructions.Text = "Add Instructions...";
            menuItemInstructions.Visible = true;
            menuItemInstructions.Click += new System.EventHandler(this.menuItemInstructions_Click);
            // 
            // menuItemRippingTool
            //             
            menuItemRippingTool.Index = 10;
            menuItemRippingTool.Text = "Ripping Tool...";
            menuItemRippingTool.Visible = true;
            menuItemRippingTool.Click += new System.EventHandler(menuItemRippingTool_Click);

            // 
            // menuItemTTS
            // 
            menuItemTTS.Index = 11;
            menuItemTTS.Text = "Create TTS Audio...";
            menuItemTTS.Visible = true;
            menuItemTTS.Click += new System.EventHandler(menuItemTTS_Click);

            //
            // menuItemImportContent
            //
            menuItemImportContent.Index = 12;
            menuItemImportContent.Text = "Import Content Package...";
            menuItemImportContent.Visible = false;
            menuItemImportContent.Click += new System.EventHandler(menuItemImportContent_Click);
            // 
            // helpMenu
            // 
            helpMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { menuItemHelp, menuItemAbout });
            helpMenu.Popup += new System.EventHandler(this.helpMenu_Popup);
            // 
            // menuItemHelp
            // 
            menuItemHelp.Index = 0;
            menuItemHelp.Text = "Help";
            menuItemHelp.Click += new System.EventHandler(this.menuItemHelp_Click);
            // 
            // menuItemAbout
            // 
            menuItemAbout.Index = 1;
            menuItemAbout.Text = "About";
            menuItemAbout.Click += new System.EventHandler(this.menuItemAbout_Click);
            // 
            // fileLabel
            // 
            fileLabel.AutoSize = true;
            fileLabel.ContextMenu = fileMenu;
            fileLabel.Location = new System.Drawing.Point(125, 7);
            fileLabel.Name = "fileLabel";
            fileLabel.Size = new System.Drawing.Size(0, 30);
            fileLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            fileLabel.TabIndex = 5;
            fileLabel.Font = new System.Drawing.Font("Roboto", 8.25f, System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            fileLabel.MouseEnter += new System.EventHandler(this.menuLabel_MouseEnter);
            fileLabel.MouseLeave += new System.EventHandler(this.menuLabel_MouseLeave);
            fileLabel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.fileLabel_MouseDown);

            pictureTitleLogo.SizeChanged += (s, p) =>
            {
                fileLabel.Location = new Point(pictureTitleLogo.Right + 5, fileLabel.Top);
            };
            // 
            // toolsLabel
            // 
            toolsLabel.AutoSize = true;
            toolsLabel.ContextMenu = toolsMenu;
            toolsLabel.Location = new System.Drawing.Point(149, 7);
            toolsLabel.Name = "toolsLabel";
            toolsLabel.Size = new System.Drawing.Size(0, 30);
            toolsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            toolsLabel.TabIndex = 6;
            toolsLabel.Font = new System.Drawing.Font("Roboto", 8.25f, System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            toolsLabel.MouseEnter += new System.EventHandler(this.menuLabel_MouseEnter);
            toolsLabel.MouseLeave += new System.EventHandler(this.menuLabel_MouseLeave);
            toolsLabel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.toolsLabel_MouseDown);
            fileLabel.LocationChanged += (s, p) =>
            {
                toolsLabel.Location = new Point(fileLabel.Right, fileLabel.Top);
            };
            // 
            // helpLabel
            // 
            helpLabel.AutoSize = true;
            helpLabel.ContextMenu = helpMenu;
            helpLabel.Location = new System.Drawing.Point(181, 7);
            helpLabel.Name = "helpLabel";
            helpLabel.Size = new System.Drawing.Size(0, 30);
            helpLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            helpLabel.TabIndex = 7;
            helpLabel.Font = new System.Drawing.Font("Roboto", 8.25f, System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            helpLabel.MouseEnter += new System.EventHandler(this.menuLabel_MouseEnter);
            helpLabel.MouseLeave += new System.EventHandler(this.menuLabel_MouseLeave);
            helpLabel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.helpLabel_MouseDown);
            toolsLabel.LocationChanged += (s, p) =>
            {
                helpLabel.Location = new Point(toolsLabel.Right, fileLabel.Top);
            };
            // 
            // StatusAreaWindow1
            // 
            StatusAreaWindow1.BackColor = System.Drawing.Color.Transparent;
            StatusAreaWindow1.Location = new System.Drawing.Point(10, 235);
            StatusAreaWindow1.Name = "StatusAreaWindow1";
            StatusAreaWindow1.Size = new System.Drawing.Size(170, 44);
            StatusAreaWindow1.TabIndex = 37;
            StatusAreaWindow1.ForeColor = BitmapBmpLibraryControl.ColorHelper.FromHtml("03AA6D");
            // 
            // panelWindowTitle
            // 
            panelWindowTitle.Controls.Add(closeButton);
            panelWindowTitle.Controls.Add(minimizeButton);
            panelWindowTitle.Controls.Add(pictureTitleLogo);
            panelWindowTitle.Controls.Add(nameLabel);
            panelWindowTitle.Location = new System.Drawing.Point(0, 0);
            panelWindowTitle.Name = "panelWindowTitle";
            panelWindowTitle.Size = new System.Drawing.Size(555, 30);
            panelWindowTitle.TabIndex = 41;
            panelWindowTitle.MouseUp += new System.Windows.Forms.MouseEventHandler(this.form_MouseUp);
            panelWindowTitle.MouseMove += new System.Windows.Forms.MouseEventHandler(this.form_MoveForm);
            panelWindowTitle.MouseDown += new System.Windows.Forms.MouseEventHandler(this.form_MouseDown);
            // 
            // nameLabel
            // 
            nameLabel.Visible = true;
            nameLabel.Name = "nameLabel";
            nameLabel.Text = "";
            nameLabel.Location = new Point(190, 0);
            nameLabel.Size = new Size(300, 30);
            nameLabel.BackColor = System.Drawing.Color.Transparent;
            nameLabel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.form_MouseUp);
            nameLabel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.form_MoveForm);
            nameLabel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.form_MouseDown);
            nameLabel.TextAlign = ContentAlignment.MiddleCenter;
            nameLabel.Parent = panelWindowTitle;
            nameLabel.Font = new Font("Roboto", 11f, FontStyle.Bold);

            helpLabel.LocationChanged += (o, p) =>
            {
                int gap = 10;
                int left = Math.Max(192, helpLabel.Right + gap);
                nameLabel.Location = new Point(left, nameLabel.Location.Y);
                nameLabel.Size = new Size(minimizeButton.Left - left - gap, nameLabel.Height);
            };
            // 
            // closeButton
            // 
            closeButton.ButtonImage = null;
            closeButton.ButtonText = "";
            closeButton.Location = new System.Drawing.Point(530, 8);
            closeButton.Name = "closeButton";
            closeButton.Size = new System.Drawing.Size(11, 10);
            closeButton.Enabled = true;
            closeButton.TabIndex = 39;
            closeButton.Tooltip = "";
            closeButton.Visible = true;
            closeButton.Anchor = AnchorStyles.Right;
            closeButton.EventButton += new ButtonControl.MyEventHandler(this.closeButton_EventButton);
            // 
            // minimizeButton
            // 
            minimizeButton.ButtonImage = null;
            minimizeButton.ButtonText = "";
            minimizeButton.Location = new System.Drawing.Point(515, 8);
            minimizeButton.Name = "minimizeButton";
            minimizeButton.Size = new System.Drawing.Size(11, 10);
            minimizeButton.Enabled = true;
            minimizeButton.TabIndex = 38;
            minimizeButton.Tooltip = "";
            minimizeButton.Visible = true;
            minimizeButton.Anchor = AnchorStyles.Right;
            minimizeButton.EventButton += new ButtonControl.MyEventHandler(this.minimizeButton_EventButton);
            // 
            // pictureTitleLogo
            // 
            pictureTitleLogo.Location = new System.Drawing.Point(10, 3);
            pictureTitleLogo.Name = "pictureBox3";
            pictureTitleLogo.Size = new System.Drawing.Size(1, 1);
            pictureTitleLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            pictureTitleLogo.TabIndex = 37;
            pictureTitleLogo.TabStop = false;
            pictureTitleLogo.MouseUp += new System.Windows.Forms.MouseEventHandler(this.form_MouseUp);
            pictureTitleLogo.MouseMove += new System.Windows.Forms.MouseEventHandler(this.form_MoveForm);
            pictureTitleLogo.MouseDown += new System.Windows.Forms.MouseEventHandler(this.form_MouseDown);
            pictureTitleLogo.MouseClick += new System.Windows.Forms.MouseEventHandler(this.hiddenMenu_Click);
            // 
            // notifyIcon1
            // 
            notifyIcon1.Text = "";
            notifyIcon1.Visible = true;
            notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_DoubleClick);
            notifyIcon1.BalloonTipClicked += new System.EventHandler(this.notifyIcon1_BalloonTipClicked);
            notifyIcon1.ContextMenu = notifyIconContextMenu;

            // 
            // notifyIconContextMenu
            // 
            notifyIconContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { menuItemTrayShow, menuItemTrayExit });
            notifyIconContextMenu.Popup += new System.EventHandler(this.notifyIconContextMenu_Popup);
            // 
            // menuItemTrayShow
            // 
            menuItemTrayShow.Index = 0;
            menuItemTrayShow.Text = "";
            menuItemTrayShow.Click += new System.EventHandler(this.menuItemTrayShow_Click);
            // 
            // menuItemTrayExit
            // 
            menuItemTrayExit.Index = 1;
            menuItemTrayExit.Text = "";
            menuItemTrayExit.Click += new System.EventHandler(this.menuItemTrayExit_Click);
            // 
            // errorTimer
            // 
            errorTimer.Interval = 1000;
            errorTimer.Tick += new System.EventHandler(this.errorTimer_Tick);
            // 
            // timerStartup
            // 
            timerStartup.Interval = 1000;
            timerStartup.Tick += new System.EventHandler(this.timerStartup_Tick);

            //
            // timerTest
            //
            timerTest.Interval = 1000;
            timerTest.Tick += new System.EventHandler(this.timerTest_Tick);

            // 
            // buttonTrashFile
            // 
            buttonTrashFile.Location = new System.Drawing.Point(8, 48);
            buttonTrashFile.Name = "buttonTrashFile";
            buttonTrashFile.Size = new System.Drawing.Size(18, 18);
            buttonTrashFile.TabIndex = 42;
            buttonTrashFile.Image = ((System.Drawing.Image)(resources.GetObject("buttonTrashFile.Image")));			
            // 
            // MainForm
            // 
            AllowDrop = true;
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            ClientSize = new System.Drawing.Size(448, 266);
            ControlBox = false;
            Controls.Add(buttonTrashFile);
            Controls.Add(panelWindowTitle);
            Controls.Add(StatusAreaWindow1);
            panelWindowTitle.Controls.Add(helpLabel);
            panelWindowTitle.Controls.Add(toolsLabel);
            panelWindowTitle.Controls.Add(fileLabel);
            Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            KeyPreview = true;
            Location = new System.Drawing.Point(-190, -290);
            Name = "MainForm";
            StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            Load += new System.EventHandler(this.MainForm_Load);
            HelpRequested += new System.Windows.Forms.HelpEventHandler(this.MainForm_HelpRequested);
            DragDrop += new System.Windows.Forms.DragEventHandler(this.MainForm_DragDrop);
            DragEnter += new System.Windows.Forms.DragEventHandler(this.MainForm_DragEnter);
            LocationChanged += new System.EventHandler(this.MainForm_LocationChanged);
            SizeChanged += new System.EventHandler(this.MainForm_SizeChanged);
            panelWindowTitle.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// Does nothing unless the user picks a zip and cApi exists.
        /// </summary>
        private void menuItemImportContent_Click(object sender, EventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Content Package ZIP|*.zip";
            if (openFileDialog.ShowDialog() == DialogResult.OK && cApi != null)
            {
                // The package is extracted into a fresh random folder under the TMP environment
                // directory, so repeated imports never share files.
                var dir = System.Environment.GetEnvironmentVariable("TMP") + "\\" + "Exercise_" + System.IO.Path.GetRandomFileName();
                dir += "\\";
                // Folder creation errors are swallowed, and the unzip below still runs.
                try
                {
                    System.IO.Directory.CreateDirectory(dir);
                    System.IO.Directory.CreateDirectory(dir + "\\images");
                }
                catch { }
                NZip.CZip.UnZip(openFileDialog.FileName, dir);
                var types = new List<NCommon.TAnnotationType>();
                types.Add(TAnnotationType.HTML);
                // Existing HTML annotations are removed before the extracted folder is added as
                // the new one. Both calls report back through the callbacks below.
                cApi.DeleteAnnotations(this.deleteHtmlAnnotationsCallback, types);
                cApi.AddHtmlAnnotation(this.addHtmlAnnotationCallback, dir);
            }
        }

        /// <summary>
        /// Open the ripping tool application.
        /// </summary>
        /// <param name="sender">triggering object. not used</param>
        /// <param name="e">Click Event. not used</param>
        private void menuItemRippingTool_Click(object sender, EventArgs e)
        {
            try
            {
                // The tool receives one argument string, e.g. "STUDY_STUDENT de-DE", or
                // "STUDY_STUDENT de-DE MP3" when the module has the saveAsMP3 feature.
                string clientAppName = "STUDY_STUDENT " + System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
                if (this.InThisModule(moduleFeatureTypes.saveAsMP3))
                    clientAppName = clientAppName + " MP3";
                string toolPath = AppDomain.CurrentDomain.BaseDirectory + "ExtractionTool.exe";
                // When the executable is absent next to the application, the user is told and
                // nothing is launched.
                if (!System.IO.File.Exists(toolPath))
                {
                    Trace.WriteLine("Ripping tool not found: " + toolPath);
                    MessageBox.Show("Ripping tool not found", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                ProcessStartInfo procInfo = new ProcessStartInfo(toolPath);
                procInfo.WorkingDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
                procInfo.Arguments = clientAppName;
                Process.Start(procInfo);
            }
            catch (Exception exc)
            {
                // Launch failures are only logged and traced, not shown to the user.
                Logger.LoggerClient.Log.LogError("Student_main", "Exception: " + exc.ToString());
                Trace.WriteLine("Student_main Exception: " + exc.Message);
            }
        }

        private void menuItemOpenMMS_Click(object sender, EventArgs e)
        {
            var formMMS = new StudentApplication.Forms.frmQueryMMS((string)myDataReader.Get(StudentApplication.Class.DataReader.ReaderDataType.Culture));
            var result = formMMS.ShowDialog(this);
            // Address is read before Dispose, but it is used only when the dialog returned OK.
            var mmsUrlToOpen = formMMS.Address;
            formMMS.Dispose();
            if (result == DialogResult.OK)
            {
                this.action_SetPlayerFile(mmsUrlToOpen);
            }
        }


        /// <summary>
        /// Re-docks a live subtitle window at the form's right edge.
        /// </summary>
        private void MainForm_SizeChanged(object sender, EventArgs e)
        {
            if (this.SubtitleClient == null || this.SubtitleClient.View == null
                || this.SubtitleClient.View.IsDisposed)
            {
                return;
            }
            this.SubtitleClient.View.Location = new Point(this.Location.X + this.Width, this.Location.Y);
        }


        private void MainForm_LocationChanged(object sender, EventArgs e)
        {
            // Keeps the top edge at least 100 px above the bottom of the primary screen. For
            // example, with a height of 1080, a Top of 1050 becomes 980. Setting Top raises this
            // event again, and that second pass then leaves Top unchanged.
            if (this.Top > Screen.PrimaryScreen.Bounds.Height - 100)
                this.Top = Screen.PrimaryScreen.Bounds.Height - 100;
            if (this.SubtitleClient == null || this.SubtitleClient.View == null
                || this.SubtitleClient.View.IsDisposed)
            {
                return;
            }
            this.SubtitleClient.View.Location = new Point(this.Location.X + this.Width, this.Location.Y);
        }

        /// <summary>
        /// Opens an empty instructions editor, fills it from existing annotations and marks the
        /// Instruction command active in the player UI.
        /// </summary>
        private void menuItemInstructions_Click(object sender, EventArgs e)
        {
            CreateNewInstructionsWindow(ref this.styleGuide, ref this.bmpLibrary, "", true);
            LoadInstructionFromAnnotations();
            playerUI.SetCommand(CommandType.Instruction, true);
        }

        /// <summary>
        /// Writes the RTF to a temp file named like &lt;temp&gt;&lt;random&gt;instructions.rtf and
        /// replaces all text annotations with it. It then closes the editor, marks the document
        /// changed and stops playback.
        /// </summary>
        private void frmInstructions_eventSaveClicked(object a_Sender, string a_Rtf, bool isClosable)
        {
            var filename = Path.GetTempPath() + Path.GetRandomFileName() + "instructions.rtf";
            var writer = new StreamWriter(filename);
            writer.Write(a_Rtf);
            // The writer is closed before the path is handed to cApi, so the file content is
            // flushed.
            writer.Close();

            var types = new List<TAnnotationType>();
            types.Add(TAnnotationType.Text);
            cApi.DeleteAnnotations(this.deleteTextAnnotationsCallback, types);

            cApi.AddTextAnnotation(this.addTextAnnotationCallback, filename, isClosable);
            frmInstructions.Close();
            frmInstructions.Dispose();
            frmInstructions = null;

            this.sM.FileChanged = true;
            this.playerStop(playerActionType.playSpeak);
        }

        void deleteHtmlAnnotationsCallback(object returnValue)
        {
            // Callbacks may arrive off the UI thread. They re-post themselves with BeginInvoke and
            // return, so the body runs only on the UI thread.
            if (InvokeRequired)
            {
                this.BeginInvoke(new FunctionCallback(deleteHtmlAnnotationsCallback), new object[] { returnValue });
                return;
            }
            var opEventArgs = returnValue as AnnotationOperationEventArgs;
            // Failures are only logged. There is no retry or user message.
            if (opEventArgs.Error != TError.SUCCESS)
            {
                Logger.LoggerClient.Log.LogError(logIdPrefix + "_error", "Error deleteAllAnnotationsCallback this.cApi.DeleteAnnotations");
            }
        }

        void deleteTextAnnotationsCallback(object returnValue)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new FunctionCallback(deleteTextAnnotationsCallback), new object[] { returnValue });
                return;
            }
            var opEventArgs = returnValue as AnnotationOperationEventArgs;
            if (opEventArgs.Error != TError.SUCCESS)
            {
                Logger.LoggerClient.Log.LogError(logIdPrefix + "_error", "Error deleteAllAnnotationsCallback this.cApi.DeleteAnnotations");
            }
        }

        private void menuItemTTS_Click(object sender, EventArgs e)
        {
            ShowTTSWindow(Definitions.File.TTSScriptDefinitionFileName);
        }

        private void menuItemSubtitles_Click(object sender, EventArgs e)
        {
            // A live subtitle window is restored and brought to front. A missing client or a
            // disposed view both lead to a new client.
            if (this.SubtitleClient != null)
            {
                if (this.SubtitleClient.View != null
                    && !this.SubtitleClient.View.IsDisposed)
                {
                    this.SubtitleClient.View.BringToFront();
                    if (this.SubtitleClient.View.WindowState == FormWindowState.Minimized)
                    {
                        this.SubtitleClient.View.WindowState = FormWindowState.Normal;
                    }
                    return;
                }
                else
                {
                    CreateNewSubtitleClient();
                }
            }
            else
            {
                CreateNewSubtitleClient();
            }
        }

        private void CreateNewSubtitleClient()
        {
            var language = (String)myDataReader.Get(StudentApplication.Class.DataReader.ReaderDataType.Culture);
            // The new window opens beside the form's right edge, and the Subtitle command is shown
            // as active until the client raises its disposed event.
            this.SubtitleClient = new Client(this, this.Location, language);
            this.SubtitleClient.m_eSubtitlesReady += this.SubtitleClient_m_eSubtitlesReady;
            this.SubtitleClient.m_eDisposed += this.SubtitleClient_m_eDisposed;
            this.SubtitleClient.View.Location = new Point(this.Location.X + this.Width, this.Location.Y);
            this.playerUI.SetCommand(CommandType.Subtitle, true);
        }

        void SubtitleClient_m_eDisposed()
        {
            this.playerUI.SetCommand(CommandType.Subtitle, false);
        }

        private void SubtitleClient_m_eSubtitlesReady(List<IPlayerAnnotation> a_Annotations)
        {
            // Subtitles are applied and the document marked changed only when the client reports
            // an edit.
            if (SubtitleClient.HasChanged)
            {
                this.showWaitPopup(MainForm.waitPopupType.LoadSubtitle);
                this.sM.FileChanged = true;
                this.SetSubtitleAnnotations(a_Annotations);
            }
        }

        private void menuItemSoundSet_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            // Set the height and width of the menu item.
            e.ItemHeight = 20;
            // Fixed item size, since owner-drawn items report no size of their own.
            e.ItemWidth = 100;
        }

        private void menuItemSoundSet_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            // The selected item gets a focus rectangle; otherwise the standard menu brush is
            // repainted.
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                e.DrawFocusRectangle();
            }
            else
            {
                //	draw a customized background
                e.Graphics.FillRectangle(SystemBrushes.Menu, e.Bounds);
            }
            // Get the MenuItem which received the event
            MenuItem item = (MenuItem)sender;
            // Draw the text of the menu item at the 
            // specified location
            e.Graphics.DrawString(item.Text, SystemFonts.MenuFont,
                                   SystemBrushes.MenuText, e.Bounds.X + MENU_TEXT_ICON_OFFSET, e.Bounds.Y);
            // The shield icon fills a 16x16 square at the item's left, which is why the text is
            // shifted by MENU_TEXT_ICON_OFFSET. If the icon cannot be drawn, the text drawn above
            // still shows and the error is logged.
            try
            {
                e.Graphics.DrawIcon(SystemIcons.Shield, new Rectangle(e.Bounds.X, e.Bounds.Y, 16, 16));
            }
            catch
            {
                Logger.LoggerClient.Log.LogError("Student_main", "SoundSet MenuItem Exception: Windows XP SP2 and Framework 2.0 SP1 is required for displaying the shield icon");

            }

        }
    }
}
