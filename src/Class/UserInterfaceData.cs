/*
 * Declares the enums shared by the student program and the UserInterfaceData holder. Its
 * constructor builds one single-bit mask per feature and ORs the student module's features into
 * FeatureSystem; the rest of the class is fields with their start values. FileStateManager only
 * carries the flag for unsaved changes.
 */
using System.IO;
using System.Windows.Forms;
using NCommon;
using Feature = StudentApplication.MainForm.moduleFeatureTypes;

namespace StudentApplication.Class
{
    /// <summary>
    /// DataReader stores this as its integer text and defaults it to "0" (None), so these numbers
    /// must stay fixed for saved settings to keep their meaning.
    /// </summary>
    public enum LiteConnectionMode
    {
        None = 0,
        StaticServer = 1,
        ChangeableServer = 2
    }

    public enum ErrorType
    {
        RegistryEntryLocalMachine,
        SelectRecordingDevice,
        ScreenTransferWindowCreate,
        ScreenTransferWindowShow,
        PlayerSetPosition
    }

    public enum QueryWindowType
    {
        ServerName,
        ServerChange
    }

    /// <summary>
    /// The state of the user interface that the main window keeps between its handlers.
    /// </summary>
    public class UserInterfaceData
    {
        public static class RecorderUIMode
        {
            public const Globals.RecorderFeatureMode Solo = Globals.RecorderFeatureMode.Solo;
        }

        public enum SaveEndActionType
        {
            None,
            Collect
        }

        /// <summary>
        /// Counts the features from index 0 through ImportContent; a feature declared after
        /// ImportContent would get no mask, and indexing FeatureMapTable with it throws.
        /// </summary>
        public const int FeatureCount = (int)Feature.ImportContent + 1;

        public UserInterfaceData()
        {
            FeatureMapTable = new long[FeatureCount];
            // Feature i gets bit i, so feature 3 maps to 8. A long holds 64 bits and the shift
            // count wraps from i = 64 (1L << 64 is 1), so the masks stay distinct only below 64
            // features.
            for (int i = 0; i < FeatureCount; i++)
            {
                FeatureMapTable[i] = 1L << i;
            }
            // The student module: everything but DIM/MAA files, CD and DVD drives,
            // licence input and the study1280 variants.
            foreach (Feature feature in new[] { Feature.nameBookmarks, Feature.recap, Feature.MarkToSpeak, Feature.speedControl,
                Feature.audioGraph, Feature.saveAsMP3, Feature.saveAsWAV, Feature.saveAsWMA, Feature.save, Feature.openVideoFiles,
                Feature.bookmarkAll, Feature.sideTone, Feature.speak, Feature.balance, Feature.whiteBoard, Feature.openStream,
                Feature.modeSubtitlesVisible, Feature.modeRecSelectionVisible, Feature.TextToSpeech, Feature.ImportContent })
            {
                // Each listed feature's bit is ORed in; features not listed keep their bit clear,
                // and listing one twice changes nothing.
                FeatureSystem |= FeatureMapTable[(int)feature];
            }
        }

        /// <summary>
        /// Read once, when the object is constructed.
        /// </summary>
        public string ApplicationStartDirectory = Application.StartupPath;
        public string Postfix;
        public string Empty = "";
        public string Slash = Path.DirectorySeparatorChar.ToString();
        public string ConnectionID;
        public string InputSoundDeviceName;
        public string OutputSoundDeviceName;
        public string SessionFolder;
        public string TutorMessage;

        public bool AudioGraphShowing;
        public bool LiteConnectionModeEnabled;
        public bool ScreenFullScreen;
        public bool ScreenStayOnTop;
        public bool ShowStudentName = true;
        public bool LogWriting;
        public bool ShowUIAtStart;

        public int BookmarkIndex;
        public int ScreenWidth;
        public int ScreenHeight;
        public int ScreenTop;
        public int ScreenLeft;
        /// <summary>
        /// The same 0 to 65535 range in which ConnectivityApi.GetMixerValues reports mixer levels.
        /// </summary>
        public int VolumeMax = 65535;
        public int VolumeMin = 0;

        public long FeatureSystem;
        public long[] FeatureMapTable;

        public LiteConnectionMode LiteMode;
        public GUICommon.Enums.ProductID ProductID = GUICommon.Enums.ProductID.Student;
        public Globals.RecorderFeatureMode RecorderFeatureMode = Globals.RecorderFeatureMode.DefaultRecorder;
        public SaveEndActionType SavingEndAction;
    }

    /// <summary>
    /// Whether the open recording has changes that are not saved.
    /// </summary>
    public class FileStateManager
    {
        private bool fileChanged;

        public bool FileChanged
        {
            get { return fileChanged; }
            set { fileChanged = value; }
        }
    }
}
