/*
 * These xUnit tests drive the student application's main window through AppHarness, which starts a
 * MainForm, reads and calls its private members by name, pumps pending messages and closes the
 * form. Six tests start a form, act on it, assert, and close it in a finally block so a failed
 * assertion does not leave a window open. One test instead runs the built executable under mono as
 * a separate process with its own HOME and TMP. The helpers at the end read which file the player
 * has loaded and write temporary WAV files.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualBasic.ApplicationServices;
using Xunit;

namespace StudentApplication.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// Fetches the form's private uiData object, which the menu test then changes in place.
        /// </summary>
        private static object UiData(MainForm form) => AppHarness.Get(form, "uiData");

        /// <summary>
        /// GetField(name) with no binding flags finds only public fields, so a non-public name
        /// returns null and GetValue then throws.
        /// </summary>
        private static object Field(object target, string name) => target.GetType().GetField(name).GetValue(target);

        // The started program: /POSTFIX names its My files folder, and /product=lite (any case)
        // makes it the Solo program, which ends because activation is refused.
        [Fact]
        public void PostfixAndLiteSwitchesTakeEffectInTheStartedProgram()
        {
            // A fresh GUID-named folder keeps the program's My files folder out of the real home
            // directory, and lets the check below see only what this run created.
            string home = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            var start = new ProcessStartInfo("mono", "Student.exe /POSTFIX=a=b /product=lite") { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory };
            // The chained assignment points both HOME and TMP at the same scratch folder.
            start.EnvironmentVariables["HOME"] = start.EnvironmentVariables["TMP"] = home;
            using (Process program = Process.Start(start))
            {
                // The lite program is expected to exit on its own; waiting up to 30 seconds and
                // killing it on timeout means no stray process is left behind when the assertion
                // fails.
                bool ended = program.WaitForExit(30000);
                if (!ended) program.Kill();
                Assert.True(ended);
            }
            // With the argument a=b, the expected folder name ends in "_b", the part after the
            // last '='.
            Assert.True(Directory.Exists(Path.Combine(home, "Language Lab My files_b")));
            Directory.Delete(home, true);
        }

        [Fact]
        public void SecondLaunchOpensItsFileOnlyWhenAFileCanBeOpened()
        {
            string wav = WavFile(2);
            MainForm form = AppHarness.Start();
            try
            {
                // The second-launch handler is non-public, so it is called directly by reflection
                // instead of starting a second process.
                var startupNextInstance = typeof(StudentApplicationBase).GetMethod("this_StartupNextInstance", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                // While the wait popup is visible, the test expects the passed file not to be
                // opened, although the /tutorplayer switch still takes effect.
                Form wait = (Form)AppHarness.Get(form, "frmWaitPopup");
                wait.Show();
                startupNextInstance.Invoke(AppHarness.App, new object[] { null, new StartupNextInstanceEventArgs(new ReadOnlyCollection<string>(new[] { wav, "/tutorplayer" }), true) });
                AppHarness.Pump();
                Assert.True(string.IsNullOrEmpty(PlayerFile(form)));
                Assert.True(form.internal_IsTutorPlayer);

                // With the popup hidden, the same call is expected to load the WAV into the
                // player.
                wait.Hide();
                startupNextInstance.Invoke(AppHarness.App, new object[] { null, new StartupNextInstanceEventArgs(new ReadOnlyCollection<string>(new[] { wav }), true) });
                AppHarness.Pump();
                Assert.Equal(wav, PlayerFile(form));
            }
            finally
            {
                AppHarness.Close(form);
                File.Delete(wav);
            }
        }

        [Fact]
        public void RefusedCloseGoesToTheTrayAndTheTrayShowsTheWindowAgain()
        {
            MainForm form = AppHarness.Start();
            try
            {
                var reader = (StudentApplication.Class.DataReader)AppHarness.Get(form, "myDataReader");
                // With NoExit on, the close button is expected to hide the window instead of
                // closing it.
                reader.Set(StudentApplication.Class.DataReader.ReaderDataType.NoExit, true);
                AppHarness.Call(form, "closeButton_EventButton", null, EventArgs.Empty);
                AppHarness.Pump();
                Assert.False(form.IsDisposed, "refused");
                Assert.False(form.Visible, "hidden");

                // Exit from the tray menu is also expected to leave the form alive while NoExit is
                // still set.
                AppHarness.Call(form, "menuItemTrayExit_Click", null, EventArgs.Empty);
                Assert.False(form.IsDisposed);
                AppHarness.Call(form, "notifyIcon1_DoubleClick", null, EventArgs.Empty);
                Assert.True(form.Visible, "shown");


            }
            finally
            {
                AppHarness.Close(form);
            }
        }

        [Fact]
        public void HideAndShowRunTheStartUpOnce()
        {
            MainForm form = AppHarness.Start();
            try
            {
                int loads = 0;
                // The handler is attached after start-up, so it counts only Load events raised by
                // the hide and show below; the expected count is zero.
                form.Load += (s, e) => loads++;
                AppHarness.Call(form, "toggleHidden", true, false);
                AppHarness.Call(form, "notifyIcon1_DoubleClick", null, EventArgs.Empty);
                AppHarness.Pump();
                Assert.True(form.Visible);
                Assert.Equal(0, loads);
            }
            finally
            {
                AppHarness.Close(form);
            }
        }

        [Fact]
        public void CloseButtonExitsWhenNoExitIsOff()
        {
            MainForm form = AppHarness.Start();
            try
            {
                // A freshly started form is relied on to have NoExit off.
                bool closed = false;
                form.FormClosed += (s, e) => closed = true;
                AppHarness.Call(form, "closeButton_EventButton", null, EventArgs.Empty);
                AppHarness.Pump();
                Assert.True(closed);
            }
            finally
            {
                AppHarness.Close(form);
            }
        }

        [Fact]
        public void TitleBarDragMovesTheWindow()
        {
            MainForm form = AppHarness.Start();
            try
            {
                Point start = form.Location;
                // The cursor is at (300,300) on mouse-down and (340,320) on move, so the window is
                // expected to shift by (+40,+20) from its start position.
                Cursor.Position = new Point(300, 300);
                AppHarness.Call(form, "form_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                Cursor.Position = new Point(340, 320);
                AppHarness.Call(form, "form_MoveForm", null, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));
                AppHarness.Call(form, "form_MouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                Assert.Equal(new Point(start.X + 40, start.Y + 20), form.Location);

            }
            finally
            {
                AppHarness.Close(form);
            }
        }

        [Fact]
        public void ToolsMenuShowsItemsByModuleFeatures()
        {
            MainForm form = AppHarness.Start();
            try
            {
                object uiData = UiData(form);
                long[] map = (long[])Field(uiData, "FeatureMapTable");
                var features = uiData.GetType().GetField("FeatureSystem");
                MenuItem import = (MenuItem)AppHarness.Get(form, "menuItemImportContent");
                MenuItem subtitles = (MenuItem)AppHarness.Get(form, "menuItemSubtitles");

                // FeatureSystem is overwritten with entry 27 of the form's own map table, and the
                // Popup handler recomputes item visibility; entry 24 below is expected to give the
                // opposite result.
                features.SetValue(uiData, map[27]);
                AppHarness.Call(form, "settingsMenu_Popup", null, EventArgs.Empty);
                Assert.True(import.Visible);
                Assert.False(subtitles.Visible);

                features.SetValue(uiData, map[24]);
                AppHarness.Call(form, "settingsMenu_Popup", null, EventArgs.Empty);
                Assert.False(import.Visible);
                Assert.True(subtitles.Visible);
            }
            finally
            {
                AppHarness.Close(form);
            }
        }

        /// <summary>
        /// Returns the file name held by the player interface; null or empty means nothing has been
        /// loaded.
        /// </summary>
        internal static string PlayerFile(MainForm form)
        {
            var cApi = (ConnectivityApi)AppHarness.Get(form, "cApi");
            return cApi.GetPlayerInterface().FileName;
        }

        /// <summary>
        /// Writes a WAV of the given length, built by AppHarness, to a unique temp path; the caller
        /// must delete it.
        /// </summary>
        internal static string WavFile(int seconds)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
            File.WriteAllBytes(path, AppHarness.Wav(seconds));
            return path;
        }
    }
}
