/*
 * Tests the student program's classroom protocol end to end over a loopback socket. Each test
 * instance opens its own listener on a free port and its own temp folder. Connect starts the
 * program, accepts its connection and starts a reader thread that files every received line into
 * received. Tests then write server lines with Server and poll with Wait, which pumps the form's
 * message loop until a condition holds or 5 seconds pass. Server and Expect need Connect first,
 * because writer and client are set there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using CMC.FileUtility;
using STM.Events;
using Xunit;

namespace StudentApplication.Tests
{
    /// <summary>
    /// The test plays the classroom server over loopback: it accepts the student's connection,
    /// records the lines the student sends and sends server lines to it.
    /// </summary>
    public class ClassroomTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; Port reads the chosen one back after Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// The reader thread adds to this list while the test thread reads it, so every access
        /// locks the list.
        /// </summary>
        private readonly List<string> received = new List<string>();
        private readonly string dir = Path.Combine(Path.GetTempPath(), "classroom_" + Guid.NewGuid().ToString("N"));
        private TcpClient client;
        private StreamWriter writer;
        private MainForm form;

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own listener, folder and
        /// form.
        /// </summary>
        public ClassroomTests()
        {
            listener.Start();
            Directory.CreateDirectory(dir);
        }

        /// <summary>
        /// Closing client makes the reader thread's ReadLine end. A test that fails before Connect
        /// leaves client and form null, which the null checks allow for. The folder is deleted
        /// last, after the form is closed.
        /// </summary>
        public void Dispose()
        {
            client?.Close();
            listener.Stop();
            if (form != null)
                AppHarness.Close(form);
            Directory.Delete(dir, true);
        }

        private int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        private object F(string name) => AppHarness.Get(form, name);

        /// <summary>
        /// StatusText of the StatusAreaWindow1 control, for example "Connected: Room 5" or
        /// "Disconnected".
        /// </summary>
        private string Status => ((StatusAreaWindow)F("StatusAreaWindow1")).StatusText;

        /// <summary>
        /// AcceptTcpClient blocks until the program's connection arrives. Waiting for the first
        /// "lease " line means each test starts after the program has asked for a licence once. The
        /// TutorSelection test therefore expects two lease lines in all.
        /// </summary>
        private void Connect()
        {
            form = AppHarness.Start();
            AppHarness.Call(form, "Connect", "127.0.0.1:" + Port);
            client = listener.AcceptTcpClient();
            // AutoFlush sends each WriteLine at once, and NewLine "\n" ends every server line with
            // a bare line feed.
            writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
            var reader = new StreamReader(client.GetStream());
            new Thread(() =>
            {
                try
                {
                    // The reader thread ends when ReadLine returns null on an orderly close or
                    // when it throws IOException after the socket is closed.
                    for (string line; (line = reader.ReadLine()) != null;)
                        lock (received) received.Add(line);
                }
                catch (IOException) { }
            }) { IsBackground = true }.Start();
            Expect("lease ");
        }

        /// <summary>
        /// Matches by prefix, keeps arrival order and copies to an array, so callers can enumerate
        /// without holding the lock.
        /// </summary>
        private string[] Lines(string prefix)
        {
            lock (received) return received.Where(l => l.StartsWith(prefix)).ToArray();
        }

        /// <summary>
        /// Each poll pumps one message round, so the form keeps handling its messages while the
        /// test waits. After the deadline, done is checked once more inside Assert.True, so a
        /// timeout fails the test instead of passing silently.
        /// </summary>
        private static void Wait(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!done() && DateTime.Now < end)
                AppHarness.Pump(1);
            Assert.True(done());
        }

        /// <summary>
        /// Lines are never removed from received, so a second Expect with a prefix that was already
        /// seen returns at once.
        /// </summary>
        private void Expect(string line) => Wait(() => Lines(line).Length > 0);

        /// <summary>
        /// done should test for the effect of this particular line; a condition that is already
        /// true returns before the program has read it.
        /// </summary>
        private void Server(string line, Func<bool> done)
        {
            writer.WriteLine(line);
            Wait(done);
        }

        private static void Click(object window, string button) => ((Button)AppHarness.Get(window, button)).PerformClick();

        /// <summary>
        /// The connect handshake sends "hello Default" and a UserPollQueryCulture property. A
        /// refused lease gives exactly one Error_NoLicense line, classroom sets the status text and
        /// name sets the name label. A closed server socket shows Disconnected.
        /// </summary>
        [Fact]
        public void ConnectShowsClassroomAndNameAndRefusedLeaseSetsLicenceError()
        {
            Connect();
            Expect("hello Default ");
            Expect("property UserPollQueryCulture ");
            Server("license refused", () => Lines("myproperty _Error Error_NoLicense").Length == 1);
            Server("classroom Room 5", () => Status == "Connected: Room 5");
            Server("name Anna Berg", () => ((Label)F("nameLabel")).Text == "Anna Berg");
            client.Close();
            Wait(() => Status == "Disconnected");
        }

        /// <summary>
        /// The listener is stopped first, so the connection to Port fails. The 300 ms sleep and the
        /// pump give the failure time to reach the status area. Opening the status area without a
        /// connection must not create a message window.
        /// </summary>
        [Fact]
        public void NoServerListeningShowsDisconnectedAndStatusAreaOpensNothing()
        {
            listener.Stop();
            form = AppHarness.Start();
            AppHarness.Call(form, "Connect", "127.0.0.1:" + Port);
            Thread.Sleep(300);
            AppHarness.Pump();
            Assert.Equal("Disconnected", Status);
            AppHarness.Call(form, "StatusAreaWindow1_EventStatusArea", null, EventArgs.Empty);
            Assert.Null(F("frmStudentMessage"));
        }

        /// <summary>
        /// The form is hidden first to show that a tutor message makes it visible again. A second
        /// message is added to the same window after CRLF. Reply quotes only the last message as
        /// "&gt;&gt; Then record." followed by two line feeds. Cancel disposes the window and
        /// clears the field.
        /// </summary>
        [Fact]
        public void TutorMessageShowsHiddenWindowAppendsAndReplyQuotes()
        {
            Connect();
            form.Hide();
            Server("message Open page 12.", () => F("frmTutorMessage") != null);
            Server("message Then record.", () => ((TextBox)AppHarness.Get(F("frmTutorMessage"), "textArea")).Text.Contains("Then"));
            var window = (Form)F("frmTutorMessage");
            Assert.True(form.Visible);
            Assert.Equal("Open page 12.\r\nThen record.", ((TextBox)AppHarness.Get(window, "textArea")).Text);
            Click(window, "mainButton");
            Assert.Equal(">> Then record.\n\n", ((TextBox)AppHarness.Get(F("frmStudentMessage"), "textArea")).Text);
            Click(window, "cancelButton");
            Assert.True(window.IsDisposed);
            Assert.Null(F("frmTutorMessage"));
        }

        /// <summary>
        /// The second message window is cancelled, so exactly one "send " line must exist in the
        /// end.
        /// </summary>
        [Fact]
        public void ChatButtonAndStatusAreaOpenMessageToTutorSendAndCancel()
        {
            Connect();
            Click(F("ButtonAreaControl1"), "buttonChat");
            ((TextBox)AppHarness.Get(F("frmStudentMessage"), "textArea")).Text = "Please repeat";
            Click(F("frmStudentMessage"), "mainButton");
            Expect("send TextMessage Tutor Please repeat");
            Assert.Null(F("frmStudentMessage"));
            AppHarness.Call(form, "StatusAreaWindow1_EventStatusArea", null, EventArgs.Empty);
            Click(F("frmStudentMessage"), "cancelButton");
            Assert.Null(F("frmStudentMessage"));
            Assert.Single(Lines("send "));
        }

        /// <summary>
        /// A second request disposes the open window and replaces it, so the count stays 1. Apply
        /// sends UserPosition and exactly one UserName line, then closes and removes its window.
        /// "personaldata cancel" removes an open one.
        /// </summary>
        [Fact]
        public void PersonalDataRequestReplacesOlderWindowAppliesAndCancelCloses()
        {
            Connect();
            var windows = (Dictionary<int, Forms.PersonalDataWindow>)F("frmPersonaldataList");
            Server("personaldata", () => windows.Count == 1);
            Form first = windows.Values.Single();
            Server("personaldata", () => first.IsDisposed && windows.Count == 1);
            Form second = windows.Values.Single();
            ((TextBox)AppHarness.Get(second, "nameBox")).Text = "Anna Berg";
            ((TextBox)AppHarness.Get(second, "positionBox")).Text = "Desk 7";
            Click(second, "applyButton");
            Expect("property UserPosition Desk 7");
            Assert.Single(Lines("property UserName Anna Berg"));
            Assert.True(second.IsDisposed);
            Assert.Empty(windows);
            Server("personaldata", () => windows.Count == 1);
            Server("personaldata cancel", () => windows.Count == 0);
        }

        /// <summary>
        /// On first start the window is as wide as the screen is high, and its height is that
        /// divided by the aspect. On 1920×1080 the aspect is 1.7778, so the window is 1080 wide and
        /// (int)(1080 / 1.7778) = 607 high. After stop, the moved bounds are kept in uiData and
        /// restored exactly on the next start. With ScreenFullScreen set, the window has no title
        /// and no taskbar button.
        /// </summary>
        [Fact]
        public void ScreenViewSizesFromAspectThenStoredGeometryAndFullScreen()
        {
            Connect();
            object ui = F("uiData");
            Server("screen start", () => F("screenTransferWin") != null);
            var win = (Form)F("screenTransferWin");
            System.Drawing.Rectangle bounds = Screen.GetBounds(form);
            float aspect = (float)bounds.Width / bounds.Height;
            Assert.Equal(bounds.Height, win.Width);
            Assert.Equal((int)(bounds.Height / aspect), win.Height);
            Assert.True(win.Visible);
            Thread.Sleep(1100);
            AppHarness.Pump();
            Assert.False(((System.Windows.Forms.Timer)F("timerTest")).Enabled);
            Assert.Equal(bounds.Height, win.Width);
            win.SetBounds(40, 30, 500, 300);
            Server("screen stop", () => F("screenTransferWin") == null);
            Assert.Equal(500, AppHarness.Get(ui, "ScreenWidth"));
            Server("screen start", () => F("screenTransferWin") != null);
            win = (Form)F("screenTransferWin");
            Assert.Equal(new System.Drawing.Rectangle(40, 30, 500, 300), win.Bounds);
            Server("screen stop", () => F("screenTransferWin") == null);
            ui.GetType().GetField("ScreenFullScreen").SetValue(ui, true);
            Server("screen start", () => F("screenTransferWin") != null);
            win = (Form)F("screenTransferWin");
            Assert.Equal("", win.Text);
            Assert.False(win.ShowInTaskbar);
            Server("screen stop", () => F("screenTransferWin") == null);
            Thread.Sleep(1100);
            AppHarness.Pump();
        }

        /// <summary>
        /// Each path gets status 1 and then 2, and 3 follows once at the end, so two paths give 1,
        /// 2, 1, 2, 3. a.mp3 is written as a.wav, taking the recording's extension. A path in a
        /// missing folder ends with status 4.
        /// </summary>
        [Fact]
        public void CollectCopiesRecordingToEachPathWithItsExtensionAndReportsCollected()
        {
            Connect();
            string a = Path.Combine(dir, "a.mp3"), b = Path.Combine(dir, "b.wav");
            Server("collect " + a + "|" + b, () => Lines("property PlayerCollectStatus 3").Length == 1);
            Assert.Equal(new[] { "1", "2", "1", "2", "3" }, Lines("property PlayerCollectStatus").Select(l => l.Split(' ')[2]));
            Assert.True(File.Exists(Path.ChangeExtension(a, ".wav")));
            Assert.True(File.Exists(b));
            Server("collect " + Path.Combine(dir, "missing", "c.wav"), () => Lines("property PlayerCollectStatus 4").Length == 1);
        }

        /// <summary>
        /// A transfer for another file leaves m_FileTransferTempSave unchanged and reports nothing.
        /// A matching file clears the field and reports 3 for Completed or 4 for Error, so exactly
        /// these two lines appear, in that order.
        /// </summary>
        [Fact]
        public void CollectTransferHandlerIgnoresOtherFilesAndReportsEnd()
        {
            Connect();
            foreach (FileTransferStatus status in new[] { FileTransferStatus.Completed, FileTransferStatus.Error })
            {
                typeof(MainForm).GetField("m_FileTransferTempSave", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(form, "mine.wav");
                AppHarness.Call(form, "TransferSend_eventTransferEndedForCollect", new TransferEndedEventArgs { Transfer = new FileTransfer { Filename = "other.wav", Status = status } });
                Assert.Equal("mine.wav", F("m_FileTransferTempSave"));
                AppHarness.Call(form, "TransferSend_eventTransferEndedForCollect", new TransferEndedEventArgs { Transfer = new FileTransfer { Filename = "mine.wav", Status = status } });
                Assert.Null(F("m_FileTransferTempSave"));
            }
            Expect("property PlayerCollectStatus 4");
            Assert.Equal(new[] { "property PlayerCollectStatus 3", "property PlayerCollectStatus 4" }, Lines("property PlayerCollectStatus"));
        }

        [Fact]
        public void TutorSelectionAsksTheLeaseAndTheRefusalJoinsNothing()
        {
            Connect();
            Server("classroom Room 5", () => Status == "Connected: Room 5");
            // The WinForms timer ticks on this thread's message loop, so it can fill in and
            // confirm the selection window while the Call below is still running. It is disposed
            // once Call returns.
            var answer = new System.Windows.Forms.Timer { Interval = 50 };
            answer.Tick += (s, e) =>
            {
                var window = (Form)F("frmTutorSelectionWindow");
                if (window == null || !window.Visible) return;
                answer.Stop();
                ((TextBox)AppHarness.Get(window, "classroomBox")).Text = "Room 12";
                Click(window, "okButton");
            };
            answer.Start();
            AppHarness.Call(form, "menuItemTutorSelection_Click", form, EventArgs.Empty);
            answer.Dispose();
            Wait(() => Lines("lease ").Length == 2);
            Server("license refused", () => Lines("myproperty _Error Error_NoLicense").Length == 1);
            // After the refusal, no context line is sent and the status keeps the old classroom.
            Assert.Empty(Lines("context"));
            Assert.Equal("Connected: Room 5", Status);
        }

        /// <summary>
        /// The handler is called directly with each reply. A failed lease gives its error property
        /// and an empty licence text. A successful lease sends the current classroom as context and
        /// sets the text to name and user, "Lic\nUser". A release switches the context to Default.
        /// Only Success removes licenseError.
        /// </summary>
        [Theory]
        [InlineData(Result.Error_NoneAvailable, Command.Lease, "myproperty _Error Error_NoneAvailable", "")]
        [InlineData(Result.Success, Command.Lease, "context Room 5", "Lic\nUser")]
        [InlineData(Result.Success, Command.Release, "context Default", "")]
        public void LicenceReplySwitch(Result result, Command action, string line, string about)
        {
            Connect();
            Server("classroom Room 5", () => Status == "Connected: Room 5");
            AppHarness.Call(form, "cApi_ConnectivityEventsLicense", new LicenseReply { Result = result, Action = action, License = new LicenseInfo { LicenseName = "Lic", LicenseUser = "User" } });
            Expect(line);
            Assert.Equal(result == Result.Success ? 1 : 0, Lines("removeproperty licenseError").Length);
            Assert.Equal(about, F("aboutLicenseText"));
        }
    }
}
