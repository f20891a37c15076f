// Stand-in for the classroom server client (state manager) and its event types: a line-based TCP client of the stand-in ClassroomServer.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace STM.Objects
{
    public interface IClassRoom { string Name { get; } }
    public interface ISession { string Name { get; } }
    public interface IUser { string Name { get; } }
}

namespace STM.Events
{
    public enum Result { Success, Error_LicenseExists, Error_NoneAvailable, Error_NoLicense }

    public enum Command { Lease, Release }

    public static class Names
    {
        public enum License { _Error }
    }

    public class LicenseInfo
    {
        public string LicenseName { get; set; }
        public string LicenseUser { get; set; }
    }

    public class LicenseReply
    {
        public Result Result { get; set; }
        public Command Action { get; set; }
        public LicenseInfo License { get; set; }
    }

    public class FileStartEventArgs : EventArgs
    {
        public string FileName { get; set; }
    }

    public delegate void STMUpdateFileTransferStarted(string src, string dst);
    public delegate void STMUpdateFileTransferFinished(string src, string dst);
    public delegate void STMUpdateFileTransferError(string src, string dst, string error);
}

namespace CMC.FileUtility
{
    public enum FileTransferStatus { Completed, Error }

    public class FileTransfer
    {
        public string Filename { get; set; }
        public FileTransferStatus Status { get; set; }
    }

    public class TransferEndedEventArgs : EventArgs
    {
        public FileTransfer Transfer { get; set; }
    }
}

namespace GUIMessages
{
    public class Message
    {
        public enum MessageTypes { ExerciseLessonProgressInfo, PersonalData, PersonalDataRequest, TextMessage }

        public Message(MessageTypes type, string text)
        {
            Type = type;
            Text = text;
        }

        public MessageTypes Type { get; }
        public string Text { get; }
    }
}

namespace GUICommon.Enums
{
    public enum ProductID { Tutor, Solo, StudentSolo, Student }
    public enum ActivityRecordMode { TutorRecording, Solo }
    public enum StudentProgramMode { SoloProgram = 1, ClassProgram = 2 }
}

namespace StateManagerApi
{
    public enum StmProperty { UserPollQueryCulture, PlayerCollectStatus, UserPlayerErrorErrorText, UserName, UserPosition }

    public interface IStateManager
    {
    }

    public class StateManagerClient : IStateManager
    {
        public const int DefaultPort = 5150;
        private const int ConnectTimeoutMs = 2000;
        private readonly object sync = new object();
        private TcpClient client;
        private StreamWriter writer;
        private volatile bool connected;

        public event Action<string, string> ServerEvent;
        public event Action<bool> ConnectionChanged;

        // Set when the program logs (/LOG): the lines sent and received go to a day log file there.
        public string LogFolder;

        public bool Connected => connected;

        public bool Connect(string server, string context, string connectionName)
        {
            Disconnect();
            string host = string.IsNullOrWhiteSpace(server) ? "127.0.0.1" : server.Trim();
            int port = DefaultPort;
            int colon = host.LastIndexOf(':');
            if (colon > 0 && int.TryParse(host.Substring(colon + 1), out int p))
            {
                port = p;
                host = host.Substring(0, colon);
            }
            TcpClient tcp = new TcpClient();
            try
            {
                IAsyncResult ar = tcp.BeginConnect(host, port, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(ConnectTimeoutMs) || !tcp.Connected)
                {
                    tcp.Close();
                    return false;
                }
                tcp.EndConnect(ar);
                NetworkStream stream = tcp.GetStream();
                StreamWriter w = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                StreamReader r = new StreamReader(stream, new UTF8Encoding(false));
                lock (sync)
                {
                    client = tcp;
                    writer = w;
                    connected = true;
                }
                w.WriteLine($"hello {context} {connectionName}");
                log("sent", "hello " + context + " " + connectionName);
                Thread reader = new Thread(() => readLoop(tcp, r)) { IsBackground = true, Name = "StateManagerClient reader" };
                reader.Start();
            }
            catch (Exception)
            {
                tcp.Close();
                lock (sync)
                {
                    client = null;
                    writer = null;
                    connected = false;
                }
                return false;
            }
            ConnectionChanged?.Invoke(true);
            return true;
        }

        public void Disconnect()
        {
            TcpClient old;
            lock (sync)
            {
                old = client;
                client = null;
                writer = null;
            }
            if (old != null)
            {
                old.Close();
                if (connected)
                {
                    connected = false;
                    ConnectionChanged?.Invoke(false);
                }
            }
        }

        public void Send(string kind, string text)
        {
            string line = string.IsNullOrEmpty(text) ? kind : kind + " " + text;
            line = line.Replace("\r", " ").Replace("\n", " ");
            lock (sync)
            {
                if (writer == null)
                {
                    return;
                }
                try
                {
                    writer.WriteLine(line);
                    log("sent", line);
                }
                catch (Exception)
                {
                    // the reader thread reports the dropped link
                }
            }
        }

        public void SetProperty(StmProperty p, object value)
        {
            Send("property", p + " " + (value ?? ""));
        }

        private void log(string direction, string line)
        {
            if (LogFolder == null)
            {
                return;
            }
            try
            {
                lock (sync)
                {
                    File.AppendAllText(Path.Combine(LogFolder, Logger.Common.GetDayLogFileName(Environment.UserName, 0, "Classroom")), DateTime.Now.ToString("HH:mm:ss.fff") + " " + direction + " " + line + Environment.NewLine);
                }
            }
            catch (IOException)
            {
                // logging never ends the link
            }
        }

        private System.Windows.Forms.Form lockOwner;
        private System.Windows.Forms.Form lockWindow;

        /// <summary>
        /// Shows a plain lock window over the main window. No keyboard blocker driver exists here,
        /// so the keyboard stays free and the lock reports false.
        /// </summary>
        public bool LockScreen(object mainWindow)
        {
            lockOwner = (System.Windows.Forms.Form)mainWindow;
            lockOwner.BeginInvoke(new Action(() =>
            {
                if (lockWindow == null)
                {
                    lockWindow = new System.Windows.Forms.Form { FormBorderStyle = System.Windows.Forms.FormBorderStyle.None, StartPosition = System.Windows.Forms.FormStartPosition.Manual,
                        Bounds = lockOwner.Bounds, ShowInTaskbar = false, BackColor = System.Drawing.Color.DimGray, Text = "Locked" };
                    lockWindow.Controls.Add(new System.Windows.Forms.Label { Text = "Locked by the tutor", Dock = System.Windows.Forms.DockStyle.Fill,
                        TextAlign = System.Drawing.ContentAlignment.MiddleCenter, ForeColor = System.Drawing.Color.White });
                    lockWindow.Show(lockOwner);
                }
            }));
            return false;
        }

        public void UnlockScreen()
        {
            if (lockOwner == null)
            {
                return;
            }
            lockOwner.BeginInvoke(new Action(() =>
            {
                if (lockWindow != null)
                {
                    lockWindow.Close();
                    lockWindow = null;
                }
            }));
        }

        private void readLoop(TcpClient tcp, StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.TrimEnd('\r');
                    if (line.Trim().Length == 0)
                    {
                        continue;
                    }
                    log("received", line);
                    string trimmed = line.TrimStart();
                    int space = trimmed.IndexOf(' ');
                    string kind = space < 0 ? trimmed : trimmed.Substring(0, space);
                    string rest = space < 0 ? "" : trimmed.Substring(space + 1);
                    try
                    {
                        ServerEvent?.Invoke(kind, rest);
                    }
                    catch (Exception)
                    {
                        // a failing handler does not end the link
                    }
                }
            }
            catch (Exception)
            {
                // link dropped
            }
            bool wasCurrent;
            lock (sync)
            {
                wasCurrent = client == tcp;
                if (wasCurrent)
                {
                    client = null;
                    writer = null;
                }
            }
            tcp.Close();
            if (wasCurrent && connected)
            {
                connected = false;
                ConnectionChanged?.Invoke(false);
            }
        }
    }

    public class StatusUI
    {
        public void SetSTMInterface(IStateManager stm)
        {
        }
    }

    public class SessionActivity
    {
        public int SessionActivityLock { get; set; }
    }
}
