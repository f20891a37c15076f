/*
 * Hosts the exercise and instructions windows docked beside the main form, relays their events to
 * the player control and the connectivity API, and contains the static startup and single-instance
 * code. Exercise events pass straight through to playerUI or cApi, while subtitle annotations are
 * replaced by a chain: the list is stored, the old annotation types are deleted, and the delete
 * callback then adds the stored list. The static half logs the process start, runs
 * StudentApplicationBase, and logs any unhandled exception. It also parses prefixed arguments,
 * reads registry values, detects the OS version, and finds an earlier instance of the same
 * executable so it can be closed, brought forward or passed a file through window messages.
 * License lease and release replies come back through one callback, which updates the about text
 * and switches the classroom context.
 */
using DockHelper;
using GUICommon;
using GUIMessages;
using Logger.LoggerClient;
using Microsoft.Win32;
using NCommon;
using StateManagerApi;
using STM;
using STM.Events;
using StudentApplication.Class;
using StudentApplication.Forms;
using Subtitle;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace StudentApplication
{
    public partial class MainForm : LockNotificationForm, PlayerInterface
    {
        /// <summary>
        /// Creates the exercise window only when none exists or the last one was disposed; a live
        /// window is left untouched even if a different path is passed. A null path or one ending
        /// in ".xml" (any case) gives an ExerciseForm. A directory holding Exercises.json gives a
        /// DynamicContentForm. Anything else returns without a window. Only ExerciseForm receives
        /// bDesignMode.
        /// </summary>
        private void ShowHtmlWindow(string pathToHtmlFile, bool bDesignMode)
        {
            if ((frmExercise == null) || frmExercise.IsDisposed)
            {
                if ((pathToHtmlFile == null) || pathToHtmlFile.ToLowerInvariant().EndsWith(".xml"))
                {
                    frmExercise = new ContentWindow.ExerciseForm(bDesignMode, this, FormDockHelper.DockLocation.RIGHT);
                }
                else if (Directory.Exists(pathToHtmlFile) && File.Exists(pathToHtmlFile + @"\Exercises.json"))
                {
                    // The JSON path is built by appending "\Exercises.json" to the directory. The
                    // lock flag is true when SessionActivityLock is nonzero, and the close-query
                    // text comes from the resource manager.
                    frmExercise = new ContentWindow2.DynamicContentForm(pathToHtmlFile + @"\Exercises.json", GetProductNameWithoutVersion(), GetProductVersion(), rm.GetString("ExerciseCloseQuery"), (myActivity.SessionActivityLock != 0), this, FormDockHelper.DockLocation.RIGHT);
                }
                else
                {
                    // Nothing was created, so the subscriptions below are skipped and frmExercise
                    // keeps its null or disposed value.
                    return;
                }
                // Subscriptions are made only in the creation branch, so each window instance gets
                // exactly one set of handlers and reusing a live window adds no duplicates.
                frmExercise.m_SaveRequest += new ContentWindow.StudyContentWindowdelegateSaveRequest(frmExercise_m_SaveRequest);
                frmExercise.FormClosed += frmExercise_FormClosed;
                frmExercise.m_SavingStarted += frmExercise_m_SavingStarted;
                frmExercise.m_SavingInProgress += frmExercise_m_SavingInProgress;
                frmExercise.m_SavingFinished += frmExercise_m_SavingFinished;
                frmExercise.eSetVoiceInsert += frmExercise_eSetVoiceInsert;
                frmExercise.eGotoBookmark += frmExercise_eGotoBookmark;
                frmExercise.ePlayerSpeak += frmExercise_ePlayerSpeak;
                frmExercise.ePlayerStop += frmExercise_ePlayerStop;
                frmExercise.ePlayerPlay += frmExercise_ePlayerPlay;
                frmExercise.ePlayerPause += frmExercise_ePlayerPause;
                frmExercise.eSetBookmarkLimits += frmExercise_eSetBookmarkLimits;
                frmExercise.eResetLimits += frmExercise_eResetLimits;
                frmExercise.eLessonProgressInfo += frmExercise_eLessonProgressInfo;
                frmExercise.eEnableSubtitles += frmExercise_eEnableSubtitles;
                frmExercise.eDisableSubtitles += frmExercise_eDisableSubtitles;
                frmExercise.eExerciseChanged += frmExercise_eExerciseChanged;
                frmExercise.WebBrowserContentChanged += frmExercise_WebBrowserContentChanged;
                frmExercise.DocumentCompleted += frmExercise_DocumentCompleted;
            }
        }

        private void frmExercise_eExerciseChanged()
        {
            sM.FileChanged = true;
        }

        private void frmExercise_eDisableSubtitles()
        {
            playerHandler.DisableSubtitles();
        }

        private void frmExercise_eEnableSubtitles()
        {
            playerHandler.EnableSubtitles();
        }

        private void frmExercise_eLessonProgressInfo(string lessonInfoXml)
        {
            // The lesson progress XML goes to the tutor unchanged. frmExercise_FormClosed sends
            // the same message type with an empty payload.
            cApi.SendMessage(GUIMessages.Message.MessageTypes.ExerciseLessonProgressInfo, SendTargetType.Tutor, lessonInfoXml);
        }

        private void frmExercise_eResetLimits()
        {
            // Only switches off the pause bookmarks in the connectivity API; the player position
            // is not moved.
            cApi.DisablePauseBookmarks();
        }

        private void frmExercise_eSetBookmarkLimits(int start, int end)
        {
            // Exercise bookmark numbers are 1-based and the player's bookmark indexes are 0-based.
            // For start=3 and end=5, the player seeks one unit past the position of bookmark index
            // 2, then pause bookmarks are enabled for indexes 2 to 4.
            playerSetPosition(playerUI.GetPropertyLong(PlayerControl.PropertyType.BookmarkPosition, start - 1) + 1L);
            cApi.EnablePauseBookmark(start - 1, end - 1);
        }

        private void frmExercise_ePlayerPause()
        {
            playerUI.SetProperty(PlayerControl.PropertyType.playerpause, null);
        }

        private void frmExercise_ePlayerPlay()
        {
            playerUI.SetProperty(PlayerControl.PropertyType.playerplay, null);
        }

        private void frmExercise_ePlayerStop()
        {
            // This is the only player handler here that checks InvokeRequired. It re-enters itself
            // on the UI thread with a blocking Invoke, so the caller waits until the stop has been
            // sent.
            if (InvokeRequired)
            {
                Invoke(new ContentWindow.StudyContentWindowdelegatePlayerStop(frmExercise_ePlayerStop));
            }
            else
            {
                playerUI.SetProperty(PlayerControl.PropertyType.playerstop, null);
            }
        }

        private void frmExercise_ePlayerSpeak()
        {
            playerUI.SetProperty(PlayerControl.PropertyType.playerspeak, null);
        }

        private void frmExercise_eGotoBookmark(int id)
        {
            // Same 1-based to 0-based conversion as the bookmark limits: id=1 seeks one unit past
            // the position of bookmark index 0.
            playerSetPosition(playerUI.GetPropertyLong(PlayerControl.PropertyType.BookmarkPosition, id - 1) + 1L);
        }

        private void frmExercise_eSetVoiceInsert(bool enabled)
        {
            playerUI.SetProperty(PlayerControl.PropertyType.VoicerecorderInsert, enabled);
        }

        private void frmExercise_DocumentCompleted(object sender, EventArgs e)
        {
            // Runs each time the exercise document finishes loading, so the student name is filled
            // in again after every reload.
            SetExerciseStudentName();
        }

        private void frmExercise_m_SavingFinished()
        {
            // Closes the wait popup that frmExercise_m_SavingStarted opened.
            InvokeHideWaitPopup();
        }

        private void frmExercise_m_SavingInProgress(int percentage)
        {
            // Progress updates are dropped while the popup is hidden. For percentage=42 the text
            // becomes the localized "wepSending" string followed by " 42%".
            if (frmWaitPopup.Visible)
            {
                frmWaitPopup.SetPropertyString(WaitEventWindowProperty.MainText, rm.GetString("wepSending") + string.Format(" {0:F0}%", percentage));
            }
        }

        private void frmExercise_m_SavingStarted()
        {
            // The popup is shown first and its text is then set to 0%, so it reads the same way as
            // the later progress updates.
            showWaitPopup(waitPopupType.Transfer);
            frmWaitPopup.SetPropertyString(WaitEventWindowProperty.MainText, rm.GetString("wepSending") + string.Format(" {0:F0}%", 0));
        }

        private void frmExercise_WebBrowserContentChanged(object sender, EventArgs e)
        {
            Log.LogInformation("Exercise window HTML content has changed.");
            // The two feature-map entries are OR-ed into FeatureSystem, so features already
            // enabled stay on, and featureLaunch then applies the combined mask.
            uiData.FeatureSystem |= uiData.FeatureMapTable[7] | uiData.FeatureMapTable[6];
            featureLaunch(uiData.FeatureSystem);
            playerUI.SetCommand(PlayerControl.CommandType.cmdVocabularyExerciseEnabled, true);
            playerUI.SetCommand(PlayerControl.CommandType.cmdExerciseEnabled, true);
        }

        private void frmExercise_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Sends the progress message type with an empty payload, so the tutor gets a message
            // with no progress data once the window closes.
            cApi.SendMessage(GUIMessages.Message.MessageTypes.ExerciseLessonProgressInfo, SendTargetType.Tutor, "");
        }

        private void frmExercise_m_SaveRequest(string file)
        {
            // The flag is cleared before the delete and add requests go out, so it is already
            // false when their callbacks run.
            bHandleHtmlAnnotationEvent = false;
            if (cApi != null)
            {
                // Only PollQueryAns annotations are deleted. The saved file is then added as an
                // HTML annotation in a separate call, which is not chained from the delete
                // callback.
                List<TAnnotationType> list = new List<TAnnotationType>();
                list.Add(TAnnotationType.PollQueryAns);
                cApi.DeleteAnnotations(deleteHtmlAnnotationsCallback, list);
                cApi.AddHtmlAnnotation(addHtmlAnnotationCallback, file);
            }
        }

        private void ShowInstructionsWindow(string a_RtfFilename, bool isClosable)
        {
            // Uses BeginInvoke, so the UI-thread call is queued and the caller returns at once.
            // The file check and the read then happen on the UI thread.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string, bool>(ShowInstructionsWindow), a_RtfFilename, isClosable);
                return;
            }
            // A missing file shows nothing and leaves any existing instructions window as it is.
            if (!File.Exists(a_RtfFilename))
            {
                return;
            }
            // Reads the whole RTF file as text, using StreamReader's default encoding detection.
            StreamReader streamReader = new StreamReader(a_RtfFilename);
            string rtf = streamReader.ReadToEnd();
            streamReader.Close();
            // A new window is sized to the main form's height only when it is created. A reused
            // window keeps its size and only gets the new RTF and closable flag.
            if ((frmInstructionsShow == null) || frmInstructionsShow.IsDisposed)
            {
                frmInstructionsShow = new InstructionsShow(ref styleGuide, ref bmpLibrary, rtf, isClosable, this, FormDockHelper.DockLocation.RIGHT);
                frmInstructionsShow.Height = Height;
            }
            else
            {
                frmInstructionsShow.IsClosable = isClosable;
                frmInstructionsShow.Rtf = rtf;
            }
            frmInstructionsShow.Show();
        }
        /// <summary>
        /// Reads the culture string from myDataReader on every call. The RTF and closable arguments
        /// are used only when a new window is created; a live window only gets its Culture updated.
        /// The save and close handlers are subscribed once per created window.
        /// </summary>
        private void CreateNewInstructionsWindow(ref StyleGuide a_StyleGuide, ref BitmapBmpLibraryControl.BitmapBmpControl a_BitmapBmpLibrary, string a_Rtf, bool a_Closable)
        {
            string text = (string)myDataReader.Get(StudentApplication.Class.DataReader.ReaderDataType.Culture, null);
            if ((frmInstructions == null) || frmInstructions.IsDisposed)
            {
                frmInstructions = new Instructions(ref a_StyleGuide, ref a_BitmapBmpLibrary, a_Rtf, a_Closable, text);
                frmInstructions.eventSaveClicked += frmInstructions_eventSaveClicked;
                frmInstructions.m_eClosed += frmInstructions_m_eClosed;
            }
            else
            {
                frmInstructions.Culture = text;
            }
            frmInstructions.Show();
            frmInstructions.BringToFront();
            // The player's instructionsWindowShow command is set to true here and back to false in
            // frmInstructions_m_eClosed, which keeps the player's state in step with the window.
            playerUI.SetCommand(PlayerControl.CommandType.instructionsWindowShow, true);
        }

        private void frmInstructions_m_eClosed()
        {
            playerUI.SetCommand(PlayerControl.CommandType.instructionsWindowShow, false);
        }

        private void setBookmarkCallback(object returnValue)
        {
            // Re-queues itself on the UI thread with BeginInvoke before touching cApi. The result
            // is cast to PlayerReturnValueEventArgs: Parameter, cast to int, becomes the bookmark
            // id and Position its location for the new bookmark annotation.
            if (InvokeRequired)
            {
                BeginInvoke(new SetBookmarkCallback(setBookmarkCallback), returnValue);
                return;
            }
            ConnectivityApi.PlayerReturnValueEventArgs bookmark = (ConnectivityApi.PlayerReturnValueEventArgs)returnValue;
            cApi.CreateBookmarkAnnotation(createBookmarkAnnotationCallback, (int)bookmark.Parameter, bookmark.Position, null);
        }

        /// <summary>
        /// Second step of the chain started by SetSubtitleAnnotations. A failed delete is only
        /// logged and the chain still goes on. An empty stored list ends here, raising
        /// OnAnnotationsUpdated and removing the opening popup. Otherwise the stored list is added
        /// and addAnnotationsCallback continues the chain.
        /// </summary>
        private void deleteSubtitleAnnotationsCallback(object returnValue)
        {
            if (((ConnectivityApi.AnnotationOperationEventArgs)returnValue).Error != TError.SUCCESS)
            {
                Log.LogError(logIdPrefix + "_error", "Error deleteSubtitleAnnotationsCallback this.cApi.DeleteAnnotations");
            }
            if (subtitleAnnotationsList.Count == 0)
            {
                if (OnAnnotationsUpdated != null)
                {
                    OnAnnotationsUpdated();
                }
                OpeningPopupRemove();
            }
            else
            {
                cApi.AddAnnotations(addAnnotationsCallback, subtitleAnnotationsList);
            }
        }

        /// <summary>
        /// The reply is cast to List&lt;IPlayerAnnotation&gt; and handed to
        /// OnAnnotationListComplete subscribers. A failed cast, or an exception thrown by a
        /// subscriber, is logged at information level and not rethrown.
        /// </summary>
        private void getSubtitleAnnotationsCallback(object returnValue)
        {
            try
            {
                List<IPlayerAnnotation> list = (List<IPlayerAnnotation>)returnValue;
                if (OnAnnotationListComplete != null)
                {
                    OnAnnotationListComplete(list);
                }
            }
            catch (Exception ex)
            {
                Log.LogInformation("Student_main", "getSubtitleAnnotationsCallback() Exception: " + ex.ToString());
            }
        }

        private void playerSetPositionAndPlayCallback(object returnValue)
        {
            // Second step of PlayerPlay. The reply is a TError. On failure, errorFound reports
            // PlayerSetPosition and playback is not started. On success, the player is started and
            // playerStartCallback receives that reply.
            if ((TError)returnValue != TError.SUCCESS)
            {
                errorFound(ErrorType.PlayerSetPosition, null);
            }
            else
            {
                cApi.PlayerStart(playerStartCallback);
            }
        }

        /// <summary>
        /// The list is stored before the delete is issued because deleteSubtitleAnnotationsCallback
        /// reads it to decide whether anything must be added. Marker annotations are deleted too,
        /// although QuerySubtitleAnnotations only fetches ReadingAid and Subtitle.
        /// </summary>
        public void SetSubtitleAnnotations(List<IPlayerAnnotation> a_Annotations)
        {
            subtitleAnnotationsList = a_Annotations;
            List<TAnnotationType> list = new List<TAnnotationType>();
            list.Add(TAnnotationType.Marker);
            list.Add(TAnnotationType.Subtitle);
            list.Add(TAnnotationType.ReadingAid);
            cApi.DeleteAnnotations(deleteSubtitleAnnotationsCallback, list);
        }

        public void QuerySubtitleAnnotations()
        {
            // The result arrives in getSubtitleAnnotationsCallback.
            cApi.GetAnnotationsByType(getSubtitleAnnotationsCallback, TAnnotationType.ReadingAid, TAnnotationType.Subtitle);
        }

        public void PlayerPlay(long a_StartPosition)
        {
            // Playback needs two steps: the position is set here, and
            // playerSetPositionAndPlayCallback starts the player only if setting it succeeded.
            cApi.PlayerSetPosition(playerSetPositionAndPlayCallback, a_StartPosition);
        }

        public void PlayerStop()
        {
            cApi.PlayerStop(playerStopCallback);
        }

        private static string GetApplicationInstanceID(Assembly Entry)
        {
            PermissionSet permissionSet = new PermissionSet(PermissionState.None);
            permissionSet.AddPermission(new FileIOPermission(PermissionState.Unrestricted));
            permissionSet.AddPermission(new SecurityPermission(SecurityPermissionFlag.UnmanagedCode));
            permissionSet.Assert();
            Guid typeLibGuidForAssembly = Marshal.GetTypeLibGuidForAssembly(Entry);
            string[] versionParts = Entry.GetName().Version.ToString().Split('.');
            string result = typeLibGuidForAssembly.ToString() + versionParts[0] + "." + versionParts[1];
            PermissionSet.RevertAssert();
            return result;
        }

        [STAThread]
        private static int Main(string[] args)
        {
            // Logs the process id and the arguments joined with ';'. All startup work is done
            // inside StudentApplicationBase.Run, and its UnhandledException event is hooked before
            // Run. An exception from Run is logged and rethrown; only a normal return from Run
            // reaches the 0 result.
            int id = Process.GetCurrentProcess().Id;
            Log.LogInformation("Student_main", string.Format("Main() called  pid={0} args=\"", id) + string.Join(";", args) + "\"");
            StudentApplicationBase studentApplicationBase = new StudentApplicationBase(args);
            studentApplicationBase.UnhandledException += applicationBase_UnhandledException;
            try
            {
                studentApplicationBase.Run(args);
            }
            catch (Exception)
            {
                Log.LogInformation("Student_main", "Main exiting with unhandled error");
                throw;
            }
            Log.LogInformation("Student_main", "Main exiting on value 0");
            return 0;
        }

        /// <summary>
        /// Writes to the "Student_panic" log: the caller's text, ": ", the exception message, CRLF,
        /// then the stack trace.
        /// </summary>
        private static void LogPanicException(string logMessage, Exception ex)
        {
            Log.LogError("Student_panic", logMessage + ": " + ex.Message + "\r\n" + ex.StackTrace);
        }

        /// <summary>
        /// Logs the exception and, if present, one level of inner exception, then throws the
        /// exception again from the handler.
        /// </summary>
        private static void applicationBase_UnhandledException(object sender, Microsoft.VisualBasic.ApplicationServices.UnhandledExceptionEventArgs e)
        {
            LogPanicException("Application base, unhandled exception:", e.Exception);
            if (e.Exception.InnerException != null)
            {
                LogPanicException("Application base, unhandled inner exception:", e.Exception.InnerException);
            }
            throw e.Exception;
        }

        /// <summary>
        /// Trims the name first. Names ending in .txt or .stxt (any case) go to OpenTextAsSpeech,
        /// but only when the TextToSpeech module is present. If that is not the case, or
        /// OpenTextAsSpeech returns false, the file goes to action_SetPlayerFile. A null name fails
        /// in Trim and lands in the catch. Every exception is logged at information level and
        /// swallowed.
        /// </summary>
        public void LoadFile(string fileName)
        {
            try
            {
                fileName = fileName.Trim();
                if ((fileName != null) && (fileName.ToLowerInvariant().EndsWith(".txt") || fileName.ToLowerInvariant().EndsWith(".stxt")) && InThisModule(moduleFeatureTypes.TextToSpeech) && OpenTextAsSpeech(fileName))
                {
                    return;
                }
                action_SetPlayerFile(fileName);
            }
            catch (Exception ex)
            {
                Log.LogInformation("Student_main", "LoadFile: " + ex.ToString());
            }
        }

        /// <summary>
        /// Same pattern as the application-base handler: logs the exception and one inner level,
        /// then throws the exception again.
        /// </summary>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            LogPanicException("Application thread, unhandled exception:", e.Exception);
            if (e.Exception.InnerException != null)
            {
                LogPanicException("Application thread, unhandled inner exception:", e.Exception.InnerException);
            }
            throw e.Exception;
        }

        /// <summary>
        /// Logs without rethrowing. For a FileNotFoundException it also logs the missing file name
        /// and FusionLog, the assembly binding log.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            LogPanicException("Current domain, unhandled exception:", ex);
            FileNotFoundException fileNotFound = ex as FileNotFoundException;
            if (fileNotFound != null)
            {
                Log.LogInformation("Student_panic", "Student.exe: file \"" + fileNotFound.FileName + "\" not found! More info at " + fileNotFound.FusionLog);
            }
        }

        /// <summary>
        /// Upper-cases the argument and checks fixedArgumentTable in order for the first entry that
        /// is a prefix of it. A match at index i returns ArgumentType value i+1; no match returns
        /// None. A match at index 0 gives (ArgumentType)1. Table entries must be upper case to
        /// match at all, and an earlier entry that is a prefix of a later one shadows it.
        /// </summary>
        private static ArgumentType fixedArgument(string argument)
        {
            ArgumentType result = ArgumentType.None;
            argument = argument.ToUpperInvariant();
            int i = 0;
            int last = fixedArgumentTable.Length - 1;
            while (i <= last)
            {
                if (argument.StartsWith(fixedArgumentTable[i]))
                {
                    result = (ArgumentType)(1 + i);
                    break;
                }
                i = i + 1;
            }
            return result;
        }

        /// <summary>
        /// Returns the text after the last '='. "/X=a=b" gives "b", a trailing '=' gives an empty
        /// string, and an argument without '=' gives null.
        /// </summary>
        private static string getArgumentValue(string argument)
        {
            string result = null;
            int equalsIndex = argument.LastIndexOf('=');
            if (equalsIndex != -1 && argument.Length > equalsIndex)
            {
                result = argument.Substring(1 + equalsIndex);
            }
            return result;
        }

        /// <summary>
        /// Opens regPath under the given root. A missing subkey yields keyDefaultValue, a missing
        /// value name yields the default through GetValue, and any exception yields null. The
        /// passed root key is also closed, so the caller cannot reuse it afterwards.
        /// </summary>
        private static object readRegistry(string regPath, RegistryKey registryKey, string keyName, object keyDefaultValue)
        {
            object result = null;
            try
            {
                RegistryKey subKey = registryKey.OpenSubKey(regPath);
                if (subKey != null)
                {
                    result = subKey.GetValue(keyName, keyDefaultValue);
                    Log.LogInformation("Student_main", "readRegistry: " + keyName + " default value would be " + keyDefaultValue);
                    Log.LogInformation("Student_main", "readRegistry: " + keyName + " = " + result);
                    subKey.Close();
                }
                else
                {
                    Log.LogInformation("Student_main", "readRegistry: " + keyName + " settingsSubkey == null");
                    result = keyDefaultValue;
                    Log.LogInformation("Student_main", "readRegistry: " + keyName + " default value would be " + result);
                }
                registryKey.Close();
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Creates the directory when it does not exist and returns its DirectoryInfo. If the
        /// directory already exists, the result is null. Exceptions propagate to the caller.
        /// </summary>
        private static DirectoryInfo testLogPath(string logPath)
        {
            DirectoryInfo result;
            try
            {
                result = null;
                if (!Directory.Exists(logPath))
                {
                    result = Directory.CreateDirectory(logPath);
                }
            }
            catch
            {
                throw;
            }
            return result;
        }

        /// <summary>
        /// Runs the WQL query "SELECT * FROM " + device and logs every returned instance's local
        /// properties, those declared on the class itself, as " Name:Value". A null value logs as
        /// an empty string. Query errors propagate to the caller.
        /// </summary>
        private static void systemQuery(string logString, string device)
        {
            try
            {
                ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM " + device);
                if (managementObjectSearcher != null)
                {
                    Log.LogInformation(logString, device + " WMI class:");
                    foreach (ManagementObject managementObject in managementObjectSearcher.Get())
                    {
                        foreach (PropertyData propertyData in managementObject.Properties)
                        {
                            if (propertyData.IsLocal)
                            {
                                Log.LogInformation(logString, " " + propertyData.Name + ":" + propertyData.Value?.ToString());
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Maps Win32NT versions by major.minor: 5.1 gives XP, 6.0 Vista, 6.1 Windows7 and 6.2
        /// Windows8. Everything else, including 6.3, 10.x and non-NT platforms, gives none.
        /// </summary>
        private static SupportedOSVersionType SupportedOSVersion()
        {
            SupportedOSVersionType result = SupportedOSVersionType.none;
            OperatingSystem osVersion = Environment.OSVersion;
            if (osVersion.Platform == PlatformID.Win32NT)
            {
                int major = osVersion.Version.Major;
                if (major == 5)
                {
                    if (osVersion.Version.Minor == 1)
                    {
                        result = SupportedOSVersionType.XP;
                    }
                }
                else if (major == 6)
                {
                    switch (osVersion.Version.Minor)
                    {
                        case 0:
                            result = SupportedOSVersionType.Vista;
                            break;
                        case 1:
                            result = SupportedOSVersionType.Windows7;
                            break;
                        case 2:
                            result = SupportedOSVersionType.Windows8;
                            break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// True for Win32NT 5.0, 5.1 and 5.2 and for any 6.x minor version. For example, 6.3 is
        /// true while 10.0 and non-NT platforms are false.
        /// </summary>
        private static bool SupportedOS()
        {
            bool result = false;
            OperatingSystem osVersion = Environment.OSVersion;
            switch (osVersion.Platform)
            {
                case PlatformID.Win32NT:
                    switch (osVersion.Version.Major)
                    {
                        case 5:
                            if ((osVersion.Version.Minor == 0) || (osVersion.Version.Minor == 1) || (osVersion.Version.Minor == 2))
                            {
                                result = true;
                            }
                            break;
                        case 6:
                            result = true;
                            break;
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// The source name comes from the "Event Source" value under HKLM at registryPath. With no
        /// such value, nothing is written. The source is registered under the Application log the
        /// first time, which needs administrative rights. Errors from registration or writing
        /// propagate.
        /// </summary>
        private static void writeToWindowsEventLog(string registryPath, string eventStr)
        {
            string eventSource = null;
            try
            {
                eventSource = (string)readRegistry(registryPath, Registry.LocalMachine, "Event Source", null);
            }
            catch
            {
                throw;
            }
            if (eventSource == null)
            {
                return;
            }
            try
            {
                if (!EventLog.SourceExists(eventSource))
                {
                    EventLog.CreateEventSource(eventSource, "Application");
                }
                EventLog eventLog = new EventLog();
                eventLog.Source = eventSource;
                eventLog.WriteEntry(eventStr, EventLogEntryType.Information);
                eventLog.Dispose();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns 0 when startup should continue and 6 when this instance has handed off and
        /// should stop. The branches run in order and each can overwrite the result. With kill and
        /// replace both set, the result is 0, so startup continues once the old process exits. If a
        /// file is also passed and a window of the running instance was found, the result goes
        /// back to 6.
        /// </summary>
        private static int parameterPassing(string startupLogString, MainParameters mParams)
        {
            // found is true only when the earlier instance reported its own main window. wHandle
            // can still be nonzero when found is false, because of the FindWindow fallback in
            // GetPreviousInstance.
            int result = 0;
            bool found = GetPreviousInstance(out IntPtr wHandle, out Process process);
            if (wHandle != IntPtr.Zero || process != null)
            {
                Log.LogInformation(startupLogString, " Main/parameterPassing Application instance exits.");
            }
            else
            {
                return 0;
            }
            if (mParams.KillInstance)
            {
                Log.LogInformation(startupLogString, "Sending WM_MY_KILLAPPMESSAGE to existing application.");
                // With a known main window, the instance is asked to quit via
                // WM_MY_KILLAPPMESSAGE, and SendMessage waits until that window has processed it.
                // Without one, the process is killed outright.
                if (found)
                {
                    SendMessage(wHandle, WM_MY_KILLAPPMESSAGE, IntPtr.Zero, IntPtr.Zero);
                }
                else if (process != null)
                {
                    process.Kill();
                }
                result = 6;
            }
            if (mParams.ReplaceInstance)
            {
                // Polls every 100 ms for up to 15000 ms, but only when both the process and its
                // main window were found. If the process is still running, the event is logged and
                // startup continues anyway.
                if (process != null && found)
                {
                    DateTime now = DateTime.Now;
                    while (!process.HasExited && (DateTime.Now - now).TotalMilliseconds < 15000.0)
                    {
                        Thread.Sleep(100);
                    }
                    if (!process.HasExited)
                    {
                        Log.LogInformation("Student_main", "Was not able to shut down previous process. We might have a problem!");
                    }
                }
                result = 0;
            }
            // The file name is copied as UTF-16 without a terminating null, so "a.wav" becomes 10
            // bytes and the receiver must rely on cbData for the length. SendMessage returns only
            // after the target has handled WM_COPYDATA, which is why the buffer can be freed right
            // afterwards.
            if (mParams.ArgumentFile.Length > 0 && wHandle != IntPtr.Zero)
            {
                Log.LogInformation("Student_main", "Student: Passing file as a parameter to existing instance: " + mParams.ArgumentFile.ToString());
                int byteCount = Encoding.Unicode.GetByteCount(mParams.ArgumentFile.ToString());
                byte[] bytes = Encoding.Unicode.GetBytes(mParams.ArgumentFile.ToString());
                IntPtr buffer = Marshal.AllocCoTaskMem(byteCount);
                Marshal.Copy(bytes, 0, buffer, byteCount);
                var copyData = default(COPYDATASTRUCT);
                copyData.dwData = IDDWDATA_OPENFILE;
                copyData.cbData = byteCount;
                copyData.lpData = buffer;
                Log.LogInformation(startupLogString + "_startup", "Sending data to existing application: \"" + mParams.ArgumentFile.ToString() + "\"");
                SendMessage(wHandle, WM_COPYDATA, IntPtr.Zero, ref copyData);
                Marshal.FreeCoTaskMem(buffer);
                result = 6;
            }
            return result;
        }

        /// <summary>
        /// Counts processes with this process's name that have NCommon.dll loaded, the current one
        /// included, and returns true when more than one does. Any exception, such as one raised
        /// while reading another process's module list, leaves the result false.
        /// </summary>
        private static bool activatePrevInstance()
        {
            bool result = false;
            try
            {
                Process[] processesByName = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
                int count = 0;
                int lastProcess = processesByName.Length - 1;
                for (int i = 0; i <= lastProcess; i++)
                {
                    int lastModule = processesByName[i].Modules.Count - 1;
                    for (int j = 0; j <= lastModule; j++)
                    {
                        if (processesByName[i].Modules[j].ModuleName.Equals("NCommon.dll"))
                        {
                            count++;
                            break;
                        }
                    }
                }
                if (count > 1)
                {
                    result = true;
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Only the first same-named process whose id differs from the current one is compared.
        /// Both process tokens are opened and the two account names are compared; the identities
        /// and token handles are released afterwards.
        /// </summary>
        private static bool isSameUser()
        {
            bool result = false;
            int i = 0;
            Process currentProcess = Process.GetCurrentProcess();
            Process[] processesByName = Process.GetProcessesByName(currentProcess.ProcessName);
            if (processesByName.Length > 1)
            {
                for (; i < processesByName.Length && processesByName[i].Id == currentProcess.Id; i++)
                {
                }
                IntPtr otherTokenHandle = IntPtr.Zero;
                IntPtr ownTokenHandle = IntPtr.Zero;
                OpenProcessToken(currentProcess.Handle, 8, ref ownTokenHandle);
                OpenProcessToken(processesByName[i].Handle, 8, ref otherTokenHandle);
                WindowsIdentity ownIdentity = new WindowsIdentity(ownTokenHandle);
                WindowsIdentity otherIdentity = new WindowsIdentity(otherTokenHandle);
                if (ownIdentity.Name.Equals(otherIdentity.Name))
                {
                    result = true;
                }
                ownIdentity.Dispose();
                otherIdentity.Dispose();
                CloseHandle(ownTokenHandle);
                CloseHandle(otherTokenHandle);
            }
            return result;
        }

        /// <summary>
        /// A nonzero reply to WM_MY_SHOWAPPMESSAGE is logged as a failure. Whether or not the
        /// message was sent, a found process that is not responding is then killed, and a failed
        /// kill is only logged.
        /// </summary>
        private static void tellPreviousInstanceToShowUp()
        {
            GetPreviousInstance(out IntPtr wHandle, out Process process);
            if (wHandle != IntPtr.Zero)
            {
                Log.LogInformation("Student_main", "Student: Sending info to previous instance to show up...");
                if (SendMessage(wHandle, WM_MY_SHOWAPPMESSAGE, IntPtr.Zero, IntPtr.Zero) != 0)
                {
                    Log.LogError("Student_main", "Student: Sending info to previous instance failed! ");
                }
            }
            else
            {
                Log.LogError("Student_main", "Student: Sending info to previous instance failed! ----> Previous window handle NOT found");
            }
            if (process != null && !process.Responding)
            {
                Log.LogError("Student_main", "Student: previous instance is not responding -> forcefully kill it");
                try
                {
                    process.Kill();
                }
                catch (Exception ex)
                {
                    Log.LogError("Student_main", "Student: failed to kill previous instance, exception " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Considers only other processes with the same name whose executable path matches this
        /// one, compared in upper case, and takes the first of them. When that process reports no
        /// main window, the handle comes from FindWindow with the brand application name as title
        /// and the result stays false. The process is returned in both cases. With no match, the
        /// outputs are zero and null and the result is false.
        /// </summary>
        private static bool GetPreviousInstance(out IntPtr windowHandle, out Process process)
        {
            bool result = false;
            windowHandle = IntPtr.Zero;
            process = null;
            IntPtr mainWindowHandle = IntPtr.Zero;
            Process currentProcess = Process.GetCurrentProcess();
            Process[] processesByName = Process.GetProcessesByName(currentProcess.ProcessName);
            foreach (Process candidate in processesByName)
            {
                if (candidate.Id == currentProcess.Id || !candidate.MainModule.FileName.ToUpperInvariant().Equals(currentProcess.MainModule.FileName.ToUpperInvariant()))
                {
                    continue;
                }

                if (candidate.MainWindowHandle == IntPtr.Zero)
                {
                    mainWindowHandle = FindWindow(null, Brand.Brand.ApplicationName);
                }
                else
                {
                    mainWindowHandle = candidate.MainWindowHandle;
                    result = true;
                }
                process = candidate;
                windowHandle = mainWindowHandle;
                Log.LogInformation("Student_main", "Student: Previous instance window handle found. ProcessID = " + candidate.Id.ToString());
                break;
            }
            return result;
        }

        /// <summary>
        /// In lite connection mode, a reconnect happens only when the query dialog returns true and
        /// the entered server differs from readServer(). Otherwise the general server-change query
        /// window is shown.
        /// </summary>
        private void menuChangeServer_Click(object sender, EventArgs e)
        {
            if (uiData.LiteConnectionModeEnabled)
            {
                string text = "";
                if (liteConnectionQueryWindowShow(ref text) && readServer() != text)
                {
                    ReConnect(text);
                }
            }
            else
            {
                queryWindowShow(QueryWindowType.ServerChange);
            }
        }

        private void timerStartup_Tick(object sender, EventArgs e)
        {
            // One-shot timer: it disables itself before repainting the form.
            timerStartup.Enabled = false;
            Invalidate();
        }

        private void timerTest_Tick(object sender, EventArgs e)
        {
            // One-shot timer that widens screenTransferWin by one and restores it, triggering a
            // resize while leaving the net width unchanged.
            timerTest.Enabled = false;
            int width = screenTransferWin.Width;
            screenTransferWin.Width = width + 1;
            screenTransferWin.Width = width;
        }

        private void cApi_ConnectivityEventsLicense(LicenseReply e)
        {
            // Re-queues itself on the UI thread with BeginInvoke. Success clears the license error
            // property. The three listed errors store the result under Names.License._Error and
            // return before the action is handled. Any other result goes on to the action switch.
            if (InvokeRequired)
            {
                BeginInvoke(new FloatingLicenseCallback(cApi_ConnectivityEventsLicense), e);
                return;
            }
            switch (e.Result)
            {
                case Result.Success:
                    cApi.RemoveMyStmProperty("licenseError");
                    break;
                case Result.Error_LicenseExists:
                case Result.Error_NoneAvailable:
                case Result.Error_NoLicense:
                    cApi.SetMyStmProperty(Names.License._Error.ToString(), e.Result);
                    return;
            }
            switch (e.Action)
            {
                case Command.Lease:
                    // On lease, the about text becomes the license name and user on two lines, and
                    // the classroom change held in classroomChange_Classroom is carried out.
                    aboutLicenseText = e.License.LicenseName + "\n" + e.License.LicenseUser;
                    if (aboutWindowControl != null)
                    {
                        aboutWindowControl.SetPropertyText(AboutWindowControlType.LicenseText, aboutLicenseText);
                    }
                    ClassRoomChange(classroomChange_Classroom);
                    break;
                case Command.Release:
                    aboutLicenseText = "";
                    if (aboutWindowControl != null)
                    {
                        aboutWindowControl.SetPropertyText(AboutWindowControlType.LicenseText, aboutLicenseText);
                    }
                    // On release, the context is switched to the corridor, unless cApi is null or
                    // the corridor is already the current context.
                    if (cApi != null && !cApi.IsCurrentContext(GetCorridorName()))
                    {
                        ClassRoomChange(GetCorridorName());
                    }
                    break;
            }
        }

        private void licLeaseLicense()
        {
            // A non-null Postfix is appended after an underscore, so Postfix "2" gives "<instance
            // name>_2"; otherwise uiData.Empty is appended. The product code comes from
            // classroomChange_ProductID, and the reply arrives in cApi_ConnectivityEventsLicense
            // as a Lease action.
            string licenseName = Brand.Brand.LicenseInstanceName + ((uiData.Postfix != null) ? ("_" + uiData.Postfix) : uiData.Empty);
            Log.LogInformation("Student_main", "Leasing license for " + licenseName + " " + classroomChange_ProductID + "...");
            string productCode = GetProductCode((GUICommon.Enums.ProductID)classroomChange_ProductID);
            cApi.LicenseLease(productCode, licenseName);
        }

        private void licReleaseLicense()
        {
            Log.LogInformation("Student_main", "Releasing license...");
            // Uses the same product code as the lease. The reply arrives in
            // cApi_ConnectivityEventsLicense as a Release action, which clears the about text.
            string productCode = GetProductCode((GUICommon.Enums.ProductID)classroomChange_ProductID);
            cApi.LicenseRelease(productCode);
        }
    }
}
