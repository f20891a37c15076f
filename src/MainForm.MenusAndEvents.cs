/*
 * Handles the main window's menu commands, player-control events, connectivity callbacks and
 * pop-up window buttons, mostly by passing work to cApi. Many calls are asynchronous: a method
 * hands cApi a callback, and each callback that touches controls first checks InvokeRequired and
 * re-posts itself with BeginInvoke so that it runs on the UI thread. sM.FileChanged tracks unsaved
 * work. Recording, clearing tracks, bookmarks and HTML annotations set it, and a successful open
 * or save, or File New, clears it. currentFileName holds the last opened or saved path, and Save,
 * the open callback and the file watcher all read it. A collect request runs as a chain: the
 * connection event fills a queue, BeginCollect saves the recording to a temporary file, and
 * collectSaveCallback starts a worker thread to copy it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CMCCommon;
using NCommon;
using PlayerControl;
using StudentApplication.Class;
using StudentApplication.Forms;

namespace StudentApplication
{
    public partial class MainForm : LockNotificationForm, Subtitle.PlayerInterface
    {
        #region File menu

        /// <summary>
        /// Starts an empty player session. With unsaved changes it asks first: Yes runs Save, No
        /// discards, and any other answer, such as Cancel, keeps the current work.
        /// </summary>
        private void menuItemNew_Click(object sender, EventArgs e)
        {
            if (sM.FileChanged)
            {
                // The dialog is kept in a form field so that loadPopUpWindowTexts can fill in its
                // texts before it is shown.
                frmDoYouWantToSave = new WantSaveWindow();
                loadPopUpWindowTexts(PopUpWindowTypes.DoYouWantToSave);
                DialogResult answer = frmDoYouWantToSave.ShowDialog(this);
                frmDoYouWantToSave.Dispose();
                frmDoYouWantToSave = null;
                if (answer == DialogResult.Yes)
                {
                    menuItemSave_Click(sender, e);
                }
                // Goes on only after No, or once FileChanged is false again. saveCallback clears
                // the flag, so this check sees the flag as it stands when menuItemSave_Click
                // returns.
                if (answer != DialogResult.No && sM.FileChanged)
                {
                    return;
                }
            }
            // With no current name, the next Save falls through to Save As.
            currentFileName = null;
            // fileOpenCallback also handles the reply to New, so the player display is refreshed
            // and FileChanged is cleared once the new session is ready.
            cApi.PlayerNew(fileOpenCallback);
            sM.FileChanged = false;
        }

        private void menuItemOpen_Click(object sender, EventArgs e)
        {
            // The filter lists audio, video and text types together in one entry, with an "All
            // files" fallback.
            openFileDialog1.Filter = "Media files|*.wav;*.mp3;*.wma;*.mp4;*.avi;*.wmv;*.txt;*.stxt|All files|*.*";
            if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
            {
                LoadFile(openFileDialog1.FileName);
            }
        }

        /// <summary>
        /// Opens a stream by name. Cancel or an empty name does nothing, and the dialog is disposed
        /// in either case.
        /// </summary>
        private void menuItemOpenStream_Click(object sender, EventArgs e)
        {
            frmOpenStreamWindow = new OpenStreamWindow();
            loadPopUpWindowTexts(PopUpWindowTypes.OpenStreamWindow);
            if (frmOpenStreamWindow.ShowDialog(this) == DialogResult.OK && frmOpenStreamWindow.StreamName.Length > 0)
            {
                // action_SetPlayerFile treats any name containing "://" as a stream and skips the
                // file-exists check for it.
                action_SetPlayerFile(frmOpenStreamWindow.StreamName);
            }
            frmOpenStreamWindow.Dispose();
            frmOpenStreamWindow = null;
        }

        private void menuItemSave_Click(object sender, EventArgs e)
        {
            // Reuses the current name only while that file still exists on disk.
            // myFilesWatcher_Handler clears the name when the file is deleted, so a deleted file
            // leads to Save As.
            if (currentFileName != null && File.Exists(currentFileName))
            {
                saveFile(currentFileName);
            }
            else
            {
                menuItemSaveAs_Click(sender, e);
            }
        }

        /// <summary>
        /// Save as: the file types the module may save, in the stored sample rate, bits and
        /// channels; a WMA save asks for the profile first.
        /// </summary>
        private void menuItemSaveAs_Click(object sender, EventArgs e)
        {
            // Each format is offered only when the module has that save feature. For example, WAV
            // and MP3 alone give "WAV|*.wav|MP3|*.mp3".
            List<string> filters = new List<string>();
            if (InThisModule(moduleFeatureTypes.saveAsWAV)) filters.Add("WAV|*.wav");
            if (InThisModule(moduleFeatureTypes.saveAsMP3)) filters.Add("MP3|*.mp3");
            if (InThisModule(moduleFeatureTypes.saveAsWMA)) filters.Add("WMA|*.wma");
            // A module with no save feature gets no dialog at all.
            if (filters.Count == 0)
                return;
            saveFileDialog1.Filter = string.Join("|", filters);
            if (saveFileDialog1.ShowDialog(this) != DialogResult.OK)
                return;
            string fileName = saveFileDialog1.FileName;
            // The extension check ignores case, so "Lesson.WMA" also asks for a profile.
            if (fileName.ToLowerInvariant().EndsWith(".wma"))
            {
                frmWmaProfileSelection = new ProfileSelectionWindow();
                loadPopUpWindowTexts(PopUpWindowTypes.WmaProfileSelection);
                DialogResult answer = frmWmaProfileSelection.ShowDialog(this);
                // The profile is logged whatever the answer, including Cancel.
                Logger.LoggerClient.Log.LogInformation(logIdPrefix + "_action", "WMA profile " + frmWmaProfileSelection.SelectedProfile);
                frmWmaProfileSelection.Dispose();
                frmWmaProfileSelection = null;
                // Cancelling the profile window cancels the whole save.
                if (answer != DialogResult.OK)
                    return;
            }
            saveFile(fileName);
        }

        /// <summary>
        /// Saves in the format stored by the settings window: sample rate, bits per sample and
        /// channels, read back as integers. The wait pop-up stays up until saveCallback hides it.
        /// </summary>
        private void saveFile(string fileName)
        {
            int sampleRate = Convert.ToInt32(myDataReader.Get(DataReader.ReaderDataType.SaveSampleRate));
            int bits = Convert.ToInt32(myDataReader.Get(DataReader.ReaderDataType.SaveBitsPerSample));
            int channels = Convert.ToInt32(myDataReader.Get(DataReader.ReaderDataType.SaveChannel));
            showWaitPopup(waitPopupType.Save);
            cApi.PlayerSave(saveCallback, fileName, sampleRate, bits, channels);
        }

        /// <summary>
        /// Runs after PlayerSave finishes and moves itself to the UI thread before touching the
        /// pop-up and the player control.
        /// </summary>
        private void saveCallback(object returnValue)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new FunctionCallback(saveCallback), returnValue);
                return;
            }
            // The wait pop-up is hidden whether the save succeeded or failed.
            InvokeHideWaitPopup();
            if ((TError)returnValue == TError.SUCCESS)
            {
                // The saved name is read from the player interface, not from the name passed to
                // saveFile, so currentFileName follows what the player reports.
                currentFileName = cApi.GetPlayerInterface().FileName;
                sM.FileChanged = false;
                playerUI.SetProperty(PropertyType.FileName, Path.GetFileName(currentFileName));
            }
            else
            {
                // A failed save is only logged. FileChanged and currentFileName stay as they were,
                // so the work still counts as unsaved.
                Logger.LoggerClient.Log.LogError(logIdPrefix + "_error", "Saving failed");
            }
        }

        /// <summary>
        /// The homework window is modeless and kept as a single instance; a second click raises the
        /// window that is already open.
        /// </summary>
        private void menuItemReturnHomework_Click(object sender, EventArgs e)
        {
            if (frmHomeworkReturnWindow != null && !frmHomeworkReturnWindow.IsDisposed)
            {
                frmHomeworkReturnWindow.BringToFront();
                return;
            }
            frmHomeworkReturnWindow = new HomeworkReturnWindow();
            loadPopUpWindowTexts(PopUpWindowTypes.HomeworkReturnWindow);
            frmHomeworkReturnWindow.SendFiles += frmHomeworkReturnWindow_SendFiles;
            // The closed window clears the field, so the next click builds a fresh window.
            frmHomeworkReturnWindow.FormClosed += (s, a) => frmHomeworkReturnWindow = null;
            frmHomeworkReturnWindow.Show(this);
        }

        /// <summary>
        /// Sends the chosen files one after another. Each file shows Sending first, then Delivered
        /// or Error depending on the bool that SendHomework returns.
        /// </summary>
        private void frmHomeworkReturnWindow_SendFiles(object sender, HomeworkSendEventArgs e)
        {
            foreach (string file in e.Files)
            {
                frmHomeworkReturnWindow.SetFileStatus(file, HRControlType.StatusSending);
                bool sent = cApi.SendHomework(file);
                frmHomeworkReturnWindow.SetFileStatus(file, sent ? HRControlType.StatusDelivered : HRControlType.StatusError);
            }
        }

        /// <summary>
        /// Asks for confirmation first; only Yes clears the student tracks.
        /// </summary>
        private void menuItemClearStudentTracks_Click(object sender, EventArgs e)
        {
            frmDoYouWantToClearStudentTracks = new WantSaveWindow();
            loadPopUpWindowTexts(PopUpWindowTypes.DoYouWantToClearStudentTracks);
            DialogResult answer = frmDoYouWantToClearStudentTracks.ShowDialog(this);
            frmDoYouWantToClearStudentTracks.Dispose();
            frmDoYouWantToClearStudentTracks = null;
            if (answer == DialogResult.Yes)
            {
                // No callback is passed. The file is marked changed at once, without waiting for a
                // result.
                cApi.ClearStudentTrack(null);
                sM.FileChanged = true;
            }
        }

        /// <summary>
        /// Exit: blocked by the NoExit setting, the window then goes to the tray.
        /// </summary>
        private void menuItemExit_Click(object sender, EventArgs e)
        {
            // When readExitFake returns true, the window is hidden and the program keeps running.
            if (readExitFake())
            {
                toggleHidden(true, false);
                return;
            }
            // exitApproved is set before Exit runs, so the approval is already recorded while Exit
            // executes.
            exitApproved = true;
            Exit();
        }

        private void MainForm_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops are accepted, as a copy. Any other dragged data shows the no-drop
            // effect.
            e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void MainForm_DragDrop(object sender, DragEventArgs e)
        {
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            // Only the first dropped file is loaded; the rest are ignored.
            if (files != null && files.Length > 0)
            {
                LoadFile(files[0]);
            }
        }

        #endregion

        #region Tools and Help menus

        /// <summary>
        /// Choosing a classroom stores its name and then leases a licence. Cancel or an empty name
        /// changes nothing.
        /// </summary>
        private void menuItemTutorSelection_Click(object sender, EventArgs e)
        {
            frmTutorSelectionWindow = new TutorSelectionWindow();
            loadPopUpWindowTexts(PopUpWindowTypes.TutorSelectionWindow);
            if (frmTutorSelectionWindow.ShowDialog(this) == DialogResult.OK && frmTutorSelectionWindow.ClassroomName.Length > 0)
            {
                classroomChange_Classroom = frmTutorSelectionWindow.ClassroomName;
                licLeaseLicense();
            }
            frmTutorSelectionWindow.Dispose();
            frmTutorSelectionWindow = null;
        }

        private void menuItemAudioWizard_Click(object sender, EventArgs e)
        {
            // The result arrives in audioVerifyAudioDevicesCallback, which also re-reads the mixer
            // values.
            cApi.VerifyAudioDevices(audioVerifyAudioDevicesCallback);
        }

        private void menuItemSettings_Click(object sender, EventArgs e)
        {
            settingsWindowShow();
        }

        private void menuItemAdminSettings_Click(object sender, EventArgs e)
        {
            adminSettingsWindowShow();
        }

        private void menuItemPersonalData_Click(object sender, EventArgs e)
        {
            personaldataWindowShow(new GUIMessages.Message(GUIMessages.Message.MessageTypes.PersonalData, ""));
        }

        private void menuItemAudioLineIn_Click(object sender, EventArgs e)
        {
            mixerRecordingLineSelection(MixerControl.StudyAudioDevice.LineIn);
        }

        private void menuItemWhiteBoard_Click(object sender, EventArgs e)
        {
            // The whiteboard is kept as a single instance and is rebuilt only after it has been
            // closed or disposed. Its title is the menu item's text.
            if (frmWhiteBoard == null || frmWhiteBoard.IsDisposed)
            {
                frmWhiteBoard = new WhiteBoardWindow(menuItemWhiteBoard.Text);
                frmWhiteBoard.Show(this);
            }
            // Runs for both a new and an existing window, so a click always brings the whiteboard
            // forward.
            frmWhiteBoard.BringToFront();
        }

        private void menuConnectTo_Click(object sender, EventArgs e)
        {
            queryWindowShow(QueryWindowType.ServerName);
        }

        private void menuDisconnect_Click(object sender, EventArgs e)
        {
            // Closes the classroom connection; apiCB_CallbackConnection then gets the Disconnected
            // event and updates the status.
            cApi.Close();
        }

        private void menuItemHelp_Click(object sender, EventArgs e)
        {
            // Help is read from Student.html in the start directory. If that file is absent, the
            // request is only logged.
            string help = Path.Combine(uiData.ApplicationStartDirectory, "Student.html");
            if (File.Exists(help))
                Help.ShowHelp(this, help);
            else
                Logger.LoggerClient.Log.LogInformation("Student_main", "No help file " + help);
        }

        private void menuItemAbout_Click(object sender, EventArgs e)
        {
            aboutWindowShow();
        }

        private void ShowTTSWindow(string file)
        {
            // The script name is taken relative to the start directory. OpenTextAsSpeech returns
            // false when the file does not exist, and that case is logged.
            string path = Path.Combine(uiData.ApplicationStartDirectory, file);
            if (!OpenTextAsSpeech(path))
            {
                Logger.LoggerClient.Log.LogInformation("Student_main", "No text-to-speech script " + path);
            }
        }

        #endregion

        #region Server connection

        private string readServer()
        {
            // Returns null when no data reader exists yet; otherwise returns the stored server
            // name as a string.
            return myDataReader == null ? null : Convert.ToString(myDataReader.Get(DataReader.ReaderDataType.ServerName));
        }

        /// <summary>
        /// Asks for the classroom server; OK stores the name and connects to it.
        /// </summary>
        private void queryWindowShow(QueryWindowType type)
        {
            // Only one query window exists at a time; a second request raises the one that is
            // open.
            if (frmQueryWindow != null && !frmQueryWindow.IsDisposed)
            {
                frmQueryWindow.BringToFront();
                return;
            }
            frmQueryWindow = new QueryWindow();
            // The same QueryWindow class serves both cases. Only its texts differ, and these are
            // chosen by the requested type.
            loadPopUpWindowTexts(type == QueryWindowType.ServerName ? PopUpWindowTypes.ServerQueryWindow : PopUpWindowTypes.ServerChangeWindow);
            // The handler captures type, so a window opened for ServerChange reconnects and one
            // opened for ServerName connects. It reacts only to OK.
            frmQueryWindow.FormClosed += (s, e) =>
            {
                QueryWindow window = (QueryWindow)s;
                // Clearing the field before connecting lets a later request open a new window.
                frmQueryWindow = null;
                if (window.DialogResult == DialogResult.OK)
                {
                    if (type == QueryWindowType.ServerChange)
                        ReConnect(window.ServerName);
                    else
                        Connect(window.ServerName);
                }
            };
            frmQueryWindow.StartPosition = FormStartPosition.CenterScreen;
            // The window copies the main form's current TopMost so that it is not hidden behind
            // it.
            frmQueryWindow.TopMost = TopMost;
            // Show is posted to run later. The null check skips it if the field has been cleared
            // in the meantime.
            BeginInvoke(new MethodInvoker(() =>
            {
                if (frmQueryWindow != null)
                    frmQueryWindow.Show(this);
            }));
        }

        /// <summary>
        /// Modal server query. server is changed only on OK with a non-empty name, and the return
        /// value says whether it was.
        /// </summary>
        private bool liteConnectionQueryWindowShow(ref string server)
        {
            frmLiteQueryWindow = new QueryWindow();
            loadPopUpWindowTexts(PopUpWindowTypes.LiteServerQueryWindow);
            bool ok = frmLiteQueryWindow.ShowDialog(this) == DialogResult.OK && frmLiteQueryWindow.ServerName.Length > 0;
            if (ok)
                server = frmLiteQueryWindow.ServerName;
            frmLiteQueryWindow.Dispose();
            frmLiteQueryWindow = null;
            return ok;
        }

        private void Connect(string server)
        {
            // The server is written first, so readServer returns this name afterwards.
            writeServer(server);
            openConnectivity(server, null, null);
        }

        private void ReConnect(string server)
        {
            // Closes the current connection before connecting to the new server.
            cApi.Close();
            Connect(server);
        }

        private void switchToLiteUI()
        {
            StatusAreaWindow1.StatusText = GetLiteTypeStatusText();
        }

        private void ClassRoomChange(string classroom)
        {
            Logger.LoggerClient.Log.LogInformation("Student_main", "ClassRoomChange " + classroom);
            // With no API object or an empty classroom name, the change is only logged.
            if (cApi != null && !string.IsNullOrEmpty(classroom))
            {
                cApi.ChangeContext(classroom);
            }
        }

        #endregion

        #region Player

        private void action_SetPlayerFile(string fileName)
        {
            bool stream = fileName.Contains("://");
            // A missing local file gets a log entry and a status message. currentFileName and the
            // player are left unchanged.
            if (!stream && !File.Exists(fileName))
            {
                Logger.LoggerClient.Log.LogError(logIdPrefix + "_error", "File not found: " + fileName);
                showStatusText(rm.GetString("missingFile") + fileName);
                return;
            }
            showWaitPopup(waitPopupType.Open);
            // The name is stored before the open completes, so fileOpenCallback can log which file
            // failed to open.
            currentFileName = fileName;
            cApi.PlayerOpen(fileOpenCallback, fileName);
        }

        /// <summary>
        /// A text file opened as speech: the player reads it out.
        /// </summary>
        private bool OpenTextAsSpeech(string fileName)
        {
            // A missing file returns false with nothing changed; ShowTTSWindow logs that case.
            if (!File.Exists(fileName))
                return false;
            currentFileName = fileName;
            showWaitPopup(waitPopupType.Open);
            cApi.PlayerOpen(fileOpenCallback, fileName);
            // The state text is set right after the open is requested, before fileOpenCallback
            // runs.
            playerUI.SetProperty(PropertyType.State, "Text to speech");
            return true;
        }

        /// <summary>
        /// Completion of PlayerOpen and PlayerNew. The opening pop-up is removed whether the open
        /// succeeded or failed.
        /// </summary>
        private void fileOpenCallback(object returnValue)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new FunctionCallback(fileOpenCallback), returnValue);
                return;
            }
            OpeningPopupRemove();
            PlayerEngine.MediaPlayer player = cApi.GetPlayerInterface();
            // On failure the error is logged and the display keeps its previous file, length and
            // position.
            if ((TError)returnValue != TError.SUCCESS)
            {
                Logger.LoggerClient.Log.LogError(logIdPrefix + "_error", "Opening failed: " + currentFileName);
                return;
            }
            // A player with no file name shows an empty name rather than failing in
            // Path.GetFileName.
            playerUI.SetProperty(PropertyType.FileName, player.FileName == null ? "" : Path.GetFileName(player.FileName));
            playerUI.SetProperty(PropertyType.Length, player.Length);
            playerUI.SetProperty(PropertyType.Position, player.Position);
            // A freshly opened file counts as unchanged.
            sM.FileChanged = false;
        }

        private void playerSetPosition(long position)
        {
            cApi.PlayerSetPosition(playerSetPositionCallback, position);
        }

        /// <summary>
        /// There is no switch to the UI thread here, so errorFound runs on whichever thread
        /// delivers the callback.
        /// </summary>
        private void playerSetPositionCallback(object returnValue)
        {
            if ((TError)returnValue != TError.SUCCESS)
            {
                errorFound(ErrorType.PlayerSetPosition, null);
            }
        }

        private void playerStop(playerActionType type)
        {
            // playerStopCallback shows the player's state once the stop has finished.
            cApi.PlayerStop(playerStopCallback);
        }

        private int getUpdatePositionInterval(playerActionType type)
        {
            // Returns 100 for play and 250 for every other action type.
            return type == playerActionType.play ? 100 : 250;
        }

        /// <summary>
        /// Bitmaps marks the selected recording source button; Texts reloads the tooltips.
        /// </summary>
        private void updateButton(PlayerControl.ControlType type, speakButtonUpdateType update)
        {
            // Speak maps to the Speak texts, and any other control type maps to Record.
            if (update == speakButtonUpdateType.Texts)
            {
                updatePlayerTexts(type == PlayerControl.ControlType.Speak ? playerControlType.Speak : playerControlType.Record);
                return;
            }
            // Any update other than Texts sends the RecordSource command with the given control
            // type.
            playerUI.SetCommand(PlayerControl.CommandType.RecordSource, type);
        }

        /// <summary>
        /// returnValue is used only to re-post the call. The state shown is read from the player
        /// interface.
        /// </summary>
        private void playerStartCallback(object returnValue)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new PlayerStartCallback(playerStartCallback), returnValue);
                return;
            }
            playerUI.SetProperty(PropertyType.State, cApi.GetPlayerInterface().State.ToString());
        }

        /// <summary>
        /// Shared by stop and pause. Like the start callback, it shows the player's current state
        /// rather than returnValue.
        /// </summary>
        private void playerStopCallback(object returnValue)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new PlayerStopCallback(playerStopCallback), returnValue);
                return;
            }
            playerUI.SetProperty(PropertyType.State, cApi.GetPlayerInterface().State.ToString());
        }

        /// <summary>
        /// The player control's own buttons: play, stop, record, bookmark and the recording
        /// source buttons (1 line in, 2 microphone, 3 stereo mix).
        /// </summary>
        private void playerUI_EventPlayer(object sender, PlayerUIEventArgs e)
        {
            // Play and record report through playerStartCallback, and stop and pause through
            // playerStopCallback, so the state label follows each action.
            switch (e.Action)
            {
                case PropertyType.playerplay:
                    cApi.PlayerStart(playerStartCallback);
                    break;
                case PropertyType.playerstop:
                    playerStop(playerActionType.play);
                    break;
                case PropertyType.playerpause:
                    cApi.PlayerPause(playerStopCallback);
                    break;
                case PropertyType.playerspeak:
                    cApi.PlayerRecord(playerStartCallback);
                    // The file is marked changed when recording is requested, not when it is
                    // confirmed.
                    sM.FileChanged = true;
                    break;
                case PropertyType.Bookmark:
                    // The index is stored so that the bookmark name window can find it later, and
                    // it is also passed along to PlayerGetPosition as the call's parameter.
                    uiData.BookmarkIndex = e.Index;
                    cApi.PlayerGetPosition(setBookmarkCallback, e.Index);
                    break;
                case PropertyType.VoicerecorderInsert:
                    // The index is 1-based, so 1 selects line in, 2 the microphone and 3 stereo
                    // mix. An index of 0 or above 3 is ignored.
                    MixerControl.StudyAudioDevice[] sources = { MixerControl.StudyAudioDevice.LineIn, MixerControl.StudyAudioDevice.Microphone, MixerControl.StudyAudioDevice.StereoMix };
                    if (e.Index >= 1 && e.Index <= sources.Length)
                        mixerRecordingLineSelection(sources[e.Index - 1]);
                    break;
            }
        }

        /// <summary>
        /// returnValue carries the bookmark index as Parameter together with the position. The pair
        /// is sent as "index|position", for example "3|15000".
        /// </summary>
        private void createBookmarkAnnotationCallback(object returnValue)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new FunctionCallback(createBookmarkAnnotationCallback), returnValue);
                return;
            }
            ConnectivityApi.PlayerReturnValueEventArgs bookmark = (ConnectivityApi.PlayerReturnValueEventArgs)returnValue;
            int index = (int)bookmark.Parameter;
            playerUI.SetProperty(PropertyType.BookmarkPosition, index + "|" + bookmark.Position);
            sM.FileChanged = true;
            // A bookmark that has no name yet opens the name window; that window's OK handler
            // later reads the index from uiData.BookmarkIndex.
            if (playerUI.GetPropertyString(PropertyType.Bookmark, index).Length == 0)
            {
                bookmarkNameWindowShow();
            }
        }

        /// <summary>
        /// On OK the bookmark takes the entered name, and an annotation is created with the
        /// position read back from the player control. The window closes for every button.
        /// </summary>
        private void BookmarkNameWindowControl_EventButton(object sender, PopupButtonEventArgs e)
        {
            if (e.Button == PopupButton.Ok)
            {
                // The index comes from uiData.BookmarkIndex, stored when the bookmark button was
                // pressed, because the pop-up event does not carry it.
                int index = uiData.BookmarkIndex;
                playerUI.SetProperty(PropertyType.Bookmark, index + "|" + e.Text);
                cApi.CreateBookmarkAnnotation(null, index, playerUI.GetPropertyLong(PropertyType.BookmarkPosition, index), e.Text);
            }
            BookmarkNameWindowControl.Close();
        }

        private void BookmarkNameWindowControl_Closed(object sender, EventArgs e)
        {
            bookmarkNameWindowRemove();
        }

        /// <summary>
        /// Each player event copies the state, length and position into the player control on the
        /// UI thread.
        /// </summary>
        private void cApi_ConnectivityEventsPlayer(object sender, PlayerCallbackEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventCallback(cApi_ConnectivityEventsPlayer), sender, e);
                return;
            }
            playerUI.SetProperty(PropertyType.State, e.State.ToString());
            playerUI.SetProperty(PropertyType.Length, e.Length);
            playerUI.SetProperty(PropertyType.Position, e.Position);
        }

        /// <summary>
        /// Timeline events update only the position and the length.
        /// </summary>
        private void cApi_ConnectivityEventsTimelineInfo(object sender, PlayerCallbackEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new PlayerTimelineInfoEventHandler(cApi_ConnectivityEventsTimelineInfo), sender, e);
                return;
            }
            playerUI.SetProperty(PropertyType.Position, e.Position);
            playerUI.SetProperty(PropertyType.Length, e.Length);
        }

        /// <summary>
        /// An annotation of the opened file: instructions are shown read-only, an HTML content
        /// opens the exercise window, a bookmark goes to the player control.
        /// </summary>
        private void cApi_ConnectivityEventsAnnotation(object sender, ConnectivityApi.PlayerAnnotationEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ConnectivityApi.PlayerAnnotationCallbackEventHandler(cApi_ConnectivityEventsAnnotation), sender, e);
                return;
            }
            IPlayerAnnotation annotation = e.Annotation;
            switch (annotation.Type)
            {
                case TAnnotationType.Text:
                    // Each text annotation is written to a new randomly named temporary RTF file,
                    // which the instructions window then opens with the annotation's Closable
                    // flag.
                    string rtfFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + "instructions.rtf");
                    File.WriteAllText(rtfFile, annotation.Data);
                    ShowInstructionsWindow(rtfFile, annotation.Closable);
                    break;
                case TAnnotationType.HTML:
                    showExerciseWindow(annotation.Data);
                    break;
                case TAnnotationType.Bookmark:
                    // For bookmarks the Duration value fills the index slot of the "index|value"
                    // strings. The position goes to BookmarkPosition and the Data text to the
                    // bookmark name.
                    playerUI.SetProperty(PropertyType.BookmarkPosition, annotation.Duration + "|" + annotation.Position);
                    playerUI.SetProperty(PropertyType.Bookmark, annotation.Duration + "|" + annotation.Data);
                    break;
            }
        }

        /// <summary>
        /// Opens the exercise window on the content and shows it; a path that opens no window
        /// leaves a closed earlier window alone.
        /// </summary>
        private void showExerciseWindow(string path)
        {
            // false is passed to ShowHtmlWindow, and the window is then shown explicitly if one
            // exists and is not disposed.
            ShowHtmlWindow(path, false);
            if (frmExercise != null && !frmExercise.IsDisposed)
                frmExercise.Show();
        }

        #endregion

        #region Annotation callbacks

        private void addAnnotationsCallback(object returnValue)
        {
            // An error is only logged. Listeners to OnAnnotationsUpdated are still notified, and
            // the opening pop-up is still removed.
            if (((ConnectivityApi.AnnotationOperationEventArgs)returnValue).Error != TError.SUCCESS)
            {
                Logger.LoggerClient.Log.LogError(logIdPrefix + "_error", "Error addAnnotationsCallback this.cApi.AddAnnotations");
            }
            if (OnAnnotationsUpdated != null)
            {
                OnAnnotationsUpdated();
            }
            OpeningPopupRemove();
        }

        private void addHtmlAnnotationCallback(object returnValue)
        {
            if (((ConnectivityApi.AnnotationOperationEventArgs)returnValue).Error != TError.SUCCESS)
            {
                Logger.LoggerClient.Log.LogError(logIdPrefix + "_error", "Error addHtmlAnnotationCallback this.cApi.AddHtmlAnnotation");
            }
            // The file is marked changed even when adding the HTML annotation failed.
            sM.FileChanged = true;
        }

        private void addTextAnnotationCallback(object returnValue)
        {
            if (((ConnectivityApi.AnnotationOperationEventArgs)returnValue).Error != TError.SUCCESS)
            {
                Logger.LoggerClient.Log.LogError(logIdPrefix + "_error", "Error addTextAnnotationCallback this.cApi.AddTextAnnotation");
            }
        }

        private void LoadInstructionFromAnnotations()
        {
            // Asks only for Text annotations; getInstructionAnnotationsCallback uses the first one
            // it gets.
            cApi.GetAnnotationsByType(getInstructionAnnotationsCallback, TAnnotationType.Text);
        }

        private void getInstructionAnnotationsCallback(object returnValue)
        {
            // An empty list yields null, and nothing is loaded. The instructions window is filled
            // only while it is open and not disposed.
            IPlayerAnnotation text = ((List<IPlayerAnnotation>)returnValue).FirstOrDefault();
            if (text != null && frmInstructions != null && !frmInstructions.IsDisposed)
            {
                frmInstructions.LoadRtf(text.Data, text.Closable);
            }
        }

        #endregion

        #region Mixer, volume bar and audio devices

        private void volumebar1_EventVolumebar(object sender, VolumeBarEventArgs e)
        {
            // Each volume-bar property goes to the matching mixer setting.
            MixerControl.Mixer mixer = cApi.Mixer;
            switch (e.Property)
            {
                case VolumeBarProperty.VolumePercentage:
                    // The value is scaled by 1/100000, so 50000 sets 0.5 and 100000 sets 1.0 on
                    // the student input.
                    mixer.SetVolume(MixerControl.StudyAudioDevice.StudentIn, Convert.ToInt64(e.Value) / 100000.0);
                    break;
                case VolumeBarProperty.MuteStatus:
                    // The value is inverted, so true from the bar sets Mute to false.
                    mixer.Mute = !(bool)e.Value;
                    break;
                case VolumeBarProperty.ButtonSideTone:
                    mixer.Sidetone = (bool)e.Value;
                    break;
            }
        }

        /// <summary>
        /// Shows the mixer's state in the volume bar and the player control (and the admin
        /// settings window); the mixer is read at start and after each verification.
        /// </summary>
        private void updateMixerView()
        {
            // Passes seven callbacks, one for each mixer value shown: volume, balance, sidetone,
            // mute and the three recording sources.
            cApi.GetMixerValues(updateVolumeCallback, updateBalanceCallback, updateSideToneCallback, updateVolumeMuteCallback,
                updateRecMicrophoneCallback, updateRecLineInCallback, updateRecStereoMixCallback);
        }

        private void audioVerifyAudioDevicesCallback(object returnValue)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new FunctionCallback(audioVerifyAudioDevicesCallback), returnValue);
                return;
            }
            // The mixer view is refreshed whether verification succeeded or failed.
            updateMixerView();
            if ((TError)returnValue == TError.SUCCESS)
            {
                Logger.LoggerClient.Log.LogInformation("Student_main", "Audio devices verified.");
                showStatusText(rm.GetString("audioDevicesOk"));
            }
            else
            {
                // A failed verification is reported as a recording-device selection error.
                errorFound(ErrorType.SelectRecordingDevice, null);
            }
        }

        private void apiCB_CallbackAudioEvent(object sender, UserInterfaceAudioEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new StmAudioEventCallback(apiCB_CallbackAudioEvent), sender, e);
                return;
            }
            Logger.LoggerClient.Log.LogInformation("Student_main", "Audio event " + e.Event + " " + e.ErrorStr);
        }

        #endregion

        #region Classroom events

        private void apiCB_CallbackConnection(object sender, UserInterfaceNotifyEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ConnectionCallback(apiCB_CallbackConnection), sender, e);
                return;
            }
            Logger.LoggerClient.Log.LogInformation(logIdPrefix + "_event", "Connection event " + e.Event + " " + e.Line);
            // Every connection event is logged above before it is handled here. Events without a
            // case are only logged.
            switch (e.Event)
            {
                case UserInterfaceEvent.Connected:
                    setStatusConnectedDisconnected();
                    // After connecting, the culture is exported and a licence is leased, in that
                    // order.
                    exportCulture();
                    licLeaseLicense();
                    break;
                case UserInterfaceEvent.Disconnected:
                    setStatusConnectedDisconnected();
                    break;
                case UserInterfaceEvent.StudentName:
                    nameLabel.Text = e.Line;
                    SetExerciseStudentName();
                    break;
                case UserInterfaceEvent.Classroom:
                    // The classroom name is stored before the status is refreshed, so the status
                    // shows the new room.
                    classroomChange_Classroom = e.Line;
                    setStatusConnectedDisconnected();
                    break;
                case UserInterfaceEvent.CollectRequest:
                    // The '|'-separated list becomes a queue, so "a.wav|b.wav" gives two paths.
                    // Split always yields at least one element, so BeginCollect has a path to
                    // take.
                    m_FilesToCollect = new Queue<string>(e.Line.Split('|'));
                    m_CollectType = CollectType.Player;
                    BeginCollect();
                    break;
                case UserInterfaceEvent.ExerciseFile:
                    showExerciseWindow(e.Line);
                    break;
                case UserInterfaceEvent.InstructionsFile:
                    ShowInstructionsWindow(e.Line, true);
                    break;
            }
        }

        private void apiCB_CallbackUserMessage(object sender, UserInterfaceMessageEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new StmUserMessageCallback(apiCB_CallbackUserMessage), sender, e);
                return;
            }
            switch (e.Event)
            {
                case UserInterfaceEvent.TutorMessage:
                    // The tutor message is stored in uiData before the window that displays it is
                    // created.
                    uiData.TutorMessage = Convert.ToString(e.Data);
                    tutorMessageWindowShow();
                    break;
                case UserInterfaceEvent.PersonalDataRequest:
                    // The request's Message object is passed on to the personal data window; a
                    // cancel event passes its Message on to close that window.
                    personaldataWindowShow((GUIMessages.Message)e.Data);
                    break;
                case UserInterfaceEvent.PersonalDataCancel:
                    personaldataWindowRemove((GUIMessages.Message)e.Data);
                    break;
            }
        }

        private void apiCB_CallbackSessionMessage(object sender, UserInterfaceSessionEventArgs e)
        {
            Logger.LoggerClient.Log.LogInformation(logIdPrefix + "_event", "Session event " + e.Event);
        }

        private void apiCB_CallbackScreen(object sender, ScreenEventArgs e)
        {
            // Start creates the screen transfer view. Every other event stops timerTest on the UI
            // thread and then removes the view.
            if (e.Event == ScreenEventType.Start)
            {
                screenTransferScreenCreate();
            }
            else
            {
                // Invoke waits until the timer has stopped, so the stop comes before the removal.
                Invoke(new MethodInvoker(timerTest.Stop));
                screenTransferScreenRemove();
            }
        }

        private void cApi_ConnectivityEventFileStartReceive(STM.Events.FileStartEventArgs e)
        {
            // This handler and the ones down to config_CallbackEvent only log the event.
            Logger.LoggerClient.Log.LogInformation(logIdPrefix + "_event", "File receive started " + e.FileName);
        }

        private void cApi_ConnectivityEventFileStartSend(STM.Events.FileStartEventArgs e)
        {
            Logger.LoggerClient.Log.LogInformation(logIdPrefix + "_event", "File send started " + e.FileName);
        }

        private void cApi_ConnectivityEventsFileListReceived(object sender, UserInterfaceNotifyEventArgs e)
        {
            Logger.LoggerClient.Log.LogInformation(logIdPrefix + "_event", "File list received " + e.Line);
        }

        private void cApi_ConnectivityEventsFileShareListReceived(object sender, UserInterfaceNotifyEventArgs e)
        {
            Logger.LoggerClient.Log.LogInformation(logIdPrefix + "_event", "File share list received " + e.Line);
        }

        private void cApi_ConnectivityEventsFileFolderUpdated(object sender, UserInterfaceNotifyEventArgs e)
        {
            Logger.LoggerClient.Log.LogInformation(logIdPrefix + "_event", "File folder updated " + e.Line);
        }

        private void config_CallbackEvent(object sender, RegistryReader.ConfigurationEventArgs e)
        {
            Logger.LoggerClient.Log.LogInformation(logIdPrefix + "_event", "Configuration " + e.Entry + " = " + e.Value);
        }

        /// <summary>
        /// Saves the recording to a temporary file and copies it to the next path the tutor asked
        /// for on a worker thread (threadCollectCopy), which starts the next one while any are left.
        /// </summary>
        private void BeginCollect()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(BeginCollect));
                return;
            }
            // Takes the next path. Whether more paths remain is stored for the copy step.
            m_FileCollectPathName = m_FilesToCollect.Dequeue();
            m_MultipleFilesToCollect = m_FilesToCollect.Count > 0;
            // Each collect saves to its own temporary file, such as "Collect_<random>.wav".
            m_FileTransferTempSave = Path.Combine(Path.GetTempPath(), "Collect_" + Path.GetRandomFileName() + ".wav");
            uiData.SavingEndAction = UserInterfaceData.SaveEndActionType.Collect;
            // The collect status goes through Saving, then Copying, or Error if the save fails.
            cApi.SetStmProperty(StateManagerApi.StmProperty.PlayerCollectStatus, (int)CollectState.Saving);
            // Collect uses a fixed format of 22050, 16 bits and 1 channel instead of the stored
            // save settings.
            cApi.PlayerSave(collectSaveCallback, m_FileTransferTempSave, 22050, 16, 1);
        }

        private void collectSaveCallback(object returnValue)
        {
            // On failure the Error status is set and the chain stops, and any queued paths are not
            // processed.
            if ((TError)returnValue != TError.SUCCESS)
            {
                cApi.SetStmProperty(StateManagerApi.StmProperty.PlayerCollectStatus, (int)CollectState.Error);
                return;
            }
            cApi.SetStmProperty(StateManagerApi.StmProperty.PlayerCollectStatus, (int)CollectState.Copying);
            // The copy runs on a background thread, which does not keep the process alive at exit.
            new System.Threading.Thread(threadCollectCopy) { IsBackground = true }.Start();
        }

        #endregion

        #region Pop-up window events

        private void aboutWindowControl_Closed(object sender, EventArgs e)
        {
            aboutWindowRemove();
        }

        private void MessageWindowControl_Closed(object sender, EventArgs e)
        {
            // The field is cleared only if the closing window is the current one, so closing an
            // older window does not clear the reference to a newer one.
            if (sender == frmStudentMessage)
                frmStudentMessage = null;
        }

        private void frmTutorMessage_Closed(object sender, EventArgs e)
        {
            tutorMessageWindowRemove();
        }

        private void frmPersonaldata_Closed(object sender, EventArgs e)
        {
            personaldataWindowRemove((PersonalDataWindow)sender);
        }

        private void SettingsControlWindow_Closed(object sender, EventArgs e)
        {
            settingsWindowRemove();
        }

        private void MessageWindowControl_EventButton(object sender, PopupButtonEventArgs e)
        {
            // Only Send sends the text to the tutor. The window closes for every button.
            if (e.Button == PopupButton.Send)
            {
                cApi.SendMessage(GUIMessages.Message.MessageTypes.TextMessage, SendTargetType.Tutor, e.Text);
            }
            messageWindowToTutorRemove();
        }

        private void frmTutorMessage_EventButton(object sender, PopupButtonEventArgs e)
        {
            // Reply opens a message window to the tutor with the given text and leaves the tutor
            // message open; any other button closes it.
            if (e.Button == PopupButton.Reply)
            {
                messageWindowToTutorShow(e.Text);
                return;
            }
            tutorMessageWindowRemove();
        }

        /// <summary>
        /// Apply stores the name and position (name and position separated by a new line) and
        /// sends them to the classroom.
        /// </summary>
        private void frmPersonaldata_EventButton(object sender, PopupButtonEventArgs e)
        {
            if (e.Button == PopupButton.Ok)
            {
                // A null text counts as empty. For "Name\r\nRole", the parts trim to "Name" and
                // "Role", and with no second line the position is empty.
                string[] parts = (e.Text ?? "").Split('\n');
                cApi.SetStmProperty(StateManagerApi.StmProperty.UserName, parts[0].Trim());
                cApi.SetStmProperty(StateManagerApi.StmProperty.UserPosition, parts.Length > 1 ? parts[1].Trim() : "");
                // The label shows the same trimmed name that was stored.
                nameLabel.Text = parts[0].Trim();
            }
            personaldataWindowRemove((PersonalDataWindow)sender);
        }

        /// <summary>
        /// Apply stores what changed: the language, always on top, the audio graph and the save
        /// options.
        /// </summary>
        private void SettingsControlWindow_EventButton(object sender, PopupButtonEventArgs e)
        {
            if (e.Button == PopupButton.Ok)
            {
                string culture = settingsControlWindow.SelectedCulture;
                // The language is applied only when one was chosen and it differs from the stored
                // culture. It is then written, read back, exported and the texts are reloaded, in
                // that order.
                if (!string.IsNullOrEmpty(culture) && culture != Convert.ToString(myDataReader.Get(DataReader.ReaderDataType.Culture)))
                {
                    writeCulture(culture);
                    readCulture();
                    exportCulture();
                    loadTranslationTexts();
                }
                bool topMost = settingsControlWindow.GetPropertyBool(SettingsWindowControlType.AlwaysOnTopCheck);
                // Always on top and the audio graph state are written and applied on every OK,
                // changed or not.
                writeTopMost(topMost);
                setTopMost(topMost);
                uiData.AudioGraphShowing = settingsControlWindow.GetPropertyBool(SettingsWindowControlType.AudioGraphCheck);
                writeAudioGraphState(uiData.AudioGraphShowing);
                // The save format is stored only when the module can save in at least one format.
                // saveFile reads these values.
                if (InThisModule(moduleFeatureTypes.saveAsMP3) || InThisModule(moduleFeatureTypes.saveAsWAV) || InThisModule(moduleFeatureTypes.saveAsWMA))
                {
                    myDataReader.Set(DataReader.ReaderDataType.SaveSampleRate, settingsControlWindow.GetPropertyString(SettingsWindowPropertyType.SelectedSampleRate));
                    myDataReader.Set(DataReader.ReaderDataType.SaveBitsPerSample, settingsControlWindow.GetPropertyString(SettingsWindowPropertyType.SelectedBitsPerSecond));
                    myDataReader.Set(DataReader.ReaderDataType.SaveChannel, settingsControlWindow.GetPropertyString(SettingsWindowPropertyType.SelectedChannel));
                }
            }
            // The settings window is removed after OK and after any other button.
            settingsWindowRemove();
        }

        private void ButtonAreaControl1_EventButtonarea(object sender, EventArgs e)
        {
            messageWindowToTutorShow();
        }

        private void StatusAreaWindow1_EventStatusArea(object sender, EventArgs e)
        {
            // Clicking the status area opens the message window only while connected.
            if (cApi != null && cApi.IsConnected)
            {
                messageWindowToTutorShow();
            }
        }

        #endregion

        #region File watchers

        private void myFilesWatcher_Handler(object sender, FileSystemEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new FileWatcherCallback(myFilesWatcher_Handler), sender, e);
                return;
            }
            Logger.LoggerClient.Log.LogInformation("Student_folders", "My files: " + e.ChangeType + " " + e.FullPath);
            // When the current file is deleted, compared ignoring case, the name is cleared so
            // that the next Save asks for a new one.
            if (e.ChangeType == WatcherChangeTypes.Deleted && string.Equals(e.FullPath, currentFileName, StringComparison.OrdinalIgnoreCase))
            {
                currentFileName = null;
            }
        }

        private void sessionFilesWatcher_Handler(object sender, FileSystemEventArgs e)
        {
            // Session folder changes are logged only, and this handler does not switch threads.
            Logger.LoggerClient.Log.LogInformation("Student_folders", "Session files: " + e.ChangeType + " " + e.FullPath);
        }

        #endregion
    }
}
