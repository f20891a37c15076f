using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualBasic.ApplicationServices;
using Xunit;

namespace StudentApplication.Tests
{
    public class WindowTests
    {
        private static object UiData(MainForm form) => AppHarness.Get(form, "uiData");

        private static object Field(object target, string name) => target.GetType().GetField(name).GetValue(target);

        [Theory]
        [InlineData("/PRODUCT=LITE", 1)]
        [InlineData("/PRODUCT=1200", 2)]
        [InlineData("/PRODUCT=TUTORPLAYER", 95)]
        [InlineData("/product=tutorplayer", 95)]
        [InlineData("/OTHER", 0)]
        public void CommandLineSwitchesReachTheirSettings(string product, int identity)
        {
            MainForm form = AppHarness.Create();
            try
            {
                AppHarness.Call(form, "readCommandLine", (object)new[] { "Student.exe", "/POSTFIX=a=b", "/CONNECTIONID=c7", "/LOG", "/UI", product });
                object uiData = UiData(form);
                Assert.Equal("b", Field(uiData, "Postfix"));
                Assert.Equal("c7", Field(uiData, "ConnectionID"));
                Assert.True((bool)Field(uiData, "LogWriting"));
                Assert.True((bool)Field(uiData, "ShowUIAtStart"));
                Assert.Equal(identity, AppHarness.Get(form, "initialProgramIdentity"));
            }
            finally
            {
                AppHarness.Close(form);
            }
        }

        [Fact]
        public void SecondLaunchOpensItsFileOnlyWhenAFileCanBeOpened()
        {
            string wav = WavFile(2);
            MainForm form = AppHarness.Start();
            try
            {
                var startupNextInstance = typeof(StudentApplicationBase).GetMethod("this_StartupNextInstance", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                Form wait = (Form)AppHarness.Get(form, "frmWaitPopup");
                wait.Show();
                startupNextInstance.Invoke(AppHarness.App, new object[] { null, new StartupNextInstanceEventArgs(new ReadOnlyCollection<string>(new[] { wav, "/tutorplayer" }), true) });
                AppHarness.Pump();
                Assert.True(string.IsNullOrEmpty(PlayerFile(form)));
                Assert.True(form.internal_IsTutorPlayer);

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
                reader.Set(StudentApplication.Class.DataReader.ReaderDataType.NoExit, true);
                AppHarness.Call(form, "closeButton_EventButton", null, EventArgs.Empty);
                AppHarness.Pump();
                Assert.False(form.IsDisposed, "refused");
                Assert.False(form.Visible, "hidden");

                AppHarness.Call(form, "menuItem14_Click", null, EventArgs.Empty);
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

        internal static string PlayerFile(MainForm form)
        {
            var cApi = (ConnectivityApi)AppHarness.Get(form, "cApi");
            return cApi.GetPlayerInterface().FileName;
        }

        internal static string WavFile(int seconds)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
            using (var w = new BinaryWriter(File.Create(path)))
            {
                int data = 8000 * 2 * seconds;
                w.Write(System.Text.Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + data);
                w.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt ")); w.Write(16); w.Write((short)1); w.Write((short)1);
                w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
                w.Write(System.Text.Encoding.ASCII.GetBytes("data")); w.Write(data); w.Write(new byte[data]);
            }
            return path;
        }
    }
}
