/*
 * Provides shared layout helpers for the popup forms. Init turns a form into a fixed dialog with a
 * styled content panel above a separator strip and a button row. The Add methods place controls
 * and wire click handlers. Finish and CloseIfOpen end a form, and GetString looks up localized
 * captions with a culture that falls back to the current UI culture.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;

namespace StudentApplication.Forms
{
    internal static class PopupLayout
    {
        internal const int Gap = 8;

        private static readonly ResourceManager strings = new ResourceManager("StudentApplication.Strings", typeof(PopupLayout).Assembly);

        /// <summary>
        /// The requested width and height cover the content area only; the separator and button
        /// heights from the style guide are added to the height. For example, with a 2-pixel
        /// separator and a 40-pixel button area, a 360x160 request gives a 360x202 client area. A
        /// null style guide is replaced by a new default one.
        /// </summary>
        internal static Panel Init(Form form, StyleGuide sg, int width, int height, out FlowLayoutPanel buttonArea)
        {
            sg = sg ?? new StyleGuide();
            int buttonHeight = sg.GetPropertyInt(StyleGuideType.PopupButtonAreaHeight);
            int separatorHeight = sg.GetPropertyInt(StyleGuideType.PopupSeparatorAreaHeight);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.ShowInTaskbar = false;
            form.StartPosition = FormStartPosition.CenterParent;
            form.ClientSize = new Size(width, height + separatorHeight + buttonHeight);
            var main = new Panel { Dock = DockStyle.Fill, BackColor = sg.GetPropertyColor(StyleGuideType.PopupMainBackgroundColor) };
            var separator = new Panel { Dock = DockStyle.Bottom, Height = separatorHeight, BackColor = sg.GetPropertyColor(StyleGuideType.PopupSeparatorAreaBackgroundColor) };
            // Buttons flow from the right edge, so the first one added is rightmost. The top
            // padding centres 26-pixel buttons: for example, a 40-pixel area gives (40-26)/2 = 7.
            buttonArea = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = buttonHeight,
                FlowDirection = FlowDirection.RightToLeft,
                Padding = new Padding(Gap / 2, (buttonHeight - 26) / 2, Gap / 2, 0),
                BackColor = sg.GetPropertyColor(StyleGuideType.PopupButtonAreaBackgroundColor)
            };
            form.Controls.Add(main);
            form.Controls.Add(separator);
            form.Controls.Add(buttonArea);
            return main;
        }

        internal static Button AddButton(FlowLayoutPanel area, EventHandler click)
        {
            // Each button sizes itself to its caption but never shrinks below 80x26, the height
            // the button row padding centres on.
            var button = new Button { AutoSize = true, MinimumSize = new Size(80, 26), Margin = new Padding(Gap / 2, 0, Gap / 2, 0), UseVisualStyleBackColor = true };
            button.Click += click;
            area.Controls.Add(button);
            return button;
        }

        internal static Label AddLabel(Control parent, int x, int y, int width, int height = 20)
        {
            var label = new Label { Location = new Point(x, y), Size = new Size(width, height), AutoEllipsis = true };
            parent.Controls.Add(label);
            return label;
        }

        internal static TextBox AddTextBox(Control parent, int x, int y, int width)
        {
            var textBox = new TextBox { Location = new Point(x, y), Width = width };
            parent.Controls.Add(textBox);
            return textBox;
        }

        /// <summary>
        /// For a modal dialog, setting DialogResult already ends ShowDialog; only a modeless form
        /// needs the explicit Close.
        /// </summary>
        internal static void Finish(Form form, DialogResult result)
        {
            form.DialogResult = result;
            if (!form.Modal && !form.IsDisposed)
            {
                form.Close();
            }
        }

        internal static void CloseIfOpen(Form form)
        {
            if (!form.IsDisposed)
            {
                form.Close();
            }
        }

        internal static CultureInfo ToCulture(string culture)
        {
            try
            {
                // Null or empty means the current UI culture, and an unknown name also falls back
                // to it instead of throwing.
                return string.IsNullOrEmpty(culture) ? CultureInfo.CurrentUICulture : CultureInfo.GetCultureInfo(culture);
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.CurrentUICulture;
            }
        }

        internal static string GetString(string culture, string key)
        {
            try
            {
                // Returns the key itself when no resource matches or the resource set is missing,
                // so a missing translation shows the key as the caption.
                return strings.GetString(key, ToCulture(culture)) ?? key;
            }
            catch (MissingManifestResourceException)
            {
                return key;
            }
        }
    }
}
