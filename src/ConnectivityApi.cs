/*
 * Puts three back ends behind one class: a state manager client for the classroom server, a media
 * player and a mixer, whose notifications come back out as this class's events. The annotations of
 * the open media file live in an in-memory list: PlayerOpen fills it from AnnotationStore, the
 * annotation methods edit it, and PlayerSave writes it back beside the saved file. Server lines
 * arrive as a kind and a text and are dispatched in stm_ServerEvent. Player position reports also
 * drive the pause-at-bookmark check through pauseAt. Init must run before any player call and
 * InitMixer before any mixer call, because both objects are created only there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NCommon;

namespace ConnectivityApi
{
    /// <summary>
    /// The result of one annotation operation, handed to the caller's callback.
    /// </summary>
    public class AnnotationOperationEventArgs : EventArgs
    {
        /// <summary>
        /// The outcome code of the operation; the nested
        /// StudentApplication.ConnectivityApi.AnnotationOperationEventArgs sets it in its
        /// constructor.
        /// </summary>
        public TError Error;
    }
}

namespace StudentApplication
{
    /// <summary>
    /// The program's one door to the classroom server, the media player and the mixer. It keeps the
    /// annotations of the open media file, hands player and mixer calls to the devices and classroom
    /// calls to the classroom client, and raises its events from what those report. Callbacks run on
    /// the caller's thread; events from the devices and the server arrive on worker threads.
    /// </summary>
    public class ConnectivityApi
    {
        /// <summary>
        /// The value depends on the method: a TError code, an AnnotationOperationEventArgs, a
        /// PlayerReturnValueEventArgs, or, from GetAnnotationsByType, a List of IPlayerAnnotation;
        /// GetMixerValues passes plain values.
        /// </summary>
        public delegate void ApiCallback(object returnValue);
        public delegate void PlayerAnnotationCallbackEventHandler(object sender, PlayerAnnotationEventArgs e);
        public delegate void PlayerCallbackEventHandler(object sender, PlayerCallbackEventArgs e);
        public delegate void SelectRecordingDeviceFailHandler2(string device);
        public delegate void LockWindowCreatingHandler(ref object a_MainWindowControl);
        public delegate void KeyboardDriverErrorHandler();

        /// <summary>
        /// Parameter echoes the caller's value back, such as the parameter of PlayerGetPosition or
        /// the bookmark index of CreateBookmarkAnnotation, so the caller can match the reply to its
        /// request.
        /// </summary>
        public class PlayerReturnValueEventArgs : EventArgs
        {
            public object Parameter;
            public long Position;
        }

        /// <summary>
        /// The global:: prefix is needed because inside this namespace the name ConnectivityApi
        /// means this class, not the namespace that holds the base class.
        /// </summary>
        public class AnnotationOperationEventArgs : global::ConnectivityApi.AnnotationOperationEventArgs
        {
            public AnnotationOperationEventArgs(TError error)
            {
                Error = error;
            }
        }

        public class PlayerAnnotationEventArgs : EventArgs
        {
            private IPlayerAnnotation annotation;

            public PlayerAnnotationEventArgs(IPlayerAnnotation annotation)
            {
                this.annotation = annotation;
            }

            public IPlayerAnnotation Annotation
            {
                get { return annotation; }
            }
        }

        public event PlayerAnnotationCallbackEventHandler ConnectivityEventsAnnotation;
        public event PlayerTimelineInfoEventHandler ConnectivityEventsTimelineInfo;
        public event PlayerCallbackEventHandler ConnectivityEventsPlayer;
        public event NotifyEventHandler ConnectivityEventsUserInterface;
        public event UserInterfaceMessageEventHandler ConnectivityEventsUserMessage;
        public event UserInterfaceSessionMessageEventHandler ConnectivityEventsSessionMessage;
        public event ScreenTransferEventHandler ConnectivityEventsScreenTransfer;
        public event AudioEventHandler ConnectivityEventsAudio;
        public event LicenseEventHandler ConnectivityEventsLicense;
        public event FileStartReceiveEventHander ConnectivityEventFileStartReceive;
        public event FileStartSendEventHander ConnectivityEventFileStartSend;
        public event FileListReceivedEventHander ConnectivityEventsFileListReceived;
        public event FileShareListReceivedEventHander ConnectivityEventsFileShareListReceived;
        public event FileFolderUpdatedEventHander ConnectivityEventsFileFolderUpdated;
        public event MixerVolumeEventDelegate EventMixerVolume;
        public event MixerSidetoneEventDelegate EventMixerSidetone;
        public event MixerAudioDeviceEventOccuredDelegate EventMixerAudioDeviceEvent;
        public event STM.Events.STMUpdateFileTransferFinished eUpdateFinished;
        public event STM.Events.STMUpdateFileTransferStarted eUpdateStarted;
        public event STM.Events.STMUpdateFileTransferError eUpdateError;
        public event SelectRecordingDeviceFailHandler2 SelectRecordingDeviceFail2;
        public event LockWindowCreatingHandler LockWindowCreating;
        public event KeyboardDriverErrorHandler eKeyboardDriverError;

        /// <summary>
        /// Log entries use this prefix followed by "_action" or "_event".
        /// </summary>
        private readonly string logIdPrefix;
        /// <summary>
        /// The annotations of the open media file. PlayerOpen and PlayerNew clear it and PlayerSave
        /// writes it out; bookmarks keep their index in Duration.
        /// </summary>
        private readonly List<IPlayerAnnotation> annotations = new List<IPlayerAnnotation>();
        private readonly StateManagerApi.StateManagerClient stm = new StateManagerApi.StateManagerClient();
        private PlayerEngine.MediaPlayer player;
        private MixerControl.Mixer mixer;
        /// <summary>
        /// Cached copies that GetMyName and GetMyPosition return, so these answer while offline; a
        /// server "name" line also replaces myName.
        /// </summary>
        private string myName = "";
        private string myPosition = "";
        /// <summary>
        /// The classroom name. Open and ChangeContext set it, a server "classroom" line replaces
        /// it, and it is the text carried by the Connected and Disconnected notices.
        /// </summary>
        private string context = "";

        /// <summary>
        /// Subscribing here, before any Open, means no connection change or server line goes
        /// unhandled.
        /// </summary>
        public ConnectivityApi(string logIdPrefix)
        {
            this.logIdPrefix = logIdPrefix;
            stm.ServerEvent += stm_ServerEvent;
            stm.ConnectionChanged += stm_ConnectionChanged;
        }

        public object Parent
        {
            set { }
        }

        public bool IsConnected
        {
            get { return stm.Connected; }
        }

        #region init

        public void Init(Form main, bool logWriting, string logFolder)
        {
            // The log folder is created and handed to the client only when logging is on;
            // otherwise stm.LogFolder is left as it is.
            if (logWriting)
            {
                Directory.CreateDirectory(logFolder);
                stm.LogFolder = logFolder;
            }
            player = new PlayerEngine.MediaPlayer();
            // Every state change raises ConnectivityEventsPlayer with the current state, position
            // and length.
            player.StateChanged += (s, e) => raisePlayer(ConnectivityEventsPlayer);
            player.PositionChanged += (s, e) =>
            {
                // The pause check runs before the timeline event, so handlers see the report that
                // triggered it. With pauseAt at 12000, a report of 12040 while Playing pauses the
                // player; a pauseAt of -1 skips the check.
                if (pauseAt >= 0 && player.State == PlayerEngine.PlayerState.Playing && player.Position >= pauseAt)
                {
                    player.Pause();
                }
                // ConnectivityEventsTimelineInfo has its own delegate type, so a lambda adapts it
                // to raisePlayer and reads the event only when the report arrives.
                raisePlayer((o, a) => { if (ConnectivityEventsTimelineInfo != null) ConnectivityEventsTimelineInfo(o, a); });
            };
            Logger.LoggerClient.Log.LogInformation(logIdPrefix + "_action", "ConnectivityApi Init log folder " + logFolder);
        }

        public void InitMixer(string name)
        {
            mixer = new MixerControl.Mixer();
            // Mixer events are raised again with this object as the sender.
            mixer.VolumeChanged += (s, e) => { if (EventMixerVolume != null) EventMixerVolume(this, e); };
            mixer.SidetoneChanged += (s, e) => { if (EventMixerSidetone != null) EventMixerSidetone(this, e); };
            mixer.AudioDeviceEvent += (s, e) => { if (EventMixerAudioDeviceEvent != null) EventMixerAudioDeviceEvent(this, e); };
        }

        public void InitVocab(string culture)
        {
        }

        public PlayerEngine.MediaPlayer GetPlayerInterface()
        {
            return player;
        }

        public StateManagerApi.IStateManager GetSTMInterface()
        {
            return stm;
        }

        public MixerControl.Mixer Mixer
        {
            get { return mixer; }
        }

        public void PlayerReinitDevices(ApiCallback callback)
        {
            // The callback gets SUCCESS in every case; the only work done here is stopping the
            // player.
            player.Stop();
            if (callback != null)
                callback(TError.SUCCESS);
        }

        /// <summary>
        /// Reports through the callback whether the mixer has a recording source, and raises the
        /// audio event with the result.
        /// </summary>
        public void VerifyAudioDevices(ApiCallback callback)
        {
            // Selecting the current recording source again serves as the test; without a mixer
            // from InitMixer the result is false. The audio event is raised before the callback.
            bool ok = mixer != null && mixer.SelectRecordingSource(mixer.RecordingSource);
            if (ConnectivityEventsAudio != null)
                ConnectivityEventsAudio(this, ok
                    ? new UserInterfaceAudioEventArgs(AudioEventType.DevicesVerified, 1, 1)
                    : new UserInterfaceAudioEventArgs(AudioEventType.DeviceError, 1, "No recording device"));
            if (callback != null)
                callback(ok ? TError.SUCCESS : TError.FAILED);
        }

        public void SetLocalContentKeys(string[] keys)
        {
        }

        #endregion

        #region classroom

        /// <summary>
        /// Connects to the classroom server on a worker thread. The result arrives as a Connected
        /// or Disconnected notification.
        /// </summary>
        public void Open(string server, string context, string connectionName, int major, int minor, string build, string updateName, bool noTutorSelection)
        {
            // The context is stored before the worker starts, so the notice from
            // stm_ConnectionChanged carries it. A failed Connect instead reports the server name,
            // on the pool thread, and Open itself returns at once.
            this.context = context;
            Logger.LoggerClient.Log.LogInformation(logIdPrefix + "_action", "ConnectivityApi Open " + server + " " + context + " " + connectionName + " " + major + "." + minor + " " + build);
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                if (!stm.Connect(server, context, connectionName))
                {
                    notify(new UserInterfaceNotifyEventArgs(UserInterfaceEvent.Disconnected, server));
                }
            });
        }

        public void Close()
        {
            stm.Disconnect();
        }

        public void ChangeContext(string newContext)
        {
            context = newContext;
            // The local value changes whether or not the server confirms it.
            stm.Send("context", newContext);
        }

        public bool IsCurrentContext(string name)
        {
            // Ordinal and case-insensitive, so "Room1" matches "ROOM1".
            return string.Equals(context, name, StringComparison.OrdinalIgnoreCase);
        }

        public void SetStmProperty(StateManagerApi.StmProperty property, object value)
        {
            // The name and position are cached whether or not a server is connected. Every
            // property, these included, is forwarded only while connected, and this class does not
            // send it again later.
            if (property == StateManagerApi.StmProperty.UserName)
            {
                myName = Convert.ToString(value);
            }
            else if (property == StateManagerApi.StmProperty.UserPosition)
            {
                myPosition = Convert.ToString(value);
            }
            if (stm.Connected)
            {
                stm.SetProperty(property, value);
            }
        }

        public void SetMyStmProperty(string name, object value)
        {
            // The server gets the name and the value joined by one space; string concatenation
            // turns a null value into empty text.
            stm.Send("myproperty", name + " " + value);
        }

        public void RemoveMyStmProperty(string name)
        {
            stm.Send("removeproperty", name);
        }

        public string GetMyName()
        {
            return myName;
        }

        public string GetMyPosition()
        {
            return myPosition;
        }

        public bool IsPhoneSystemEnabled()
        {
            return false;
        }

        public void LicenseLease(string productCode, string licenseName)
        {
            // The product code and the licence name travel as one text separated by a space.
            stm.Send("lease", productCode + " " + licenseName);
        }

        public void LicenseRelease(string productCode)
        {
            stm.Send("release", productCode);
        }

        public void SendMessage(GUIMessages.Message.MessageTypes type, SendTargetType target, string text)
        {
            // The message type and the target go as their enum names, followed by the text, all
            // joined by spaces.
            stm.Send("send", type + " " + target + " " + text);
        }

        public bool SendHomework(string file)
        {
            // Returns false when offline or when the file is absent. True means only that the path
            // was handed to stm.Send, not that the server took the file.
            if (!stm.Connected || !File.Exists(file))
            {
                return false;
            }
            stm.Send("homework", file);
            return true;
        }

        public void DisableMetro()
        {
        }

        private void notify(UserInterfaceNotifyEventArgs e)
        {
            // Handlers run on the caller's thread, which for server lines and connection changes
            // is the thread stm raises them on.
            if (ConnectivityEventsUserInterface != null)
                ConnectivityEventsUserInterface(this, e);
        }

        private void stm_ConnectionChanged(bool connected)
        {
            notify(new UserInterfaceNotifyEventArgs(connected ? UserInterfaceEvent.Connected : UserInterfaceEvent.Disconnected, context));
        }

        /// <summary>
        /// Turns one server line into the event the main window acts on.
        /// </summary>
        private void stm_ServerEvent(string kind, string text)
        {
            Logger.LoggerClient.Log.LogInformation(logIdPrefix + "_event", "server: " + kind + " " + text);
            // Kinds not listed here are only logged.
            switch (kind)
            {
                case "message":
                    if (ConnectivityEventsUserMessage != null)
                        ConnectivityEventsUserMessage(this, new UserInterfaceMessageEventArgs(UserInterfaceEvent.TutorMessage, null, text));
                    break;
                case "personaldata":
                    // Only the exact text "cancel" cancels; any other text counts as a request and
                    // travels as the message's text.
                    UserInterfaceEvent e = text == "cancel" ? UserInterfaceEvent.PersonalDataCancel : UserInterfaceEvent.PersonalDataRequest;
                    if (ConnectivityEventsUserMessage != null)
                        ConnectivityEventsUserMessage(this, new UserInterfaceMessageEventArgs(e, null,
                            new GUIMessages.Message(GUIMessages.Message.MessageTypes.PersonalDataRequest, text)));
                    break;
                case "screen":
                    // Only the text "stop" stops the screen transfer; any other text starts it.
                    if (ConnectivityEventsScreenTransfer != null)
                        ConnectivityEventsScreenTransfer(this, new ScreenEventArgs(text == "stop" ? ScreenEventType.Stop : ScreenEventType.Start, null, null));
                    break;
                case "collect":
                    notify(new UserInterfaceNotifyEventArgs(UserInterfaceEvent.CollectRequest, text));
                    break;
                case "exercise":
                    notify(new UserInterfaceNotifyEventArgs(UserInterfaceEvent.ExerciseFile, text));
                    break;
                case "instructions":
                    notify(new UserInterfaceNotifyEventArgs(UserInterfaceEvent.InstructionsFile, text));
                    break;
                case "name":
                    // The cache is updated before the notice, so a handler that calls GetMyName
                    // already sees the new name.
                    myName = text;
                    notify(new UserInterfaceNotifyEventArgs(UserInterfaceEvent.StudentName, text));
                    break;
                case "classroom":
                    context = text;
                    notify(new UserInterfaceNotifyEventArgs(UserInterfaceEvent.Classroom, text));
                    break;
                case "update":
                    update(text);
                    break;
                case "license":
                    // Every "license" line is reported as a failed lease for lack of a licence,
                    // whatever its text.
                    if (ConnectivityEventsLicense != null)
                        ConnectivityEventsLicense(new STM.Events.LicenseReply { Result = STM.Events.Result.Error_NoLicense, Action = STM.Events.Command.Lease });
                    break;
                case "lock":
                    object mainWindow = null;
                    if (LockWindowCreating != null)
                    {
                        // A handler may supply the main window through the ref argument; with no
                        // handler, LockScreen gets null.
                        LockWindowCreating(ref mainWindow);
                    }
                    // A LockScreen call that returns false is reported as a keyboard driver error.
                    if (!stm.LockScreen(mainWindow) && eKeyboardDriverError != null)
                    {
                        eKeyboardDriverError();
                    }
                    break;
                case "unlock":
                    stm.UnlockScreen();
                    break;
            }
        }

        /// <summary>
        /// Copies an update package from the server's source path to the destination path.
        /// </summary>
        private void update(string text)
        {
            // Splits at the first space only, so "a.pkg b.pkg" gives src a.pkg and dst b.pkg. With
            // no space dst is empty, File.Copy throws, and the failure reaches eUpdateError.
            string[] parts = text.Split(new[] { ' ' }, 2);
            string src = parts[0];
            string dst = parts.Length > 1 ? parts[1] : "";
            // Started is raised before the copy, and the copy overwrites any existing file at dst.
            if (eUpdateStarted != null)
                eUpdateStarted(src, dst);
            try
            {
                File.Copy(src, dst, true);
                if (eUpdateFinished != null)
                    eUpdateFinished(src, dst);
            }
            catch (Exception ex)
            {
                if (eUpdateError != null)
                    eUpdateError(src, dst, ex.Message);
            }
        }

        #endregion

        #region mixer

        /// <summary>
        /// Reports the mixer's state: the master volume and the microphone, line in and stereo mix
        /// levels as int 0..65535, the balance as long (the mixer has none: centre 0), side tone
        /// and mute as bool.
        /// </summary>
        public void GetMixerValues(ApiCallback volume, ApiCallback balance, ApiCallback sideTone, ApiCallback mute,
            ApiCallback microphone, ApiCallback lineIn, ApiCallback stereoMix)
        {
            // Levels are scaled to 0..65535: a volume of 0.5 becomes 32767, since the cast
            // truncates 32767.5. The master volume is read from the StudentIn device. All seven
            // callbacks are invoked without a null check, and the mixer must already exist.
            Func<MixerControl.StudyAudioDevice, object> level = d => (int)(mixer.GetVolume(d) * 65535);
            volume(level(MixerControl.StudyAudioDevice.StudentIn));
            balance(0L);
            sideTone(mixer.Sidetone);
            mute(mixer.Mute);
            microphone(level(MixerControl.StudyAudioDevice.Microphone));
            lineIn(level(MixerControl.StudyAudioDevice.LineIn));
            stereoMix(level(MixerControl.StudyAudioDevice.StereoMix));
        }

        public void SelectRecordingSource(MixerControl.StudyAudioDevice device)
        {
            // A missing mixer counts as a failure; the handler gets the device's enum name.
            if (mixer == null || !mixer.SelectRecordingSource(device))
            {
                if (SelectRecordingDeviceFail2 != null)
                    SelectRecordingDeviceFail2(device.ToString());
            }
        }

        #endregion

        #region player

        private void raisePlayer(PlayerCallbackEventHandler handler)
        {
            // State, Position and Length are each read from the player at the moment of the raise.
            if (handler != null)
                handler(this, new PlayerCallbackEventArgs(player.State, player.Position, player.Length));
        }

        public void SetUpdatePositionInterval(int interval)
        {
            player.UpdatePositionInterval = interval;
        }

        /// <summary>
        /// Opens a media file or stream name; the annotations stored beside the file are loaded and
        /// each is announced through ConnectivityEventsAnnotation. The callback gets the TError.
        /// </summary>
        public void PlayerOpen(ApiCallback callback, string fileName)
        {
            bool ok = player.Open(fileName);
            // The list is cleared even when the open fails, so no annotations of the previous file
            // remain.
            annotations.Clear();
            if (ok)
            {
                annotations.AddRange(AnnotationStore.Load(fileName));
            }
            // The callback runs before the annotation events, so the caller learns the file is
            // open before its annotations are announced.
            if (callback != null)
                callback(ok ? TError.SUCCESS : TError.NOT_FOUND);
            if (ok)
            {
                // ToList iterates a copy, so a handler that adds annotations, as AddAnnotations
                // does, does not break the loop.
                foreach (IPlayerAnnotation annotation in annotations.ToList())
                {
                    if (ConnectivityEventsAnnotation != null)
                        ConnectivityEventsAnnotation(this, new PlayerAnnotationEventArgs(annotation));
                }
            }
        }

        public void PlayerNew(ApiCallback callback)
        {
            player.New();
            annotations.Clear();
            if (callback != null)
                callback(TError.SUCCESS);
        }

        public void PlayerSave(ApiCallback callback, string fileName, int sampleRate, int bitsPerSample, int channels)
        {
            // The annotations are written only after the media save succeeds, to a file named
            // after the new file.
            bool ok = player.Save(fileName, sampleRate, bitsPerSample, channels);
            if (ok)
            {
                AnnotationStore.Save(fileName, annotations);
            }
            if (callback != null)
                callback(ok ? TError.SUCCESS : TError.FAILED);
        }

        public void PlayerSetPosition(ApiCallback callback, long position)
        {
            // Both ends are allowed: with Length 60000, position 60000 is accepted and 60001 fails
            // without moving the player.
            if (position < 0 || position > player.Length)
            {
                if (callback != null)
                    callback(TError.FAILED);
                return;
            }
            player.Position = position;
            if (callback != null)
                callback(TError.SUCCESS);
        }

        public void PlayerGetPosition(ApiCallback callback, int parameter)
        {
            if (callback != null)
                callback(new PlayerReturnValueEventArgs { Parameter = parameter, Position = player.Position });
        }

        public void PlayerStart(ApiCallback callback)
        {
            player.Play();
            if (callback != null)
                callback(TError.SUCCESS);
        }

        public void PlayerStop(ApiCallback callback)
        {
            player.Stop();
            if (callback != null)
                callback(TError.SUCCESS);
        }

        public void PlayerPause(ApiCallback callback)
        {
            player.Pause();
            if (callback != null)
                callback(TError.SUCCESS);
        }

        public void PlayerRecord(ApiCallback callback)
        {
            player.Record();
            if (callback != null)
                callback(TError.SUCCESS);
        }

        public void ClearStudentTrack(ApiCallback callback)
        {
            player.ClearStudentTrack();
            if (callback != null)
                callback(TError.SUCCESS);
        }

        /// <summary>
        /// Playback pauses at the end bookmark of the limits set by EnablePauseBookmark.
        /// </summary>
        public void DisablePauseBookmarks()
        {
            // A value of -1 switches off the check in the PositionChanged handler set up by Init.
            pauseAt = -1;
        }

        public void EnablePauseBookmark(int start, int end)
        {
            // The end value is matched against a bookmark's Duration, where
            // CreateBookmarkAnnotation keeps the index. With bookmark 2 at 12000,
            // EnablePauseBookmark(1, 2) sets pauseAt to 12000; if no bookmark matches, pauseAt is
            // -1 and no pause happens.
            IPlayerAnnotation bookmark = annotations.FirstOrDefault(a => a.Type == TAnnotationType.Bookmark && a.Duration == end);
            pauseAt = bookmark != null ? bookmark.Position : -1;
        }

        /// <summary>
        /// A value of -1 means off; any value from 0 up is the player position at which playback
        /// pauses.
        /// </summary>
        private long pauseAt = -1;

        #endregion

        #region annotations

        public void DeleteAnnotations(ApiCallback callback, List<TAnnotationType> types)
        {
            // Removes every annotation of the listed types; an empty list removes nothing.
            annotations.RemoveAll(a => types.Contains(a.Type));
            if (callback != null)
                callback(new AnnotationOperationEventArgs(TError.SUCCESS));
        }

        /// <summary>
        /// Adds an HTML annotation for a content folder or file and announces it, so the exercise
        /// window opens on it.
        /// </summary>
        public void AddHtmlAnnotation(ApiCallback callback, string path)
        {
            // Position and duration are 0, and the path becomes the annotation's data.
            IPlayerAnnotation annotation = new PlayerAnnotation(TAnnotationType.HTML, 0, 0, path);
            annotations.Add(annotation);
            // As in PlayerOpen, the callback runs before the announcement.
            if (callback != null)
                callback(new AnnotationOperationEventArgs(TError.SUCCESS));
            if (ConnectivityEventsAnnotation != null)
                ConnectivityEventsAnnotation(this, new PlayerAnnotationEventArgs(annotation));
        }

        /// <summary>
        /// The instructions are kept as the RTF text of the file, with their closable flag.
        /// </summary>
        public void AddTextAnnotation(ApiCallback callback, string file, bool isClosable)
        {
            // The text is read now, so later edits to the file are not seen, and a missing file
            // throws before anything is added. Unlike AddHtmlAnnotation, no event is raised.
            annotations.Add(new PlayerAnnotation(TAnnotationType.Text, 0, 0, File.ReadAllText(file), isClosable));
            if (callback != null)
                callback(new AnnotationOperationEventArgs(TError.SUCCESS));
        }

        public void AddAnnotations(ApiCallback callback, List<IPlayerAnnotation> list)
        {
            // The annotations are appended as given, with no duplicate check and no event.
            annotations.AddRange(list);
            if (callback != null)
                callback(new AnnotationOperationEventArgs(TError.SUCCESS));
        }

        public void GetAnnotationsByType(ApiCallback callback, params TAnnotationType[] types)
        {
            // Returns a new list ordered by Position. OrderBy is stable, so annotations at the
            // same position keep the order in which they were added; with no types given, the list
            // is empty.
            if (callback != null)
                callback(annotations.Where(a => types.Contains(a.Type)).OrderBy(a => a.Position).ToList());
        }

        public void CreateBookmarkAnnotation(ApiCallback callback, int index, long position, string name)
        {
            // This keeps at most one bookmark per index: creating index 3 at 5000 and then again
            // at 8000 leaves one bookmark 3 at 8000. A null name is stored as empty text.
            annotations.RemoveAll(a => a.Type == TAnnotationType.Bookmark && a.Duration == index);
            annotations.Add(new PlayerAnnotation(TAnnotationType.Bookmark, position, index, name ?? ""));
            if (callback != null)
                callback(new PlayerReturnValueEventArgs { Parameter = index, Position = position });
        }

        #endregion
    }

    /// <summary>
    /// Keeps the annotations of a media file in an XML file beside it ("name.ext.annotations.xml").
    /// </summary>
    internal static class AnnotationStore
    {
        private static string pathFor(string mediaFile)
        {
            // For "lesson.mp3" this gives "lesson.mp3.annotations.xml".
            return mediaFile + ".annotations.xml";
        }

        public static List<IPlayerAnnotation> Load(string mediaFile)
        {
            var list = new List<IPlayerAnnotation>();
            string path = pathFor(mediaFile);
            // No annotation file means a media file without annotations, not an error.
            if (!File.Exists(path))
            {
                return list;
            }
            foreach (System.Xml.Linq.XElement e in System.Xml.Linq.XDocument.Load(path).Root.Elements("Annotation"))
            {
                // Type is parsed by enum name, case-sensitively. Position, Duration and Closable
                // must all be present, since casting a missing XAttribute to long or bool throws.
                // The element's text becomes the data.
                list.Add(new PlayerAnnotation((TAnnotationType)Enum.Parse(typeof(TAnnotationType), (string)e.Attribute("Type")),
                    (long)e.Attribute("Position"), (long)e.Attribute("Duration"), e.Value, (bool)e.Attribute("Closable")));
            }
            return list;
        }

        public static void Save(string mediaFile, List<IPlayerAnnotation> annotations)
        {
            // The file is overwritten each time, and an empty list still writes an empty
            // Annotations root. Type is written as the enum name and Closable as "true" or
            // "false", the forms Load reads back; null data is written as empty text and so loads
            // back as "".
            new System.Xml.Linq.XDocument(new System.Xml.Linq.XElement("Annotations", annotations.Select(a =>
                new System.Xml.Linq.XElement("Annotation", new System.Xml.Linq.XAttribute("Type", a.Type), new System.Xml.Linq.XAttribute("Position", a.Position),
                    new System.Xml.Linq.XAttribute("Duration", a.Duration), new System.Xml.Linq.XAttribute("Closable", a.Closable), a.Data ?? "")))).Save(pathFor(mediaFile));
        }
    }
}
