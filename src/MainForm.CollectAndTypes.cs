/*
 * Finishes collecting a student's file in one of two ways, then decides whether to stop or start
 * the next file. A transfer-completed event can end the collect, or a copy made on a worker thread
 * can end it. In both ways the code deletes any temporary pronounce folders, sets the flag for the
 * current collect type, and then calls BeginCollect again or reports Collected or Error to the
 * state manager. The same part of the form also decides when the form may close and finds
 * tutor-player mode from the command line, the registry or the process name. It removes an old
 * per-user file association and runs a polling loop that puts the student name into the titles of
 * this process's windows. It declares the switch table, the parameter holder, delegates, enums and
 * Win32 structures used by the rest of the form. The collect path relies on
 * m_FileTransferTempSave, m_FileCollectPathName, m_CollectType and m_MultipleFilesToCollect all
 * describing the file in progress.
 */
#define VERBOSE

using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using System.Resources;
using System.IO;
using System.Text;
using System.Net.Sockets;
using System.Management;
using Microsoft.Win32;

using NCommon;
using StudentApplication.Forms;
using BitmapBmpLibraryControl;
using System.Linq;

namespace StudentApplication {
    public partial class MainForm :
        StudentApplication.Forms.LockNotificationForm,
        Subtitle.PlayerInterface {

        /// <summary>
        /// Reacts only to the transfer whose filename equals m_FileTransferTempSave. When that
        /// field is null, a transfer with a non-null name fails the check and returns at once, so
        /// the nulling below stops any later handling.
        /// </summary>
        private void TransferSend_eventTransferEndedForCollect(CMC.FileUtility.TransferEndedEventArgs a_Args)
        {
            // Some other file was transferred (STM log?)
            if (a_Args.Transfer.Filename != m_FileTransferTempSave)
                return;

            // Complete
            if (a_Args.Transfer.Status == CMC.FileUtility.FileTransferStatus.Completed)
            {
                // Runs before the flag is set. Only a Pronounce collect has temporary folders to
                // remove, so for the other types this call does nothing.
                ClearTransferTemp();

                // m_CollectType must still name the type of the transfer that just ended, or the
                // wrong collected flag would be set.
                switch (m_CollectType)
                {
                    // Each flag stays true once set here; nothing in this handler clears it.
                    case CollectType.Player: m_CollectedPlayer = true; break;
                    case CollectType.Pronounce: m_CollectedPronounce = true; break;
                    case CollectType.ScreenRecording: m_CollectedScreen = true; break;
                }

                // A single collect ends here. When more files are pending, the temp and share
                // fields keep their values and BeginCollect starts the next file.
                if (!m_MultipleFilesToCollect)
                {
                    // The saving end action goes back to None first, and then the state manager is
                    // told the collect succeeded.
                    uiData.SavingEndAction = StudentApplication.Class.UserInterfaceData.SaveEndActionType.None;
                    // CollectState is sent as its int value, so Collected arrives as 3 by its
                    // position in the enum.
                    cApi.SetStmProperty(StateManagerApi.StmProperty.PlayerCollectStatus, (int)CollectState.Collected);

                    //File has been collected. We must do this to make sure we won't get
                    //any other collect notifications.
                    m_FileTransferTempSave = null;
                    m_FileTransferCollectShare = null;
                }
                else
                    BeginCollect();

                // Logged only on the Completed path; the error path writes no log entry.
                Logger.LoggerClient.Log.LogInformation("Student_main",
                    "Student: File collect transfer done for " + a_Args.Transfer.Filename);
            }
            else    // Error
            {
                // Any status other than Completed counts as a failure here, not just an explicit
                // error status.
                cApi.SetStmProperty(StateManagerApi.StmProperty.PlayerCollectStatus, (int)CollectState.Error);

                // Clearing both fields makes later events for this transfer return early at the
                // filename check.
                m_FileTransferTempSave = null;
                m_FileTransferCollectShare = null;
            }
        }

        // Removes temporary pronounce collect folders
        private void ClearTransferTemp()
        {
            // Only Pronounce collects leave folders named PronounceCollect_* under the TMP
            // directory. The match is by prefix, so every such folder is removed, not just the one
            // for this collect.
            if (m_CollectType == CollectType.Pronounce)
            {
                foreach (string dir in Directory.GetDirectories(Environment.GetEnvironmentVariable("TMP"), "PronounceCollect_*"))
                {
                    try
                    {
                        // Deletes the folder recursively. A failure on one folder, such as a file
                        // still in use, is ignored so the loop goes on to the rest.
                        Directory.Delete(dir, true);
                    }
                    catch { }
                }
            }
        }


        // Collect copy making done in different thread.
        private void threadCollectCopy()
        {
            // Both paths are read into locals at the start. The destination name may be rewritten
            // below, and the catch block logs the local values.
            string filenameTransfer = m_FileTransferTempSave;
            string filenameCollect = m_FileCollectPathName;

            try
            {
                // Make file always end as from transfer!
                string transferExtension = filenameTransfer.Substring(filenameTransfer.LastIndexOf(".")).ToLowerInvariant();
                string collectExtension = filenameCollect.Substring(filenameCollect.LastIndexOf(".")).ToLowerInvariant();
                // The destination takes the transfer's extension, compared in lower case. For
                // example, transfer rec.WAV and destination ex.mp3 give ex.wav, while .WAV against
                // .wav counts as equal and leaves the name alone. A path with no dot makes
                // LastIndexOf return -1 and Substring throw, which ends in the Error state below.
                if (!transferExtension.Equals(collectExtension))
                {
                    // Keeps everything before the last dot of the destination and adds the
                    // transfer's extension.
                    filenameCollect = filenameCollect.Substring(0, filenameCollect.LastIndexOf(".")) + transferExtension;
                }

                Logger.LoggerClient.Log.LogInformation("Student_main",
                    "STUDENT threadCollectCopy() Starting to copying file " + filenameTransfer);

                // Overwrite is true, so an existing file at the destination is replaced and does
                // not cause an error.
                File.Copy(filenameTransfer, filenameCollect, true);

                Logger.LoggerClient.Log.LogInformation("Student_main",
                    "STUDENT threadCollectCopy() File copy success to " + filenameCollect);

                // Cleanup and flag setting happen only after a successful copy. A failed copy
                // leaves the temporary folders and flags as they were.
                ClearTransferTemp();

                switch (m_CollectType)
                {
                    case CollectType.Player: m_CollectedPlayer = true; break;
                    case CollectType.Pronounce: m_CollectedPronounce = true; break;
                    case CollectType.ScreenRecording: m_CollectedScreen = true; break;
                }

                // Same branching as the transfer handler, but this path does not null
                // m_FileTransferTempSave or m_FileTransferCollectShare.
                if (m_MultipleFilesToCollect)
                    BeginCollect();
                else
                {
                    uiData.SavingEndAction = StudentApplication.Class.UserInterfaceData.SaveEndActionType.None;
                    cApi.SetStmProperty(StateManagerApi.StmProperty.PlayerCollectStatus, (int)CollectState.Collected);
                }
            }
            catch (Exception e)
            {
                // Reached by a failure in the extension handling, the copy, the cleanup or the
                // BeginCollect call. The collect is then reported as Error even if the copy itself
                // succeeded.
                Logger.LoggerClient.Log.LogError("Student_main",
                    "Copy fails, source file " + filenameTransfer +
                    ", destination " + filenameCollect);

                Logger.LoggerClient.Log.LogError("Student_main",
                    e.Message);

                cApi.SetStmProperty(StateManagerApi.StmProperty.PlayerCollectStatus, (int)CollectState.Error);
            }
        }

        // Do not allow Windows to shut down our Student application
        private bool IsExitPermitted(CloseReason reason)
        {
            // Checks run in order: tutor player, explicit approval or initialProgramIdentity 95 or
            // 96, then the close reason. Any other case, such as CloseReason.UserClosing, returns
            // false.
            if (IsTutorPlayer())
                return true;

            if (exitApproved || (initialProgramIdentity == 95) ||
                (initialProgramIdentity == 96))
                return true;

            // Windows shutdown and Application.Exit calls, including the one in Exit below, are
            // always allowed through.
            if (reason == CloseReason.WindowsShutDown ||
                reason == CloseReason.ApplicationExitCall)
                return true;
            return false;
        }


        /// <summary>
        /// Application.Exit closes the forms with CloseReason.ApplicationExitCall, so
        /// IsExitPermitted lets this exit through without exitApproved.
        /// </summary>
        public void Exit()
        {
            Logger.LoggerClient.Log.LogInformation("Student_main", "Exiting");
            Application.Exit();
        }

        /// <summary>
        /// Checks run in order: the cached flag, the command-line switch, a per-user registry
        /// value, then the process name prefix. Only a match on the command line is cached. The
        /// registry and process-name checks run again on every call.
        /// </summary>
        private bool IsTutorPlayer()
        {
            if (internal_IsTutorPlayer)
                return true;

            // check program arguments explicitly
            string[] strArgs = Environment.GetCommandLineArgs();

            // Each argument is trimmed and lower-cased, so " /TutorPlayer" also matches.
            foreach (string arg in strArgs)
            {
                if (arg.Trim().ToLower() == "/tutorplayer")
                {
                    internal_IsTutorPlayer = true;
                    return true;
                }
            }

            try
            {
                const string installerKey = @"Software\Sanako\Study\Student";
                // The key opens read-only. When the key is missing, OpenSubKey returns null, the
                // next call throws, and the empty catch moves on to the process-name check.
                RegistryKey programKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(installerKey, false);

                object obj = programKey.GetValue("IsTutorPlayer");
                programKey.Close();
                // Only an int value of 1 counts; a string value "1" or any other number does not.
                if (obj is int && ((int)obj == 1))
                    return true;
            }
            catch { }


            try
            {
                string cmd = Process.GetCurrentProcess().ProcessName;
                // The prefix test is case-sensitive and matches any process name that starts with
                // TutorPlayer.
                if (cmd.StartsWith("TutorPlayer"))
                    return true;

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// In tutor-player mode the activity text is returned unchanged. Otherwise the Lite or Solo
        /// text is chosen by the recorder feature mode and upper-cased.
        /// </summary>
        private string GetLiteTypeStatusText()
        {
            if (!IsTutorPlayer())
            {
                if (uiData.RecorderFeatureMode == Globals.RecorderFeatureMode.DefaultRecorder)
                    return rm.GetString("_LiteText").ToUpperInvariant();
                else
                    return rm.GetString("_SoloText").ToUpperInvariant();
            }
            else
                return rm.GetString("activityTutorPlayer");
        }

        // Removes old .mff file association of current user
        private void SetMFFAssociation()
        {
            try
            {
                // Opens the per-user classes key for writing so subkeys can be deleted. If it is
                // missing, the deletes below throw inside their own catches and the null check
                // skips Close.
                RegistryKey classesKey = Registry.CurrentUser.OpenSubKey("Software\\Classes", true);

                // Each delete has its own try, so a missing or non-empty .mff key does not stop
                // the second delete.
                try
                {
                    classesKey.DeleteSubKey(".mff");
                }
                catch { }

                try
                {
                    // Removes only the leaf command key. Mff, shell and open stay in place.
                    classesKey.DeleteSubKey("Mff\\shell\\open\\command");
                }
                catch { }
                if (classesKey != null)
                    classesKey.Close();
            }
            catch (Exception e)
            {
                Logger.LoggerClient.Log.LogError("Student_main", e.ToString());
            }
        }

        private void SetSTXTAssociation()
        {
        }

        // Keeps student name in the titles of our own windows
        private void WindowsNamerThread()
        {
            // Runs until aborted. Every 2 seconds it walks all top-level windows, but only while
            // the name label has text. An abort ends the loop quietly. Any other exception is
            // logged and ends the loop for good.
            try
            {
                while (true)
                {
                    if (nameLabel.Text != null && nameLabel.Text != "")
                        EnumWindows(new EnumWindowsProc(EvalWindow), 0);

                    Thread.Sleep(2000);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Logger.LoggerClient.Log.LogError("Student_main",
                    "WindowsNamerThread() Exception occured: " + e.ToString());
            }
        }

        /// <summary>
        /// Called once per top-level window by EnumWindows. It skips windows of other processes and
        /// titles starting with LockDialog, and it reads at most 256 characters of the title.
        /// </summary>
        private bool EvalWindow(int hWnd, int lParam)
        {
            uint processId = 0;
            GetWindowThreadProcessId((IntPtr)hWnd, out processId);
            if (Process.GetCurrentProcess().Id != processId)
                return true;

            StringBuilder title = new StringBuilder(256);
            GetWindowText(hWnd, title, 256);
            if (title.ToString().StartsWith("LockDialog"))
                return true;

            if (uiData.ShowStudentName)
            {
                // The title is split on " - ". With name Name, the title Old - Player becomes Name
                // - Player, and the title Player becomes Name - Player. A title of A - B - C
                // becomes Name - B, which drops the last part.
                string[] titleParts = title.ToString().Split(new string[] { " - " }, StringSplitOptions.None);
                if (titleParts.Length > 1)
                {
                    // A window whose first part already equals the name is left alone, so repeated
                    // passes do not keep prepending the name.
                    if (!titleParts[0].Equals(nameLabel.Text))
                        SetWindowText(hWnd, nameLabel.Text + " - " + titleParts[1]);
                }
                else
                    SetWindowText(hWnd, nameLabel.Text + " - " + title.ToString());
            }

            // Returning true on every path keeps EnumWindows going through all windows.
            return true;
        }


        #region Protected Properties

        /// <summary>
        /// Replaces the window style with a fixed value and ignores the style from the base class.
        /// The class style keeps only the double-click flag.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams parms = base.CreateParams;

                parms.Style = 0x020A0000;
                parms.ClassStyle = NativeMethods.CS_DBLCLKS;

                return parms;
            }
        }

        #endregion Protected Properties


        #region Command line switches

        private static string appGuid = "663CB71D-BC95-4e32-90B9-C80C842DF5DB";

        // Define argumentkind/switch table.
        private static string[] fixedArgumentTable = new string[] {
			"/LOG",           // start logging
			"/KILLME",
			"/POSTFIX",       // Postfix
			"/REPLACE",       // kill older and display this instance
			"/UI",            // show ui at start
			"/PRODUCT=1200",  // start mode
            "/PRODUCT=TUTORPLAYER",
            "/PRODUCT=LITE", // start mode
            "/CONNECTIONID",
		};

        /// <summary>
        /// Each value except None is a 1-based position in fixedArgumentTable, looked up as value -
        /// 1. For example, ShowUI = 5 gives index 4, which is "/UI". The table and this enum must
        /// stay in the same order.
        /// </summary>
        private enum ArgumentType
        {
            None = 0,          // not defined
            StartLogging = 1,
            KillExistingInstance = 2,
            Postfix = 3,
            ReplaceInstance = 4,
            ShowUI = 5,
            Product1200 = 6,
            ProductTutorPlayer = 7,
            ProductLite = 8,
            ConnectionID = 9
        }

        /// <summary>
        /// Holds the switches read from the command line. replaceInstance is not set in the
        /// constructor and so starts as false, the field default.
        /// </summary>
        public class MainParameters
        {
            bool logging;
            string postfix;
            StringBuilder startupFileAndPath;
            bool killInstance;
            bool replaceInstance;
            bool showUI;
            string connectionID;

            public MainParameters()
            {
                logging = false;
                postfix = null;
                // A null initial value gives an empty builder with capacity 1024.
                startupFileAndPath = new StringBuilder(null, 1024);
                killInstance = false;
                //replaceInstance is transient, do not initialize
                showUI = false;
                connectionID = null;
            }


            /// <summary>
            /// Rebuilds only the logging, UI, postfix and connection switches; kill, replace and
            /// the file path are left out. For example, logging on with postfix x gives "/LOG
            /// /POSTFIX=x " with a trailing space. With nothing set the result is an empty string.
            /// </summary>
            public override string ToString()
            {
                string s = "";
                if (logging)
                    s += fixedArgumentTable[(int)ArgumentType.StartLogging - 1] + " ";
                if (showUI)
                    s += fixedArgumentTable[(int)ArgumentType.ShowUI - 1] + " ";

                if (postfix != null)
                    s += fixedArgumentTable[(int)ArgumentType.Postfix - 1] + "=" + postfix + " ";
                if (connectionID != null)
                    s += fixedArgumentTable[(int)ArgumentType.ConnectionID - 1] + "=" + connectionID + " ";

                return s;
            }

            #region Public Properties

            public string ConnectionID
            {
                get { return connectionID; }
                set { connectionID = value; }
            }

            public bool Logging
            {
                get { return logging; }
                set { logging = value; }
            }

            public string Postfix
            {
                get { return postfix; }
                set { postfix = value; }
            }

            /// <summary>
            /// Returns the builder itself, so text a caller appends changes the value held here.
            /// </summary>
            public StringBuilder ArgumentFile
            {
                get { return startupFileAndPath; }
                set { startupFileAndPath = value; }
            }

            public bool KillInstance
            {
                get { return killInstance; }
                set { killInstance = value; }
            }

            public bool ReplaceInstance
            {
                get { return replaceInstance; }
                set { replaceInstance = value; }
            }

            public bool ShowUI
            {
                get { return showUI; }
                set { showUI = value; }
            }

            #endregion // Public Properties
        }

        #endregion // Command line switches


        //exit callback
        public delegate void ApplicationExitCallback();
        private delegate void actionApplicationExit_Delegate();

        //generic function callback
        public delegate void FunctionCallback(object parameter1);
        public delegate void FunctionNoParametersCallback();

        //player callback
        public delegate void EventCallback(object sender, PlayerCallbackEventArgs e);
        //statemanager callback
        public delegate void StmUserCallback(Object obj, UserInterfaceEvent uiEvent,
                bool bParameter, string sParameter, int iParameter);
        public delegate void StmUserMessageCallback(Object sender, UserInterfaceMessageEventArgs e);
        public delegate void StmAudioEventCallback(Object sender, UserInterfaceAudioEventArgs e);
        public delegate void StateManagerSessionMessageCallback(Object sender, UserInterfaceSessionEventArgs e);

        public delegate void TestCallback(Object sender, TestingWindowEventArgs e);

        //screen transfer callback
        public delegate void ShowScreenTransferWindowCallback();
        public delegate void RemoveScreenTransferWindowCallback();
        private delegate ScreenTransfer.ScreenView delegateScreenTransferScreenCreate();

        //file transfer callback
        public delegate void StmFileTransferCallback(STM.Events.FileStartEventArgs e);

        //floating license event callback
        public delegate void FloatingLicenseCallback(STM.Events.LicenseReply e);

        public delegate void config_CallbackEventCallback(object sender, RegistryReader.ConfigurationEventArgs e);
        //connection lost event callback
        private delegate void ConnectionCallback(object sender, UserInterfaceNotifyEventArgs e);

        //file changes in startup-file-path
        public delegate void FileWatcherCallback(object sender, FileSystemEventArgs e);

        public delegate void FrmDoYouWantToSave_EventButtonCallback(object sender, WantSaveWindowEventArgs e);

        private delegate void delegateCloseandDisposeExercise(bool save);
        private delegate void delegatePollForServers();
        private delegate void openRoundtableChat(object a_Conference);


        //waitpopup window-types
        private enum waitPopupType
        {
            None,
            Open,
            Save,
            Transfer,
            LoadSubtitle
        }

        //player callback window-types
        enum PopUpWindowTypes
        {
            MessgeToTutor,
            MessgeFromTutor,
            PersonalData,
            Settings,
            BookmarkName,
            VideoWindow,
            ImageWindow,
            WaitSavingPopup,
            WaitOpeningPopup,
            /// <summary>
            /// The values are implicit apart from the explicit ones. WaitOpeningPopup is 8,
            /// GroupMembers jumps to 10, AdminSettings is 14 and OpenStreamWindow jumps to 16, so 9
            /// and 15 are unused.
            /// </summary>
            GroupMembers = 10,
            DoYouWantToSave,               // stm callback
            DoYouWantToClearStudentTracks, // stm callback
            WmaProfileSelection,            // stm callback
            AdminSettings,
            OpenStreamWindow = 16,
            TutorSelectionWindow,
            ServerQueryWindow,
            ServerChangeWindow,
            HomeworkReturnWindow,
            LiteServerQueryWindow,
            WaitSubtitleLoadPopup,
            /// <summary>
            /// Last has the same value as WaitSubtitleLoadPopup, which is 22, and marks the highest
            /// window type.
            /// </summary>
            Last = WaitSubtitleLoadPopup,
        }

        private enum playerControlType
        {
            Speak,
            Record
        }

        private enum playerActionType
        {
            play,
            speak,
            @record,
            playSpeak
        }

        private enum bitmapStatus
        {
            Nothing,
            Stopped,
            Playing,
            Paused,
            Recording
        }

        private enum discButton
        {
            AudioCD,
            DVD
        }

        private enum bitmapButtonStatus
        {
            Speak,
            Record,
            CD,
            DVD
        }

        private enum menuItemType
        {
            none,
            newF,
            openF,
            saveF,
            exit
        }

        private enum openFileDialogType
        {
            none,
            AudioCD
        }

        /// <summary>
        /// Every value is given explicitly, so removing or reordering a member does not renumber
        /// the others, and 7 is unused.
        /// </summary>
        internal enum moduleFeatureTypes
        {
            none = 0,
            nameBookmarks = 1,
            recap = 2,
            dimmaaSupport = 3,
            MarkToSpeak = 4,
            speedControl = 5,
            audioGraph = 6,
            saveAsMP3 = 8,
            saveAsWAV = 9,
            saveAsWMA = 10,
            AudioCD = 11,
            videoDvd = 12,
            save = 13,
            openVideoFiles = 14,
            bookmarkAll = 15,
            sideTone = 16,
            speak = 17,
            balance = 18,
            whiteBoard = 19,
            licenseInput = 20,
            openStream = 21,
            study1280Labels = 22,
            study1280Settings = 23,
            modeSubtitlesVisible = 24,
            modeRecSelectionVisible = 25,
            TextToSpeech = 26,
            ImportContent = 27
        }

        private enum saTextType
        {
            SessionLabel,
            ClassroomPosition,
            ActivityName,
            ConnectedName
        }

        private enum DestinationItem
        {
            Classroom = 1,
            Session = 2,
            MySelf = 3
        }

        private enum MNProperty
        {
            None,
            AboutDialogModuleNames
        }

        private enum PNProperty
        {
            None,
            AboutDialogProgramNameText,
            NotifyIconText
        }

        private enum VoiceVType
        {
            MaybeIvona = -1,
            Ivona = 0,
            Ceres = 1,
            Nuance = 2
        }

        private enum SoundSettingCommand
        {
            SetCurrentContentToSTM,
            ApplyNewValue
        }

        /// <summary>
        /// Sent to the state manager as int, so the member order fixes the numbers, for example
        /// Collected = 3 and Error = 4.
        /// </summary>
        private enum CollectState
        {
            Idle,
            Saving,
            Copying,
            Collected,
            Error,
            Waiting,
            NothingToCollect
        }

        /// <summary>
        /// Chooses which collected flag a finished collect sets, and whether pronounce temporary
        /// folders are deleted.
        /// </summary>
        private enum CollectType
        {
            Player,
            Pronounce,
            ScreenRecording
        }

        private enum LogCollectState
        {
            Compressing,
            Sending,
            SendingComplete,
            Exception
        }

        /// <summary>
        /// Holds a title text with the time it was shown and a priority flag.
        /// </summary>
        private struct TitleTextInfo
        {
            public DateTime ShownOn;
            public string Text;
            public bool Priority;
        }

        private delegate void UpdateVolumeCallback(object obj);
        private delegate void UpdateBalanceCallback(object obj);
        private delegate void UpdateSideToneCallback(object obj);
        private delegate void UpdateRecLineInCallback(object obj);
        private delegate void UpdateRecCDAudioCallback(object obj);
        private delegate void UpdateRecStereoMixCallback(object obj);
        private delegate void UpdateRecMicrophoneCallback(object obj);

        private delegate void UpdateUiStartPositionCallback(object obj);
        private delegate void UpdateUiEndPositionCallback(object obj);
        private delegate void FileOpenCallback(object obj);
        private delegate void NewFileCallback(object obj);
        private delegate void PlayerStartCallback(object obj);
        private delegate void PlayerStopCallback(object obj);
        private delegate void PlayerPauseCallback(object obj);
        private delegate void playerFileChangeCallback(object type);
        private delegate void PlayerUpdateLengthCallback(object obj);
        private delegate void PlayerUpdatePositionCallback(object obj);
        private delegate void PlayerStartRecordingCallback(object obj);
        private delegate void PlayerStopRecordingCallback(object obj);
        private delegate void PlayerStartSpeakCallback(object obj);
        private delegate void PlayerStopSpeakCallback(object obj);
        private delegate void SetBookmarkCallback(object obj);
        private delegate void recapCallback(object obj);
        private delegate void setPositionCallback(object obj);
        private delegate void PlayerGetFeaturePropertyCallback(object obj);
        private delegate void SetAudioCompactDiskPropertyCallback(object obj);
        private delegate void PlayerSetStartPositionCallback(object obj);
        private delegate void PlayerSetEndPositionCallback(object obj);
        private delegate void UpdateMuteCallback(object obj);
        public delegate void RefreshApplicationCallback();
        private delegate void StartupFileCallback();
        private delegate void GetOpenedFileNameCallback(object obj);
        private delegate void MessageCloseDelegate();
        private delegate void MessageWindowRemoveDelegate();
        /// <summary>
        /// Matches EvalWindow, which WindowsNamerThread passes to EnumWindows.
        /// </summary>
        private delegate bool EnumWindowsProc(int hWnd, int lParam);

        private enum speakButtonUpdateType { Bitmaps, Texts };
        private delegate void frmTutorMessageShowHandler();
        private delegate bool homeworkFileCopy(StudentApplication.Forms.HomeworkFile source, string destination);

        // For copying update package
        private delegate void StartCopyingUpdatePackage_Delegate();
        private delegate void EndCopyingUpdatePackage_Delegate();

        private delegate void delegateUpdateSoundDeviceWithSaveNotification();

        // my recording mode in progress
        public GUICommon.Enums.ActivityRecordMode myRecordMode
        {
            get
            {
                // Reports TutorRecording when the phone system is enabled or the phone UI is
                // Master, and Solo in every other case.
                if (cApi.IsPhoneSystemEnabled() || phoneUI.State == PhoneControl.PhoneState.Master)
                {
                    return GUICommon.Enums.ActivityRecordMode.TutorRecording;
                }

                return GUICommon.Enums.ActivityRecordMode.Solo;
            }
        }

        private delegate void delegateShowWaitPopup(waitPopupType type);
        enum CurrentFileUtilUser
        {
            None,
            TutorCollect,
            TutorLogCollect,
            Homework
        }

        #region Win API calls

#pragma warning disable CSE0003 // Use expression-bodied members

        /// <summary>
        /// Callback shape used for Windows application recovery registration.
        /// </summary>
        private delegate int APPLICATION_RECOVERY_CALLBACK(object pvParameter);

        /// <summary>
        /// The fields are in the order of the Win32 COPYDATASTRUCT, and this order must stay the
        /// same for native calls.
        /// </summary>
        private struct COPYDATASTRUCT
        {
            public int dwData;
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// Mirrors the Win32 FLASHWINFO; cbSize has to hold the structure's size before it is
        /// passed to the native call.
        /// </summary>
        private struct FLASHWINFO
        {
            public int cbSize;
            public IntPtr hwnd;
            public int dwFlags;
            public int uCount;
            public int dwTimeout;
        }

        /// <summary>
        /// Flags for SetThreadExecutionState. ES_CONTINUOUS combined with another flag keeps that
        /// state in force until it is cleared.
        /// </summary>
        [Flags]
        public enum EXECUTION_STATE : uint
        {
            ES_AWAYMODE_REQUIRED = 0x00000040,
            ES_CONTINUOUS = 0x80000000,
            ES_DISPLAY_REQUIRED = 0x00000002,
            ES_SYSTEM_REQUIRED = 0x00000001
        }
        /// <summary>
        /// Flags for RegisterApplicationRestart. They can be combined, for example RESTART_NO_HANG
        /// | RESTART_NO_REBOOT.
        /// </summary>
        [Flags]
        private enum RestartFlags
        {
            NONE = 0,
            RESTART_CYCLICAL = 1,
            RESTART_NOTIFY_SOLUTION = 2,
            RESTART_NOTIFY_FAULT = 4,
            RESTART_NO_CRASH = 8,
            RESTART_NO_HANG = 16,
            RESTART_NO_PATCH = 32,
            RESTART_NO_REBOOT = 64
        }
#pragma warning restore CSE0003 // Use expression-bodied members

        #endregion // Win API calls
    }
}
