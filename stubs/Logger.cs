// Stand-in for the logging library: appends timestamped lines to per-tag day log files in the log folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Logger
{
    public static class Common
    {
        public static string GetSystemLogFileFolder()
        {
            return Path.Combine(Path.GetTempPath(), "LanguageLabLogs");
        }

        public static string GetDayLogFileName(string user, int sessionId, string tag)
        {
            return $"{tag}_{user}_{sessionId}_{DateTime.Now:yyyyMMdd}.log";
        }
    }
}

namespace Logger.LoggerClient
{
    public sealed class Log
    {
        private static readonly object sync = new object();
        private static int sessionId = -1;

        public static void LogInformation(string tag, string msg) { write("INFO", tag, msg); }
        public static void LogInformation(string tag, string[] msg) { write("INFO", tag, join(msg)); }
        public static void LogInformation(string msg) { write("INFO", "Student_main", msg); }
        public static void LogError(string tag, string msg) { write("ERROR", tag, msg); }
        public static void LogError(string tag, string[] msg) { write("ERROR", tag, join(msg)); }
        public static void LogWarning(string tag, string msg) { write("WARN", tag, msg); }
        public static void LogWarning(string tag, string[] msg) { write("WARN", tag, join(msg)); }

        private static string join(string[] msg)
        {
            return msg == null ? "" : string.Join(" ", msg);
        }

        private static void write(string level, string tag, string msg)
        {
            try
            {
                if (string.IsNullOrEmpty(tag))
                {
                    tag = "Student_main";
                }
                if (sessionId < 0)
                {
                    try { sessionId = Process.GetCurrentProcess().SessionId; } catch { sessionId = 0; }
                }
                string folder = Common.GetSystemLogFileFolder();
                string file = Path.Combine(folder, Common.GetDayLogFileName(Environment.UserName, sessionId, tag));
                string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {tag}: {msg}{Environment.NewLine}";
                lock (sync)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(file, line, new UTF8Encoding(false));
                }
            }
            catch
            {
                // logging never throws
            }
        }
    }
}
