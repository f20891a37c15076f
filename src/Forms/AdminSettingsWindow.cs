/*
 * Shows an administrator dialog with three volume track bars, two check boxes, two information
 * labels and OK, Cancel and export buttons, every control at fixed coordinates. Callers localise
 * it through SetProperty, which uses controlOf to route each enum value to a control's text or
 * tooltip, or stores the two strings the export dialog needs later. OK and Cancel end the dialog
 * through PopupLayout.Finish with the matching result. Export writes the configuration key to a
 * file in the Registry Editor text format by walking the key recursively.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace StudentApplication.Forms
{
    public class AdminSettingsWindow : Form
    {
        /// <summary>
        /// Text and PrimaryContent values set visible text, Tooltip values set tooltips, and the
        /// two SaveRegistry values are only stored for the export dialog.
        /// </summary>
        public enum AdminSettingsWindowPropertyType
        {
            TextTitle,
            TextOk,
            TextCancel,
            TextTitleGroupBox,
            TextPlaybackVolume,
            TextRecordingMicrophone,
            TextRecordingWaveOutMix,
            TextExportRegistryButton,
            TextTitleGroupBoxStartup,
            TextAssociate,
            TextTitleGroupBoxTutorSelection,
            TextTutorSelection,
            TextSaveRegistryTitle,
            TextSaveRegistryFilter,
            TextMyFilesGroupBox,
            TextMyFiles,
            PrimaryContentGroupText,
            PrimaryContentText,
            TooltipPlaybackVolumeControlTrackbar,
            TooltipPlaybackVolumeControlLabel,
            TooltipRecordingMicrophoneTrackbar,
            TooltipRecordingMicrophoneLabel,
            TooltipRecordingWaveOutMixTrackbar,
            TooltipRecordingWaveOutMixLabel,
            TooltipApplyButton,
            TooltipCancelButton,
            TooltipExportRegistryButton,
            TooltipAssociateCheckBox,
            TooltipTutorSelectionCheckBox
        }

        /// <summary>
        /// One tooltip component serves every control on the form.
        /// </summary>
        private readonly ToolTip toolTip = new ToolTip();
        private readonly GroupBox audioGroup;
        private readonly Label playbackLabel;
        private readonly Label microphoneLabel;
        private readonly Label waveOutMixLabel;
        private readonly TrackBar playbackBar;
        private readonly TrackBar microphoneBar;
        private readonly TrackBar waveOutMixBar;
        private readonly GroupBox startupGroup;
        private readonly CheckBox associateCheck;
        private readonly GroupBox tutorSelectionGroup;
        private readonly CheckBox tutorSelectionCheck;
        private readonly GroupBox myFilesGroup;
        private readonly Label myFilesLabel;
        private readonly GroupBox primaryContentGroup;
        private readonly Label primaryContentLabel;
        private readonly Button okButton;
        private readonly Button cancelButton;
        private readonly Button exportButton;
        /// <summary>
        /// These stay empty until SetProperty supplies them; the save dialog is built with whatever
        /// they hold at the moment of the click.
        /// </summary>
        private string saveRegistryTitle = "";
        private string saveRegistryFilter = "";

        /// <summary>
        /// The configuration key the running program reads; the export writes this key.
        /// </summary>
        public string RegistryPath = Brand.Brand.RegistryFullPath;

        public AdminSettingsWindow()
        {
            Panel main = PopupLayout.Init(this, null, 420, 398, out FlowLayoutPanel buttons);
            // The audio group is 160 tall; each later group is 48 tall and starts 56 below the
            // previous one (174, 230, 286, 342), leaving 8 between groups and ending at 390, under
            // the 398 passed to Init.
            audioGroup = addGroup(main, PopupLayout.Gap, 160);
            // Rows are 44 apart: the labels sit at 26, 70 and 114, and their bars sit 6 higher at
            // 20, 64 and 108, to the right of the 140-wide labels.
            playbackLabel = PopupLayout.AddLabel(audioGroup, PopupLayout.Gap, 26, 140);
            playbackBar = addTrackBar(audioGroup, 20);
            microphoneLabel = PopupLayout.AddLabel(audioGroup, PopupLayout.Gap, 70, 140);
            microphoneBar = addTrackBar(audioGroup, 64);
            waveOutMixLabel = PopupLayout.AddLabel(audioGroup, PopupLayout.Gap, 114, 140);
            waveOutMixBar = addTrackBar(audioGroup, 108);
            startupGroup = addGroup(main, 174, 48);
            associateCheck = addCheck(startupGroup);
            tutorSelectionGroup = addGroup(main, 230, 48);
            tutorSelectionCheck = addCheck(tutorSelectionGroup);
            myFilesGroup = addGroup(main, 286, 48);
            myFilesLabel = PopupLayout.AddLabel(myFilesGroup, PopupLayout.Gap, 20, 388);
            primaryContentGroup = addGroup(main, 342, 48);
            primaryContentLabel = PopupLayout.AddLabel(primaryContentGroup, PopupLayout.Gap, 20, 388);
            // Buttons are added as cancel, OK, export, and this order fixes their sequence in the
            // button row. The two dialog buttons end the dialog with their result, while export
            // leaves it open.
            cancelButton = PopupLayout.AddButton(buttons, (s, e) => PopupLayout.Finish(this, DialogResult.Cancel));
            okButton = PopupLayout.AddButton(buttons, (s, e) => PopupLayout.Finish(this, DialogResult.OK));
            exportButton = PopupLayout.AddButton(buttons, (s, e) => exportRegistry());
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Reads and writes the check box directly, so the value is whatever the user last set on
        /// screen, not a cached copy.
        /// </summary>
        public bool Associate
        {
            get { return associateCheck.Checked; }
            set { associateCheck.Checked = value; }
        }

        public bool TutorSelection
        {
            get { return tutorSelectionCheck.Checked; }
            set { tutorSelectionCheck.Checked = value; }
        }

        public void SetPlaybackVolume(int volume)
        {
            // A call from another thread is re-posted to the UI thread with BeginInvoke and
            // returns at once, so the bar is updated later.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<int>(SetPlaybackVolume), volume);
                return;
            }
            // Maximum only grows, to fit an oversized value, before Value is set, and values below
            // Minimum are raised to it, so Value is never given an out-of-range number. For
            // example, 70000 lifts Maximum from 65535 to 70000, and -5 becomes 0 with the default
            // Minimum.
            playbackBar.Maximum = Math.Max(playbackBar.Maximum, volume);
            playbackBar.Value = Math.Max(playbackBar.Minimum, volume);
        }

        public void SetProperty(AdminSettingsWindowPropertyType type, string text)
        {
            // TextTitle and the two save-dialog strings are handled directly; the listed Text
            // values go to the mapped control's Text; the default branch takes every Tooltip
            // value.
            switch (type)
            {
                case AdminSettingsWindowPropertyType.TextTitle:
                    Text = text;
                    break;
                case AdminSettingsWindowPropertyType.TextSaveRegistryTitle:
                    saveRegistryTitle = text;
                    break;
                case AdminSettingsWindowPropertyType.TextSaveRegistryFilter:
                    saveRegistryFilter = text;
                    break;
                case AdminSettingsWindowPropertyType.TextOk:
                case AdminSettingsWindowPropertyType.TextCancel:
                case AdminSettingsWindowPropertyType.TextTitleGroupBox:
                case AdminSettingsWindowPropertyType.TextPlaybackVolume:
                case AdminSettingsWindowPropertyType.TextRecordingMicrophone:
                case AdminSettingsWindowPropertyType.TextRecordingWaveOutMix:
                case AdminSettingsWindowPropertyType.TextExportRegistryButton:
                case AdminSettingsWindowPropertyType.TextTitleGroupBoxStartup:
                case AdminSettingsWindowPropertyType.TextAssociate:
                case AdminSettingsWindowPropertyType.TextTitleGroupBoxTutorSelection:
                case AdminSettingsWindowPropertyType.TextTutorSelection:
                case AdminSettingsWindowPropertyType.TextMyFilesGroupBox:
                case AdminSettingsWindowPropertyType.TextMyFiles:
                case AdminSettingsWindowPropertyType.PrimaryContentGroupText:
                case AdminSettingsWindowPropertyType.PrimaryContentText:
                    controlOf(type).Text = text;
                    break;
                default:
                    // Checked case by case, every value reaching this branch is a Tooltip value
                    // that controlOf maps to a specific control.
                    toolTip.SetToolTip(controlOf(type), text);
                    break;
            }
        }

        /// <summary>
        /// Several values share one control: a label's text and tooltip both map to that label, and
        /// the OK, Cancel, export, associate and tutor-selection controls each pair a text value
        /// with a tooltip value. The track bars are reachable only by tooltip, and the group boxes
        /// only by text.
        /// </summary>
        private Control controlOf(AdminSettingsWindowPropertyType type)
        {
            switch (type)
            {
                case AdminSettingsWindowPropertyType.TextOk:
                case AdminSettingsWindowPropertyType.TooltipApplyButton:
                    return okButton;
                case AdminSettingsWindowPropertyType.TextCancel:
                case AdminSettingsWindowPropertyType.TooltipCancelButton:
                    return cancelButton;
                case AdminSettingsWindowPropertyType.TextExportRegistryButton:
                case AdminSettingsWindowPropertyType.TooltipExportRegistryButton:
                    return exportButton;
                case AdminSettingsWindowPropertyType.TextTitleGroupBox:
                    return audioGroup;
                case AdminSettingsWindowPropertyType.TextPlaybackVolume:
                case AdminSettingsWindowPropertyType.TooltipPlaybackVolumeControlLabel:
                    return playbackLabel;
                case AdminSettingsWindowPropertyType.TooltipPlaybackVolumeControlTrackbar:
                    return playbackBar;
                case AdminSettingsWindowPropertyType.TextRecordingMicrophone:
                case AdminSettingsWindowPropertyType.TooltipRecordingMicrophoneLabel:
                    return microphoneLabel;
                case AdminSettingsWindowPropertyType.TooltipRecordingMicrophoneTrackbar:
                    return microphoneBar;
                case AdminSettingsWindowPropertyType.TextRecordingWaveOutMix:
                case AdminSettingsWindowPropertyType.TooltipRecordingWaveOutMixLabel:
                    return waveOutMixLabel;
                case AdminSettingsWindowPropertyType.TooltipRecordingWaveOutMixTrackbar:
                    return waveOutMixBar;
                case AdminSettingsWindowPropertyType.TextTitleGroupBoxStartup:
                    return startupGroup;
                case AdminSettingsWindowPropertyType.TextAssociate:
                case AdminSettingsWindowPropertyType.TooltipAssociateCheckBox:
                    return associateCheck;
                case AdminSettingsWindowPropertyType.TextTitleGroupBoxTutorSelection:
                    return tutorSelectionGroup;
                case AdminSettingsWindowPropertyType.TextTutorSelection:
                case AdminSettingsWindowPropertyType.TooltipTutorSelectionCheckBox:
                    return tutorSelectionCheck;
                case AdminSettingsWindowPropertyType.TextMyFilesGroupBox:
                    return myFilesGroup;
                case AdminSettingsWindowPropertyType.TextMyFiles:
                    return myFilesLabel;
                case AdminSettingsWindowPropertyType.PrimaryContentGroupText:
                    return primaryContentGroup;
                case AdminSettingsWindowPropertyType.PrimaryContentText:
                    return primaryContentLabel;
                default:
                    // Through SetProperty this fallback is never reached, because every value
                    // passed in has its own case; here the form itself is returned.
                    return this;
            }
        }

        private void exportRegistry()
        {
            // DefaultExt makes a name typed without an extension end in .reg.
            using (var dialog = new SaveFileDialog { Title = saveRegistryTitle, Filter = saveRegistryFilter, DefaultExt = "reg" })
            {
                // Cancelling the save dialog writes nothing.
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    // The machine-wide hive is tried first and the per-user hive only when the key
                    // is absent there; root is kept so that the section path names the hive that
                    // actually held the key.
                    RegistryKey root = Registry.LocalMachine;
                    RegistryKey key = root.OpenSubKey(RegistryPath);
                    if (key == null)
                    {
                        root = Registry.CurrentUser;
                        key = root.OpenSubKey(RegistryPath);
                    }
                    // This header line marks the text as a Registry Editor version 5 file.
                    var reg = new StringBuilder("Windows Registry Editor Version 5.00\r\n");
                    // When the key exists in neither hive, the file is still written, holding only
                    // the header.
                    if (key != null)
                    {
                        using (key)
                        {
                            writeKey(reg, root.Name + "\\" + RegistryPath, key);
                        }
                    }
                    // Encoding.Unicode writes UTF-16 little-endian with a byte-order mark, the
                    // encoding that version 5 .reg files use.
                    File.WriteAllText(dialog.FileName, reg.ToString(), Encoding.Unicode);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
                {
                    // Only file and permission failures are caught here; they are logged and then
                    // shown with the window caption as the title, and any other exception
                    // propagates out of the click handler.
                    Logger.LoggerClient.Log.LogError("Student_main", "Registry export failed: " + ex.Message);
                    MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Writes one section per key: a [path] header, then its values, then each subkey
        /// recursively, so the output is depth-first with every parent ahead of its children.
        /// </summary>
        private static void writeKey(StringBuilder reg, string path, RegistryKey key)
        {
            reg.Append("\r\n[").Append(path).Append("]\r\n");
            foreach (string name in key.GetValueNames())
            {
                object value = key.GetValue(name);
                // An empty value name is the key's default value, which the format writes as @.
                reg.Append(name.Length == 0 ? "@" : quote(name)).Append('=');
                if (value is int number)
                {
                    // An int becomes eight lower-case hex digits: 255 gives dword:000000ff, and -1
                    // gives ffffffff because hex formatting of a negative int uses its
                    // two's-complement bits.
                    reg.Append("dword:").Append(number.ToString("x8"));
                }
                else if (value is byte[] bytes)
                {
                    // BitConverter yields upper-case pairs joined by dashes, so the bytes 1 and
                    // 171 turn from 01-AB into 01,ab.
                    reg.Append("hex:").Append(BitConverter.ToString(bytes).Replace('-', ',').ToLowerInvariant());
                }
                else
                {
                    // Every other value type is written as a quoted string made from its
                    // Convert.ToString text.
                    reg.Append(quote(Convert.ToString(value)));
                }
                reg.Append("\r\n");
            }
            foreach (string name in key.GetSubKeyNames())
            {
                using (RegistryKey sub = key.OpenSubKey(name))
                {
                    // A subkey that cannot be opened comes back null and is skipped; each opened
                    // subkey is disposed after its subtree is written.
                    if (sub != null)
                    {
                        writeKey(reg, path + "\\" + name, sub);
                    }
                }
            }
        }

        private static string quote(string text)
        {
            // Backslashes are doubled before quotes are escaped, because the reverse order would
            // also double the backslashes added for quotes. For example, a"b\c comes out as
            // "a\"b\\c".
            return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private static GroupBox addGroup(Control parent, int y, int height)
        {
            // Every group spans width 404 at x = Gap; only y and height vary.
            var group = new GroupBox { Bounds = new Rectangle(PopupLayout.Gap, y, 404, height) };
            parent.Controls.Add(group);
            return group;
        }

        private static TrackBar addTrackBar(Control parent, int y)
        {
            // The range is 0 to 65535, with ticks and large steps of 6553 (about a tenth) and
            // small steps of 655 (about a hundredth), so the bar shows ten tick intervals.
            var bar = new TrackBar { Bounds = new Rectangle(152, y, 244, 40), Maximum = 65535, TickFrequency = 6553, SmallChange = 655, LargeChange = 6553 };
            parent.Controls.Add(bar);
            return bar;
        }

        private static CheckBox addCheck(Control parent)
        {
            // The check box is placed at y 18 inside its 48-tall group, spanning nearly the
            // group's full width.
            var check = new CheckBox { Bounds = new Rectangle(PopupLayout.Gap, 18, 388, 24) };
            parent.Controls.Add(check);
            return check;
        }
    }
}
