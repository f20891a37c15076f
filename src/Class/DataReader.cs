/*
 * Keeps the settings in one XML file whose root has one child element for each ReaderDataType,
 * named after the enum member and holding its value as text. Open fixes the path and drops any
 * cached document. Get and Set both go through Load, which reads the file or builds an empty
 * StudentData root once and keeps it until the next Open. Get falls back to a per-setting default
 * when the element is absent, and Set writes the whole document back, creating its folder when
 * needed. Open must come before Get or Set, since the path is set only there.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace StudentApplication.Class
{
    /// <summary>
    /// Keeps the per-user settings in one XML data file under the common application data folder.
    /// The file is read on the first Get after Open; a file that is not valid XML throws
    /// XmlException there, and the next Get reads it again, so a deleted file gives the defaults.
    /// </summary>
    public class DataReader
    {
        /// <summary>
        /// Member names are the XML element names, so renaming a member leaves any value stored
        /// under the old name unread.
        /// </summary>
        public enum ReaderDataType
        {
            Culture,
            LiteConnectionMode,
            StartupFileAssociate,
            InputSoundDevice,
            OutputSoundDevice,
            SaveSampleRate,
            SaveBitsPerSample,
            SaveChannel,
            ServerName,
            NoExit,
            ContextName,
            AudioGraph,
            AppType,
            MyFilesDirectory,
            SessionFilesDirectory,
            AlwaysOnTop,
            TutorSelection
        }

        /// <summary>
        /// Open logs under this prefix followed by "_action".
        /// </summary>
        private readonly string logIdPrefix;
        private string filePath;
        private XDocument document;

        public DataReader(string logIdPrefix)
        {
            this.logIdPrefix = logIdPrefix;
        }

        public void Open(string dataPath, string fileName, string regMainPath, string regSubPath, string postfix)
        {
            // Slashes at either end of dataPath are trimmed because Path.Combine returns a rooted
            // second argument unchanged, which would drop the common data folder.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), dataPath.Trim('\\', '/'));
            filePath = Path.Combine(folder, fileName);
            // Clearing the cached document makes the next Load read the file at the new path.
            document = null;
            Logger.LoggerClient.Log.LogInformation(logIdPrefix + "_action", "DataReader Open " + filePath);
        }

        public object Get(ReaderDataType type)
        {
            return Get(type, DefaultValue(type));
        }

        /// <summary>
        /// An element that exists wins even when its text is empty; a null defaultValue falls back
        /// to DefaultValue, so Get(SaveChannel, null) with no SaveChannel element gives "1".
        /// </summary>
        public object Get(ReaderDataType type, object defaultValue)
        {
            XElement element = Load().Root.Element(type.ToString());
            if (element != null)
            {
                return element.Value;
            }
            return defaultValue ?? DefaultValue(type);
        }

        public void Set(ReaderDataType type, object value)
        {
            // Loading first keeps the other settings in the saved file. Convert.ToString stores
            // null as empty text and true as "True", the same form as the "False" defaults.
            XDocument doc = Load();
            doc.Root.SetElementValue(type.ToString(), Convert.ToString(value));
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            doc.Save(filePath);
        }

        private XDocument Load()
        {
            if (document == null)
            {
                // A missing file yields an in-memory StudentData root that reaches the disk only
                // through Set.
                document = File.Exists(filePath) ? XDocument.Load(filePath) : new XDocument(new XElement("StudentData"));
            }
            return document;
        }

        /// <summary>
        /// Defaults are strings in the same form Set writes, so stored and default values parse
        /// alike; settings without a case, such as ServerName or the directories, default to empty
        /// text.
        /// </summary>
        private static string DefaultValue(ReaderDataType type)
        {
            switch (type)
            {
                case ReaderDataType.Culture:
                    return Brand.Brand.DefaultCulture;
                case ReaderDataType.LiteConnectionMode:
                    return ((int)LiteConnectionMode.None).ToString();
                case ReaderDataType.SaveSampleRate:
                    return "22050";
                case ReaderDataType.SaveBitsPerSample:
                    return "16";
                case ReaderDataType.SaveChannel:
                    return "1";
                case ReaderDataType.StartupFileAssociate:
                case ReaderDataType.NoExit:
                case ReaderDataType.AudioGraph:
                case ReaderDataType.AlwaysOnTop:
                case ReaderDataType.TutorSelection:
                    return "False";
                default:
                    return "";
            }
        }
    }
}
