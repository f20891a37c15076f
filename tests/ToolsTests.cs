/*
 * Checks the main window's tools and help commands: settings and admin settings, personal data,
 * the About window, the sound device and audio wizards, the choice of recording source, the volume
 * bar and mixer, and culture handling. Windows are driven by setting their private controls
 * through Field and Set and pressing their buttons. Results are read back from the DataReader, the
 * registry, the mixer and the form's fields. Tests that change the UI culture or write the
 * settings file restore the culture and delete the file in finally, and the About test deletes its
 * registry key.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using MixerControl;
using StudentApplication.Class;
using StudentApplication.Forms;
using Rd = StudentApplication.Class.DataReader.ReaderDataType;
using Xunit;

namespace StudentApplication.Tests
{
    public class ToolsTests
    {
        /// <summary>
        /// Casts whatever AppHarness.Get returns; a wrong type argument throws
        /// InvalidCastException.
        /// </summary>
        private static T Field<T>(object target, string name) => (T)AppHarness.Get(target, name);

        /// <summary>
        /// Writes a field of the object's runtime type, public or not; GetField returns null for an
        /// unknown name, so a misspelt name fails with NullReferenceException.
        /// </summary>
        private static void Set(object target, string name, object value) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

        /// <summary>
        /// Menu handlers are called directly with a null sender and empty arguments.
        /// </summary>
        private static void Menu(MainForm form, string handler) => AppHarness.Call(form, handler, null, EventArgs.Empty);

        private static void Click(object window, string button) => Field<Button>(window, button).PerformClick();

        private static object Data(MainForm form, Rd type) => Field<DataReader>(form, "myDataReader").Get(type);

        private static Mixer MixerOf(MainForm form) => Field<ConnectivityApi>(form, "cApi").Mixer;

        /// <summary>
        /// Reads the culture value kept under the current user's shared components key; if that key
        /// is missing, OpenSubKey returns null and this throws.
        /// </summary>
        private static object SharedCulture() => Registry.CurrentUser.OpenSubKey(CMCCommon.CMCCommonDefs.GetSharedComponentsRegistryRoot()).GetValue("Culture");

        // The translation files lie in the test folder, not in the test host's start folder.
        private static MainForm StartInTestFolder(string postfix)
        {
            // Create is used instead of Start so the start folder and postfix can be set before
            // the form is first shown and pumped.
            MainForm form = AppHarness.Create();
            object uiData = AppHarness.Get(form, "uiData");
            Set(uiData, "ApplicationStartDirectory", AppDomain.CurrentDomain.BaseDirectory);
            if (postfix != null)
                Set(uiData, "Postfix", postfix);
            form.Show();
            AppHarness.Pump();
            return form;
        }

        [Fact]
        public void SettingsApplyStoresChoicesAndRestartShowsThem()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            MainForm form = StartInTestFolder(null), again = null;
            try
            {
                Menu(form, "menuItemSettings_Click");
                var window = Field<SettingsControlWindow>(form, "settingsControlWindow");
                var languages = Field<ComboBox>(window, "languageCombo");
                // Only the two translations found in the test folder are offered.
                Assert.Equal(new[] { "en-US", "fi-FI" }, languages.Items.Cast<object>().Select(i => AppHarness.Get(i, "Name")));
                languages.SelectedIndex = 1;
                window.SetPropertyBool(SettingsWindowControlType.AlwaysOnTopCheck, true);
                window.SetPropertyBool(SettingsWindowControlType.AudioGraphCheck, true);
                window.SetProperty(SettingsWindowPropertyType.SelectedSampleRate, "44100");
                window.SetProperty(SettingsWindowPropertyType.SelectedChannel, "2");
                // Apply is expected to close the window and store every choice.
                Click(window, "applyButton");

                Assert.Null(AppHarness.Get(form, "settingsControlWindow"));
                // The culture is stored in three places: the settings data, the thread's UI
                // culture and the shared registry value.
                Assert.Equal("fi-FI", Data(form, Rd.Culture));
                Assert.Equal("fi-FI", Thread.CurrentThread.CurrentUICulture.Name);
                Assert.Equal("fi-FI", SharedCulture());
                Assert.True(form.TopMost);
                // The values are stored as strings, for example "44100" for the sample rate.
                Assert.Equal(new object[] { "True", "True", "44100", "2" }, new[] { Rd.AlwaysOnTop, Rd.AudioGraph, Rd.SaveSampleRate, Rd.SaveChannel }.Select(t => Data(form, t)));

                // A second form given the first form's Postfix is expected to read back what the
                // first one stored.
                again = StartInTestFolder((string)AppHarness.Get(AppHarness.Get(form, "uiData"), "Postfix"));
                Menu(again, "menuItemSettings_Click");
                window = Field<SettingsControlWindow>(again, "settingsControlWindow");
                Assert.Equal("fi-FI", window.SelectedCulture);
                Assert.True(window.GetPropertyBool(SettingsWindowControlType.AlwaysOnTopCheck) && window.GetPropertyBool(SettingsWindowControlType.AudioGraphCheck));
                Assert.Equal("2", window.GetPropertyString(SettingsWindowPropertyType.SelectedChannel));
                Click(window, "cancelButton");
                Assert.Null(AppHarness.Get(again, "settingsControlWindow"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
                // Deletes the settings file the first form wrote, so its choices do not reach
                // later tests.
                File.Delete(Field<string>(Field<DataReader>(form, "myDataReader"), "filePath"));
                AppHarness.Close(form);
                if (again != null)
                    AppHarness.Close(again);
            }
        }

        [Fact]
        public void AdminSettingsFromTheToolsMenuKeepsTheTutorSelectionOnOk()
        {
            MainForm form = AppHarness.Start();
            AdminSettingsWindow shown = null;
            // Polls until an AdminSettingsWindow is visible, then flips the tutor selection and
            // presses OK.
            var answer = new System.Windows.Forms.Timer { Interval = 50 };
            answer.Tick += (s, e) =>
            {
                shown = Application.OpenForms.OfType<AdminSettingsWindow>().FirstOrDefault(f => f.Visible);
                if (shown == null) return;
                answer.Stop();
                Field<CheckBox>(shown, "tutorSelectionCheck").Checked = !Field<CheckBox>(shown, "tutorSelectionCheck").Checked;
                Click(shown, "okButton");
            };
            try
            {
                bool before = (bool)AppHarness.Call(form, "readTutorSelection");
                answer.Start();
                // The assertions rely on PerformClick returning only after the timer has answered
                // the window, so shown is already set.
                Field<MenuItem>(form, "menuItemAdminSettings").PerformClick();
                Assert.Equal("Administrator settings", shown.Text);
                // OK must keep the flipped tutor selection.
                Assert.Equal(!before, AppHarness.Call(form, "readTutorSelection"));
                Assert.Null(AppHarness.Get(form, "frmAdminSettings"));
            }
            finally
            {
                answer.Dispose();
                AppHarness.Close(form);
            }
        }

        [Fact]
        public void PersonalDataApplyStoresNameAndPositionAndCancelCloses()
        {
            MainForm form = AppHarness.Start();
            try
            {
                // Exactly one entry is expected in this dictionary after each menu click.
                var windows = Field<IDictionary>(form, "frmPersonaldataList");
                Menu(form, "menuItemPersonalData_Click");
                var window = windows.Values.Cast<PersonalDataWindow>().Single();
                Field<TextBox>(window, "nameBox").Text = "Anna";
                Field<TextBox>(window, "positionBox").Text = "Row 3";
                // Apply stores the name and position in the connectivity API, shows the name in
                // the main window and disposes the window.
                Click(window, "applyButton");

                Assert.True(window.IsDisposed);
                var cApi = Field<ConnectivityApi>(form, "cApi");
                Assert.Equal(new[] { "Anna", "Row 3" }, new[] { cApi.GetMyName(), cApi.GetMyPosition() });
                Assert.Equal("Anna", Field<Label>(form, "nameLabel").Text);

                Menu(form, "menuItemPersonalData_Click");
                window = windows.Values.Cast<PersonalDataWindow>().Single();
                // Reopening shows the stored position.
                Assert.Equal("Row 3", Field<TextBox>(window, "positionBox").Text);
                Click(window, "cancelButton");
                Assert.True(window.IsDisposed);
                // Cancel disposes the window and also removes it from the dictionary.
                Assert.Empty(windows);
            }
            finally
            {
                AppHarness.Close(form);
            }
        }

        [Theory]
        [InlineData(null, false, false, -3000)]
        [InlineData(-1, true, false, 5000)]
        [InlineData(2, false, true, -3000)]
        [InlineData(1, false, false, 5000)]
        public void AboutShowsVoiceLogosAndStaysOnTheScreen(int? vtype, bool ivona, bool nuance, int formX)
        {
            string voices = CMCCommon.CMCCommonDefs.GetBrandRegistryRoot() + @"\Voices";
            Type voiceType = typeof(MainForm).GetNestedType("VoiceVType", BindingFlags.NonPublic);
            MainForm form = AppHarness.Start();
            try
            {
                // A null vtype leaves the key absent, -1 creates the key without a vtype value,
                // and 1 or 2 write that value. The expected results: a key without a value counts
                // as Ivona, 2 as Nuance, and 1 as neither.
                if (vtype != null)
                {
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(voices + @"\Setup\voice"))
                        if (vtype >= 0)
                            key.SetValue("vtype", vtype.Value);
                }
                Assert.Equal(ivona, AppHarness.Call(form, "IsVoicePresent", Enum.Parse(voiceType, "Ivona")));
                Assert.Equal(nuance, AppHarness.Call(form, "IsVoicePresent", Enum.Parse(voiceType, "Nuance")));

                // X -3000 is expected to clamp About to X 0; X 5000 to the primary working area's
                // width minus About's width.
                form.Location = new Point(formX, 20);
                Menu(form, "menuItemAbout_Click");
                var about = Field<AboutWindowControl>(form, "aboutWindowControl");
                Assert.Equal(formX < 0 ? 0 : Screen.PrimaryScreen.WorkingArea.Width - about.Width, about.Location.X);
                Assert.Equal(ivona, Field<PictureBox>(about, "ivonaLogo").Visible);
                Assert.Equal(nuance, Field<PictureBox>(about, "nuanceLogo").Visible);
                Assert.Equal("Copyright (c) Language Lab", Field<Label>(about, "copyrightLabel").Text);
                Click(about, "okButton");
                Assert.Null(AppHarness.Get(form, "aboutWindowControl"));
            }
            finally
            {
                // With false, DeleteSubKeyTree does not throw when the key was never created, as
                // in the null case.
                Registry.LocalMachine.DeleteSubKeyTree(voices, false);
                AppHarness.Close(form);
            }
        }

        [Theory]
        [InlineData("/autosave", true)]
        [InlineData("/autocancel", false)]
        public void SoundWizardSaveReinitialisesTheMixer(string answer, bool saved)
        {
            MainForm form = AppHarness.Start();
            try
            {
                Mixer before = MixerOf(form);
                // Volume 0.2 shows as 20000 on the bar, which the cancel case expects to remain.
                before.SetVolume(StudyAudioDevice.StudentIn, 0.2);
                // The wizard runs with /autosave or /autocancel and is waited for; its Exited
                // handler is then called by hand.
                Process wizard = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SoundDeviceWizard.exe"), answer) { UseShellExecute = false });
                wizard.WaitForExit();
                AppHarness.Call(form, "SoundDeviceWizard_Exited", wizard, EventArgs.Empty);
                AppHarness.Pump();

                // After saving, the API is expected to hold a different mixer; after cancelling,
                // the same one.
                Assert.Equal(saved, before != MixerOf(form));
                // After saving, the bar shows 74999 and the status area reports working devices;
                // after cancelling, the bar keeps 20000 and no message is shown.
                Assert.Equal(saved ? 74999 : 20000, Field<TrackBar>(AppHarness.Get(form, "volumebar1"), "trackVolume").Value);
                Assert.Equal(saved ? "The audio devices are working." : "", Field<StatusAreaWindow>(form, "StatusAreaWindow1").ErrorText);
            }
            finally
            {
                AppHarness.Close(form);
            }
        }

        [Fact]
        public void AudioWizardReportsTheDevicesAndAFailedRecordingDevice()
        {
            MainForm form = AppHarness.Start();
            try
            {
                var status = Field<StatusAreaWindow>(form, "StatusAreaWindow1");
                var timer = Field<System.Windows.Forms.Timer>(form, "errorTimer");
                // The wizard's result shows in the status area and starts errorTimer.
                Menu(form, "menuItemAudioWizard_Click");
                Assert.Equal("The audio devices are working.", status.ErrorText);
                Assert.True(timer.Enabled);

                // Selecting StudentIn as the recording source is expected to fail and to report
                // that.
                Field<ConnectivityApi>(form, "cApi").SelectRecordingSource(StudyAudioDevice.StudentIn);
                Assert.Equal("The recording device could not be selected.", status.ErrorText);
                // A tick clears the message and stops the timer.
                AppHarness.Call(form, "errorTimer_Tick", timer, EventArgs.Empty);
                Assert.Equal("", status.ErrorText);
                Assert.False(timer.Enabled);
            }
            finally
            {
                AppHarness.Close(form);
            }
        }

        [Fact]
        public void RecordingSourceMenuAndPlayerButtonsSelectAndMarkTheSource()
        {
            MainForm form = AppHarness.Start();
            try
            {
                // As the assertions show, indexes 0, 1 and 2 select line in, microphone and stereo
                // mix.
                var buttons = Field<Button[]>(AppHarness.Get(form, "playerUI"), "buttonSources");
                Menu(form, "menuItemAudioLineIn_Click");
                Assert.Equal(StudyAudioDevice.LineIn, MixerOf(form).RecordingSource);
                Assert.True(buttons[0].Font.Bold);
                buttons[1].PerformClick();
                Assert.Equal(StudyAudioDevice.Microphone, MixerOf(form).RecordingSource);
                buttons[2].PerformClick();
                Assert.Equal(StudyAudioDevice.StereoMix, MixerOf(form).RecordingSource);
                // Only the button of the current source is bold.
                Assert.Equal(new[] { false, false, true }, buttons.Select(b => b.Font.Bold));
            }
            finally
            {
                AppHarness.Close(form);
            }
        }

        [Fact]
        public void VolumeBarSetsTheMixerAndTheMixerShowsInBarPlayerAndAdminWindow()
        {
            MainForm form = AppHarness.Start();
            var admin = new AdminSettingsWindow();
            try
            {
                object bar = AppHarness.Get(form, "volumebar1");
                Mixer mixer = MixerOf(form);
                // From bar to mixer: 40000 gives volume 0.4, unchecking sound mutes, and checking
                // side tone turns side tone on.
                Field<TrackBar>(bar, "trackVolume").Value = 40000;
                Field<CheckBox>(bar, "checkSound").Checked = false;
                Field<CheckBox>(bar, "checkSideTone").Checked = true;
                Assert.Equal(0.4, mixer.GetVolume(StudyAudioDevice.StudentIn));
                Assert.True(mixer.Mute && mixer.Sidetone);

                // From mixer to bar: volume 0.3 shows as 30000, and turning side tone off unchecks
                // its box.
                mixer.SetVolume(StudyAudioDevice.StudentIn, 0.3);
                mixer.Sidetone = false;
                Assert.Equal(30000, Field<TrackBar>(bar, "trackVolume").Value);
                Assert.False(Field<CheckBox>(bar, "checkSideTone").Checked);

                // A fresh AdminSettingsWindow is put into frmAdminSettings so updateMixerView
                // updates it as well.
                Set(form, "frmAdminSettings", admin);
                mixer.Mute = false;
                mixer.Sidetone = true;
                // Pushes the mixer state to the bar and to the admin window; unmuting checks the
                // sound box.
                AppHarness.Call(form, "updateMixerView");
                Assert.True(Field<CheckBox>(bar, "checkSound").Checked && Field<CheckBox>(bar, "checkSideTone").Checked);
                // The admin bar is scaled by 65535: (int)(0.3 * 65535) gives 19660.
                Assert.Equal((int)(0.3 * 65535), Field<TrackBar>(admin, "playbackBar").Value);
            }
            finally
            {
                admin.Dispose();
                AppHarness.Close(form);
            }
        }

        [Fact]
        public void UnknownCultureKeepsTheUICultureAndUtilityCopyIgnoresNull()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            MainForm form = AppHarness.Start();
            try
            {
                // The UI culture is set to fi-FI first, so the check shows that readCulture left
                // it alone.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fi-FI");
                // An unknown culture name is expected to leave the UI culture unchanged.
                Field<DataReader>(form, "myDataReader").Set(Rd.Culture, "qq-Nowhere-Unknown");
                AppHarness.Call(form, "readCulture");
                Assert.Equal("fi-FI", Thread.CurrentThread.CurrentUICulture.Name);

                AppHarness.Call(form, "WriteUtilityCulture", "de-DE");
                // The null is wrapped in an array so it arrives as the single argument; writing
                // null is expected to be ignored and to keep de-DE.
                AppHarness.Call(form, "WriteUtilityCulture", new object[] { null });
                Assert.Equal("de-DE", SharedCulture());
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
                // Deletes the settings file written by the culture change.
                File.Delete(Field<string>(Field<DataReader>(form, "myDataReader"), "filePath"));
                AppHarness.Close(form);
            }
        }
    }
}
