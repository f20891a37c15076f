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
        /// The menu labels are placed by a chain of handlers: the logo's size sets fileLabel, and
        /// each label's move places the next one. nameLabel then starts at 192 at the least, or 10
        /// px right of helpLabel, and stretches to 10 px before minimizeButton. If helpLabel.Right
        /// is 200, left is 210 and the width is 515 - 210 - 10 = 295.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
            fileMenu = new System.Windows.Forms.ContextMenu();
            menuItem1 = new System.Windows.Forms.MenuItem();
            menuItem2 = new System.Windows.Forms.MenuItem();
            menuItem25 = new System.Windows.Forms.MenuItem();
            menuItem3 = new System.Windows.Forms.MenuItem();
            menuItem9 = new System.Windows.Forms.MenuItem();
            menuItem8 = new System.Windows.Forms.MenuItem();
            menuItem10 = new System.Windows.Forms.MenuItem();
            menuItem11 = new System.Windows.Forms.MenuItem();
            menuItem6 = new System.Windows.Forms.MenuItem();
            toolsMenu = new System.Windows.Forms.ContextMenu();
            menuItem26 = new System.Windows.Forms.MenuItem();
            menuItem4 = new System.Windows.Forms.MenuItem();
            menuItem12 = new System.Windows.Forms.MenuItem();
            menuItem15 = new System.Windows.Forms.MenuItem();
            menuItem18 = new System.Windows.Forms.MenuItem();
            menuItem23 = new System.Windows.Forms.MenuItem();
            menuItem21 = new System.Windows.Forms.MenuItem();
            menuItem22 = new System.Windows.Forms.MenuItem();
            menuItem24 = new System.Windows.Forms.MenuItem();
            menuChangeServer = new System.Windows.Forms.MenuItem();
            menuConnectTo = new System.Windows.Forms.MenuItem();
            menuDisconnect = new System.Windows.Forms.MenuItem();
            helpMenu = new System.Windows.Forms.ContextMenu();
            menuItem5 = new System.Windows.Forms.MenuItem();
            menuItem7 = new System.Windows.Forms.MenuItem();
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
            menuItem13 = new System.Windows.Forms.MenuItem();
            menuItem14 = new System.Windows.Forms.MenuItem();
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
            fileMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { menuItem1, menuItem2, menuItemOpenMMS,
                    menuItem25, menuItem3, menuItem9, menuItem8, menuItem10, menuItem11, menuItem6 });
            fileMenu.Popup += new System.EventHandler(this.fileMenu_Popup);
            // 
            // menuItem1
            // 
            menuItem1.Index = 0;
            menuItem1.Text = "";
            menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuItem2
            // 
            menuItem2.Index = 1;
            menuItem2.Text = "";
            menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // menuItemOpenMMS
            //             
            menuItemOpenMMS.Index = 2;
            menuItemOpenMMS.Text = "Open MMS Stream...";
            menuItemOpenMMS.Visible = true;
            menuItemOpenMMS.Click += new System.EventHandler(this.menuItemOpenMMS_Click);
            // 
            // menuItem25
            // 
            menuItem25.Index = 3;
            menuItem25.Text = "";
            menuItem25.Click += new System.EventHandler(this.menuItem25_Click);
            // 
            // menuItem3
            // 
            menuItem3.Index = 4;
            menuItem3.Text = "";
            menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
            // menuItem9
            // 
            menuItem9.Index = 5;
            menuItem9.Text = "";
            menuItem9.Click += new System.EventHandler(this.menuItem9_Click);
            // 
            // menuItem8
            // 
            menuItem8.Index = 6;
            menuItem8.Text = "";
            menuItem8.Click += new System.EventHandler(this.menuItem8_Click);
            // 
            // menuItem10
            // 
            menuItem10.Enabled = false;
            menuItem10.Index = 7;
            menuItem10.Text = "";
            menuItem10.Click += new System.EventHandler(this.menuItem10_Click);
            // 
            // menuItem11
            // 
            menuItem11.Index = 8;
            menuItem11.Text = "-";
            // 
            // menuItem6
            // 
            menuItem6.Index = 9;
            menuItem6.Text = "";
            menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
            // 
            // toolsMenu
            // 
            toolsMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { menuItem26, menuItem4, menuItem12, menuItem15, menuItem23, menuItem21,
                    menuChangeServer, menuConnectTo, menuDisconnect, menuItemSoundSet, menuItemSubtitles, menuItemInstructions, menuItemTTS,
                    menuItemRippingTool, menuItemImportContent });
            toolsMenu.Popup += new System.EventHandler(this.settingsMenu_Popup);
            // 
            // menuItem26
            // 
            menuItem26.Enabled = false;
            menuItem26.Index = 0;
            menuItem26.Text = "Tutor selection...";
            menuItem26.Click += new System.EventHandler(this.menuItem26_Click);
            //
            // menuItem4
            //
            menuItem4.Index = 1;
            menuItem4.Text = "Audio Wizard";
            menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
            // 
            // menuItem12
            // 
            menuItem12.Index = 2;
            menuItem12.Text = "Settings";
            menuItem12.Click += new System.EventHandler(this.menuItem12_Click);
            // 
            // menuItem15
            // 
            menuItem15.Index = 3;
            menuItem15.Text = "Personal data";
            menuItem15.Click += new System.EventHandler(this.menuItem15_Click);
            // 
            // menuItem18
            // 
            menuItem18.Index = 5;
            menuItem18.Text = "Audio (Line in)";
            menuItem18.Click += new System.EventHandler(this.menuItem18_Click);
            // 
            // menuItem23
            // 
            menuItem23.Index = 6;
            menuItem23.Text = "WhiteBoard";
            menuItem23.Click += new System.EventHandler(this.menuItem23_Click);
            // 
            // menuItem21
            // 
            menuItem21.Index = 8;
            menuItem21.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { menuItem22, menuItem24 });
            menuItem21.Text = "Admin";
            // 
            // menuItem22
            // 
            menuItem22.Index = 0;
            menuItem22.Text = "Settings";
            menuItem22.Click += new System.EventHandler(this.menuItem22_Click);
            // 
            // menuItem24
            // 
            menuItem24.Index = 1;
            menuItem24.Text = "License";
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
            helpMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { menuItem5, menuItem7 });
            helpMenu.Popup += new System.EventHandler(this.helpMenu_Popup);
            // 
            // menuItem5
            // 
            menuItem5.Index = 0;
            menuItem5.Text = "Help";
            menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
            // 
            // menuItem7
            // 
            menuItem7.Index = 1;
            menuItem7.Text = "About";
            menuItem7.Click += new System.EventHandler(this.menuItem7_Click);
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
            notifyIconContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { menuItem13, menuItem14 });
            notifyIconContextMenu.Popup += new System.EventHandler(this.notifyIconContextMenu_Popup);
            // 
            // menuItem13
            // 
            menuItem13.Index = 0;
            menuItem13.Text = "";
            menuItem13.Click += new System.EventHandler(this.menuItem13_Click);
            // 
            // menuItem14
            // 
            menuItem14.Index = 1;
            menuItem14.Text = "";
            menuItem14.Click += new System.EventHandler(this.menuItem14_Click);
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
            DragDrop += new System.Windows.Forms.DragEventHandler(this.Form1_DragDrop);
            DragEnter += new System.Windows.Forms.DragEventHandler(this.Form1_DragEnter);
            LocationChanged += new System.EventHandler(this.MainForm_LocationChanged);
            SizeChanged += new System.EventHandler(this.MainForm_SizeChanged);
            panelWindowTitle.ResumeLayout(false);
            ResumeLayout(false);
        }

        private void menuItemImportContent_Click(object sender, EventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Content Package ZIP|*.zip";
            // Nothing is imported when cApi is null, even after a file has been chosen.
            if (openFileDialog.ShowDialog() == DialogResult.OK && cApi != null)
            {
                // The random name gives each import its own folder under TMP, so packages do not
                // overwrite each other.
                var dir = System.Environment.GetEnvironmentVariable("TMP") + "\\" + "Exercise_" + System.IO.Path.GetRandomFileName();
                dir += "\\";
                try
                {
                    // Any failure here is ignored, and the unzip below still runs.
                    System.IO.Directory.CreateDirectory(dir);
                    System.IO.Directory.CreateDirectory(dir + "\\images");
                }
                catch { }
                NZip.CZip.UnZip(openFileDialog.FileName, dir);
                // The existing HTML annotations are deleted before the new package is added, so
                // the package replaces them.
                var types = new List<NCommon.TAnnotationType>();
                types.Add(TAnnotationType.HTML);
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
                // The argument is "STUDY_STUDENT", the UI culture name, and " MP3" when the module
                // allows saving as MP3, for example "STUDY_STUDENT en-US MP3".
                string clientAppName = "STUDY_STUDENT " + System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
                if (this.InThisModule(moduleFeatureTypes.saveAsMP3))
                    clientAppName = clientAppName + " MP3";
                string toolPath = AppDomain.CurrentDomain.BaseDirectory + "ExtractionTool.exe";
                // The tool must sit in the application base directory; without it the user sees an
                // error and nothing starts.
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
                Logger.LoggerClient.Log.LogError("Student_main", "Exception: " + exc.ToString());
                Trace.WriteLine("Student_main Exception: " + exc.Message);
            }
        }

        private void menuItemOpenMMS_Click(object sender, EventArgs e)
        {
            var formMMS = new StudentApplication.Forms.frmQueryMMS((string)myDataReader.Get(StudentApplication.Class.DataReader.ReaderDataType.Culture));
            var result = formMMS.ShowDialog(this);
            // Address is read before Dispose and is only used when the dialog returns OK.
            var mmsUrlToOpen = formMMS.Address;
            formMMS.Dispose();
            if (result == DialogResult.OK)
            {
                this.action_SetPlayerFile(mmsUrlToOpen);
            }
        }


        private void MainForm_SizeChanged(object sender, EventArgs e)
        {
            if (this.SubtitleClient == null || this.SubtitleClient.View == null
                || this.SubtitleClient.View.IsDisposed)
            {
                return;
            }
            // The subtitle view stays docked to the right edge of the main form: at (100, 50) with
            // width 448 it goes to (548, 50).
            this.SubtitleClient.View.Location = new Point(this.Location.X + this.Width, this.Location.Y);
        }


        private void MainForm_LocationChanged(object sender, EventArgs e)
        {
            // At least 100 px of the form stays inside the primary screen's height; on a 1080 px
            // screen Top is capped at 980. Setting Top raises this event again, but the check is
            // then false.
            if (this.Top > Screen.PrimaryScreen.Bounds.Height - 100)
                this.Top = Screen.PrimaryScreen.Bounds.Height - 100;
            if (this.SubtitleClient == null || this.SubtitleClient.View == null
                || this.SubtitleClient.View.IsDisposed)
            {
                return;
            }
            this.SubtitleClient.View.Location = new Point(this.Location.X + this.Width, this.Location.Y);
        }

        private void menuItemInstructions_Click(object sender, EventArgs e)
        {
            CreateNewInstructionsWindow(ref this.styleGuide, ref this.bmpLibrary, "", true);
            LoadInstructionFromAnnotations();
            playerUI.SetCommand(CommandType.Instruction, true);
        }

        private void frmInstructions_eventSaveClicked(object a_Sender, string a_Rtf, bool isClosable)
        {
            // The random prefix gives every save its own file, which is passed to
            // AddTextAnnotation.
            var filename = Path.GetTempPath() + Path.GetRandomFileName() + "instructions.rtf";
            var writer = new StreamWriter(filename);
            writer.Write(a_Rtf);
            writer.Close();

            var types = new List<TAnnotationType>();
            types.Add(TAnnotationType.Text);
            // Existing text annotations are deleted first, so only the new instructions remain.
            cApi.DeleteAnnotations(this.deleteTextAnnotationsCallback, types);

            cApi.AddTextAnnotation(this.addTextAnnotationCallback, filename, isClosable);
            frmInstructions.Close();
            frmInstructions.Dispose();
            // The field is cleared so the disposed window is not used again.
            frmInstructions = null;

            this.sM.FileChanged = true;
            this.playerStop(playerActionType.playSpeak);
        }

        void deleteHtmlAnnotationsCallback(object returnValue)
        {
            // Callbacks may arrive off the UI thread, so they are re-posted with BeginInvoke.
            // returnValue must be an AnnotationOperationEventArgs.
            if (InvokeRequired)
            {
                this.BeginInvoke(new FunctionCallback(deleteHtmlAnnotationsCallback), new object[] { returnValue });
                return;
            }
            var opEventArgs = returnValue as AnnotationOperationEventArgs;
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
            // A live subtitle view is brought to the front and restored; a missing or disposed one
            // is replaced by a new client.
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
            // Only changed subtitles mark the file as changed and are applied again.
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
            // With OwnerDraw set, this fixed 100 x 20 size replaces the default measurement.
            e.ItemWidth = 100;
        }

        private void menuItemSoundSet_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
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
                                   SystemBrushes.MenuText, e.Bounds.X + WM_QUERYENDSESSION, e.Bounds.Y);
            // If drawing the shield icon fails, the error is logged and the text drawn above still
            // shows.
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
