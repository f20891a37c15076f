/*
 * Holds the types the student program shares: enums for classroom, audio and screen notifications,
 * the delegate types behind ConnectivityApi's events, the fixed player snapshot those events
 * carry, and a small status control. StatusAreaWindow stacks a status label above an error label
 * and turns a click on either label into its one EventStatusArea event.
 */
using System;
using System.Windows.Forms;

namespace StudentApplication
{
    /// <summary>
    /// What a classroom notification is about; ConnectivityApi raises them, MainForm acts on them.
    /// </summary>
    public enum UserInterfaceEvent
    {
        /// <summary>
        /// Connected and Disconnected are raised by stm_ConnectionChanged; Disconnected is also
        /// raised when Connect fails in ConnectivityApi.Open.
        /// </summary>
        Connected,
        Disconnected,
        /// <summary>
        /// StudentName, Classroom, CollectRequest, ExerciseFile and InstructionsFile arrive through
        /// ConnectivityEventsUserInterface with the server's text. TutorMessage and the two
        /// PersonalData values travel in ConnectivityEventsUserMessage instead.
        /// </summary>
        StudentName,
        Classroom,
        TutorMessage,
        PersonalDataRequest,
        PersonalDataCancel,
        CollectRequest,
        ExerciseFile,
        InstructionsFile
    }

    public enum CommonEventType
    {
        None
    }

    public enum AudioEventType
    {
        DevicesVerified,
        DeviceError
    }

    public enum ScreenEventType
    {
        Start,
        Stop
    }

    public enum SupportedOSVersionType
    {
        none,
        XP,
        Vista,
        Windows7,
        Windows8
    }

    public static class NativeMethods
    {
        /// <summary>
        /// The Win32 window class style that lets a window receive double-click messages.
        /// </summary>
        public const int CS_DBLCLKS = 0x8;
    }

    public static class Definitions
    {
        public static class File
        {
            public const string TTSScriptDefinitionFileName = "TTSScript.txt";
        }
    }

    /// <summary>
    /// One report of the player: its state, position and length in milliseconds.
    /// </summary>
    public class PlayerCallbackEventArgs : EventArgs
    {
        /// <summary>
        /// The fields are readonly, so each event carries a fixed snapshot taken when it was built,
        /// not a live view of the player.
        /// </summary>
        private readonly PlayerEngine.PlayerState state;
        private readonly long position;
        private readonly long length;

        public PlayerCallbackEventArgs(PlayerEngine.PlayerState state, long position, long length)
        {
            this.state = state;
            this.position = position;
            this.length = length;
        }

        public PlayerEngine.PlayerState State
        {
            get { return state; }
        }

        public long Position
        {
            get { return position; }
        }

        public long Length
        {
            get { return length; }
        }
    }

    public delegate void NotifyEventHandler(object sender, UserInterfaceNotifyEventArgs e);
    public delegate void UserInterfaceMessageEventHandler(object sender, UserInterfaceMessageEventArgs e);
    public delegate void UserInterfaceSessionMessageEventHandler(object sender, UserInterfaceSessionEventArgs e);
    public delegate void ScreenTransferEventHandler(object sender, ScreenEventArgs e);
    public delegate void AudioEventHandler(object sender, UserInterfaceAudioEventArgs e);
    /// <summary>
    /// Unlike the other handlers, the license and file-start handlers take no sender.
    /// </summary>
    public delegate void LicenseEventHandler(STM.Events.LicenseReply e);
    public delegate void FileStartReceiveEventHander(STM.Events.FileStartEventArgs e);
    public delegate void FileStartSendEventHander(STM.Events.FileStartEventArgs e);
    public delegate void FileListReceivedEventHander(object sender, UserInterfaceNotifyEventArgs e);
    public delegate void FileShareListReceivedEventHander(object sender, UserInterfaceNotifyEventArgs e);
    public delegate void FileFolderUpdatedEventHander(object sender, UserInterfaceNotifyEventArgs e);
    public delegate void MixerVolumeEventDelegate(object sender, MixerControl.VolumeChangedEventArgs arg);
    public delegate void MixerSidetoneEventDelegate(object sender, MixerControl.SidetoneChangedEventArgs arg);
    public delegate void MixerAudioDeviceEventOccuredDelegate(object sender, EventArgs arg);
    /// <summary>
    /// This has the same shape as ConnectivityApi.PlayerCallbackEventHandler but is a separate
    /// type, which is why ConnectivityApi wraps it in a lambda before passing it to raisePlayer.
    /// </summary>
    public delegate void PlayerTimelineInfoEventHandler(object sender, PlayerCallbackEventArgs e);
    public delegate void StatusAreaEventHandler(object sender, EventArgs e);

    /// <summary>
    /// The status area of the main window: the connection state, the classroom and the last error.
    /// A click raises EventStatusArea.
    /// </summary>
    public class StatusAreaWindow : Control
    {
        private readonly Label statusLabel = new Label();
        private readonly Label errorLabel = new Label();

        public event StatusAreaEventHandler EventStatusArea;

        public StatusAreaWindow()
        {
            // Without this style, setting a BackColor whose alpha is below 255 throws, so the
            // control could not take a transparent background.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            statusLabel.Dock = DockStyle.Top;
            statusLabel.Height = 15;
            errorLabel.Dock = DockStyle.Fill;
            errorLabel.ForeColor = System.Drawing.Color.Firebrick;
            // The fill label is added first because WinForms docks children starting from the last
            // one added. The status label therefore takes its 15-pixel strip at the top before the
            // error label fills what is left.
            Controls.Add(errorLabel);
            Controls.Add(statusLabel);
            // Between them the two labels cover the whole control, so clicks land on them; both
            // forward to the same handler.
            statusLabel.Click += label_Click;
            errorLabel.Click += label_Click;
        }

        public string StatusText
        {
            get { return statusLabel.Text; }
            set { statusLabel.Text = value; }
        }

        public string ErrorText
        {
            get { return errorLabel.Text; }
            set { errorLabel.Text = value; }
        }

        protected override void OnForeColorChanged(EventArgs e)
        {
            base.OnForeColorChanged(e);
            // Only the status label follows the control's ForeColor; the error label keeps its
            // Firebrick colour.
            statusLabel.ForeColor = ForeColor;
        }

        private void label_Click(object sender, EventArgs e)
        {
            if (EventStatusArea != null)
            {
                EventStatusArea(this, EventArgs.Empty);
            }
        }
    }
}
