/*
 * Settings dialog with a language chooser, a group of two checkboxes and an optional audio saving
 * group. The language list is built from translation files found on disk, always starts with
 * en-US, and preselects the thread's current UI culture. The saving group stays hidden until a
 * caller sets one of its captions through SetProperty; the window then grows once to show it.
 * Apply raises EventButton with the selected culture name and leaves the window open, while Cancel
 * raises it with empty text and closes the window. Captions, tooltips and checkbox states are
 * addressed through SettingsWindowControlType values mapped by controlOf.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using BitmapBmpLibraryControl;

namespace StudentApplication.Forms
{
    public class SettingsControlWindow : Form
    {
        /// <summary>
        /// Serves as the first list entry, as the fallback selection, and as SelectedCulture when
        /// nothing is selected.
        /// </summary>
        private const string DefaultCulture = "en-US";
        /// <summary>
        /// Height added to the window when the save group appears; the group itself is 8 pixels
        /// shorter, leaving a margin below it.
        /// </summary>
        private const int SaveGroupHeight = 112;

        private readonly ToolTip toolTip = new ToolTip();
        private readonly Label languageLabel;
        private readonly ComboBox languageCombo;
        private readonly GroupBox settingsGroup;
        private readonly CheckBox onTopCheck;
        private readonly CheckBox audioGraphCheck;
        private readonly GroupBox saveGroup;
        private readonly Label sampleRateLabel;
        private readonly Label bitsLabel;
        private readonly Label channelLabel;
        private readonly ComboBox sampleRateCombo;
        private readonly ComboBox bitsCombo;
        private readonly ComboBox channelCombo;
        private readonly Button applyButton;
        private readonly Button cancelButton;
        /// <summary>
        /// Makes showSaveOptions grow the window only on the first caption set.
        /// </summary>
        private bool saveOptionsShown;

        public event SettingsWindowEventHandler EventButton;

        public SettingsControlWindow(string logIdPrefix, StyleGuide styleGuide, BitmapBmpControl bmpLibrary, ResourceManager rm,
            string appStartDir, string translationFile, string resourcesExtension, string regExLangs)
        {
            Panel main = PopupLayout.Init(this, styleGuide, 380, 124, out FlowLayoutPanel buttons);
            StartPosition = FormStartPosition.Manual;
            languageLabel = PopupLayout.AddLabel(main, PopupLayout.Gap, 11, 124);
            languageCombo = addCombo(main, 140, PopupLayout.Gap, 232);
            // Each entry wraps a culture name; LanguageItem.ToString makes the combo display the
            // native language name instead.
            foreach (string name in findCultures(appStartDir, translationFile, resourcesExtension, regExLangs))
            {
                languageCombo.Items.Add(new LanguageItem(name));
            }
            // Matches the current UI culture ignoring case, and falls back to en-US when that
            // culture is not in the list.
            selectCulture(Thread.CurrentThread.CurrentUICulture.Name);
            Logger.LoggerClient.Log.LogInformation(logIdPrefix + "_action", "Settings window languages: " + languageCombo.Items.Count);

            settingsGroup = new GroupBox { Bounds = new Rectangle(PopupLayout.Gap, 40, 364, 76) };
            onTopCheck = new CheckBox { Bounds = new Rectangle(PopupLayout.Gap, 20, 348, 22) };
            audioGraphCheck = new CheckBox { Bounds = new Rectangle(PopupLayout.Gap, 46, 348, 22) };
            settingsGroup.Controls.AddRange(new Control[] { onTopCheck, audioGraphCheck });
            main.Controls.Add(settingsGroup);

            // Placed at y 124, the bottom of the initial 124-pixel content area, so it only
            // becomes visible once showSaveOptions adds SaveGroupHeight. The new height of 124 +
            // 112 = 236 fits the 104-pixel group plus 8 pixels below it.
            saveGroup = new GroupBox { Bounds = new Rectangle(PopupLayout.Gap, 124, 364, SaveGroupHeight - 8), Visible = false };
            sampleRateLabel = PopupLayout.AddLabel(saveGroup, PopupLayout.Gap, 23, 124);
            sampleRateCombo = addCombo(saveGroup, 140, 20, 216, "8000", "11025", "22050", "44100", "48000");
            bitsLabel = PopupLayout.AddLabel(saveGroup, PopupLayout.Gap, 50, 124);
            bitsCombo = addCombo(saveGroup, 140, 47, 216, "8", "16");
            channelLabel = PopupLayout.AddLabel(saveGroup, PopupLayout.Gap, 77, 124);
            channelCombo = addCombo(saveGroup, 140, 74, 216, "1", "2");
            // The defaults are 44100 Hz, 16 bits and the first channel entry, which is the one
            // TextMono relabels.
            sampleRateCombo.SelectedItem = "44100";
            bitsCombo.SelectedItem = "16";
            channelCombo.SelectedIndex = 0;
            main.Controls.Add(saveGroup);

            cancelButton = PopupLayout.AddButton(buttons, (s, e) =>
            {
                raiseEventButton(PopupButton.Cancel, "");
                PopupLayout.CloseIfOpen(this);
            });
            // Unlike Cancel, Apply does not close the window.
            applyButton = PopupLayout.AddButton(buttons, (s, e) => raiseEventButton(PopupButton.Ok, SelectedCulture));
            AcceptButton = applyButton;
        }

        /// <summary>
        /// Returns the stored culture name, not the displayed native name, and en-US when nothing
        /// is selected.
        /// </summary>
        public string SelectedCulture
        {
            get
            {
                LanguageItem item = languageCombo.SelectedItem as LanguageItem;
                return item != null ? item.Name : DefaultCulture;
            }
        }

        public void SetControlText(SettingsWindowControlType type, string text)
        {
            if (type == SettingsWindowControlType.TitleText)
            {
                Text = text;
            }
            else
            {
                controlOf(type).Text = text;
            }
        }

        public void SetControlTooltip(SettingsWindowControlType type, string text)
        {
            toolTip.SetToolTip(controlOf(type), text);
        }

        public void SetPropertyBool(SettingsWindowControlType type, bool value)
        {
            // Only checkbox targets change; a label, group, button or the form returned by
            // controlOf is left alone.
            if (controlOf(type) is CheckBox check)
            {
                check.Checked = value;
            }
        }

        public bool GetPropertyBool(SettingsWindowControlType type)
        {
            // Returns false for any type that does not map to a checkbox.
            return controlOf(type) is CheckBox check && check.Checked;
        }

        public void SetProperty(SettingsWindowPropertyType type, object value)
        {
            string text = Convert.ToString(value);
            switch (type)
            {
                // Setting any of the saving captions also reveals the saving group.
                case SettingsWindowPropertyType.TextSavingOption:
                    saveGroup.Text = text;
                    showSaveOptions();
                    break;
                case SettingsWindowPropertyType.TextSampleRate:
                    sampleRateLabel.Text = text;
                    showSaveOptions();
                    break;
                case SettingsWindowPropertyType.TextBitsPerSample:
                    bitsLabel.Text = text;
                    showSaveOptions();
                    break;
                case SettingsWindowPropertyType.TextChannel:
                    channelLabel.Text = text;
                    showSaveOptions();
                    break;
                case SettingsWindowPropertyType.TextMono:
                case SettingsWindowPropertyType.TextStereo:
                    // Mono is item 0 and Stereo is item 1. The selection index is saved and
                    // restored around the replacement, so relabelling keeps the current choice.
                    int index = type == SettingsWindowPropertyType.TextMono ? 0 : 1;
                    int selected = channelCombo.SelectedIndex;
                    channelCombo.Items[index] = text;
                    channelCombo.SelectedIndex = selected;
                    showSaveOptions();
                    break;
                case SettingsWindowPropertyType.SelectedSampleRate:
                    selectItem(sampleRateCombo, text);
                    break;
                case SettingsWindowPropertyType.SelectedBitsPerSecond:
                    selectItem(bitsCombo, text);
                    break;
                case SettingsWindowPropertyType.SelectedChannel:
                    // Accepts either the channel count ("2" selects the second entry) or the
                    // displayed text, which selectItem matches exactly, ignoring case.
                    if (text == "1" || text == "2")
                    {
                        channelCombo.SelectedIndex = text == "2" ? 1 : 0;
                    }
                    else
                    {
                        selectItem(channelCombo, text);
                    }
                    break;
                case SettingsWindowPropertyType.AudioGraphSelectionVisible:
                    // Convert.ToBoolean accepts a bool or text such as "true"; text it cannot
                    // parse throws.
                    audioGraphCheck.Visible = Convert.ToBoolean(value);
                    break;
            }
        }

        public string GetPropertyString(SettingsWindowPropertyType type)
        {
            switch (type)
            {
                case SettingsWindowPropertyType.SelectedSampleRate:
                    return Convert.ToString(sampleRateCombo.SelectedItem);
                case SettingsWindowPropertyType.SelectedBitsPerSecond:
                    return Convert.ToString(bitsCombo.SelectedItem);
                case SettingsWindowPropertyType.SelectedChannel:
                    // Converts the selection back to a count: index 1 gives "2", and index 0 or no
                    // selection gives "1".
                    return channelCombo.SelectedIndex == 1 ? "2" : "1";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Scans dir for files named translationFile + "." + culture + extension, and returns their
        /// culture names after en-US. For example, with "Strings" and ".resources", the file
        /// "Strings.de-DE.resources" yields "de-DE", the characters between the 8-character prefix
        /// and the extension. A missing directory or file base name returns only en-US.
        /// </summary>
        private static List<string> findCultures(string dir, string translationFile, string extension, string regExLangs)
        {
            var names = new List<string> { DefaultCulture };
            if (string.IsNullOrEmpty(dir) || string.IsNullOrEmpty(translationFile) || !Directory.Exists(dir))
            {
                return names;
            }
            string prefix = translationFile + ".";
            foreach (string file in Directory.GetFiles(dir, prefix + "*" + extension))
            {
                string fileName = Path.GetFileName(file);
                string name = fileName.Substring(prefix.Length, fileName.Length - prefix.Length - (extension ?? "").Length);
                // Skips names that are already listed and, when a pattern is given, names that do
                // not match it.
                if (names.Contains(name) || (!string.IsNullOrEmpty(regExLangs) && !Regex.IsMatch(name, regExLangs)))
                {
                    continue;
                }
                try
                {
                    // Stores the canonical name from CultureInfo; the empty catch skips a file
                    // name that is not a known culture.
                    names.Add(CultureInfo.GetCultureInfo(name).Name);
                }
                catch (CultureNotFoundException)
                {
                }
            }
            return names;
        }

        /// <summary>
        /// Recurses at most once: if name is absent it retries with en-US, and the guard prevents a
        /// second retry when en-US itself is absent.
        /// </summary>
        private void selectCulture(string name)
        {
            foreach (LanguageItem item in languageCombo.Items)
            {
                if (string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    languageCombo.SelectedItem = item;
                    return;
                }
            }
            if (!DefaultCulture.Equals(name))
            {
                selectCulture(DefaultCulture);
            }
        }

        private void showSaveOptions()
        {
            if (!saveOptionsShown)
            {
                saveOptionsShown = true;
                saveGroup.Visible = true;
                // Only the height changes; the width stays as Init set it.
                ClientSize = new Size(ClientSize.Width, ClientSize.Height + SaveGroupHeight);
            }
        }

        /// <summary>
        /// The text and check values for each checkbox map to the same control, so one box's
        /// caption and its state are set through different enum values. Any other value maps to the
        /// form itself.
        /// </summary>
        private Control controlOf(SettingsWindowControlType type)
        {
            switch (type)
            {
                case SettingsWindowControlType.LanguageText:
                    return languageLabel;
                case SettingsWindowControlType.SettingsText:
                    return settingsGroup;
                case SettingsWindowControlType.AlwaysOnTopText:
                case SettingsWindowControlType.AlwaysOnTopCheck:
                    return onTopCheck;
                case SettingsWindowControlType.AudioGraphText:
                case SettingsWindowControlType.AudioGraphCheck:
                    return audioGraphCheck;
                case SettingsWindowControlType.ApplyButton:
                    return applyButton;
                case SettingsWindowControlType.CancelButton:
                    return cancelButton;
                default:
                    return this;
            }
        }

        private static ComboBox addCombo(Control parent, int x, int y, int width, params object[] items)
        {
            // DropDownList lets the user choose only listed items, never type free text.
            var combo = new ComboBox { Location = new Point(x, y), Width = width, DropDownStyle = ComboBoxStyle.DropDownList };
            combo.Items.AddRange(items);
            parent.Controls.Add(combo);
            return combo;
        }

        private static void selectItem(ComboBox combo, string text)
        {
            // FindStringExact matches the whole displayed text ignoring case. No match leaves the
            // current selection unchanged, and null is searched as an empty string.
            int index = combo.FindStringExact(text ?? "");
            if (index >= 0)
            {
                combo.SelectedIndex = index;
            }
        }

        private void raiseEventButton(PopupButton button, string text)
        {
            if (EventButton != null)
            {
                EventButton(this, new PopupButtonEventArgs(button, text));
            }
        }

        private sealed class LanguageItem
        {
            private readonly string name;

            public LanguageItem(string name)
            {
                this.name = name;
            }

            public string Name
            {
                get { return name; }
            }

            /// <summary>
            /// The combo shows the language's native name, such as "Deutsch (Deutschland)" for
            /// de-DE, while Name keeps the culture code.
            /// </summary>
            public override string ToString()
            {
                return CultureInfo.GetCultureInfo(Name).NativeName;
            }
        }
    }
}
