/*
 * Shows instructions read-only in a tool window, handing itself, its owner and a location to
 * DockHelper.FormDockHelper. While it is not closable, the control box is hidden and closes
 * reported as UserClosing are cancelled. Rtf and IsClosable can be changed after construction.
 */
using System.Windows.Forms;
using BitmapBmpLibraryControl;

namespace StudentApplication.Forms
{
    public class InstructionsShow : Form
    {
        private readonly RichTextBox viewer;
        private string culture;
        private bool closable;

        public InstructionsShow(ref StyleGuide styleGuide, ref BitmapBmpControl bmpLibrary, string rtf, bool isClosable, Form owner, DockHelper.FormDockHelper.DockLocation where)
        {
            // Because the parameter is ref, a null passed in is also replaced in the caller's
            // variable.
            styleGuide = styleGuide ?? new StyleGuide();
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Width = 320;
            Text = PopupLayout.GetString(null, "instructionsTitleText");
            BackColor = styleGuide.GetPropertyColor(StyleGuideType.PopupMainBackgroundColor);
            Padding = new Padding(PopupLayout.Gap);
            viewer = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, BackColor = styleGuide.GetPropertyColor(StyleGuideType.ActiveTextBackgroundColor) };
            Controls.Add(viewer);
            // Only CloseReason.UserClosing is blocked while not closable; other reasons, such as
            // Windows shutting down, still close the form.
            FormClosing += (s, e) => e.Cancel = !closable && e.CloseReason == CloseReason.UserClosing;
            IsClosable = isClosable;
            Rtf = rtf;
            new DockHelper.FormDockHelper(this, owner, where);
        }

        public bool IsClosable
        {
            set
            {
                closable = value;
                ControlBox = value;
            }
        }

        public string Rtf
        {
            set { SetRtf(viewer, value); }
        }

        public string Culture
        {
            set
            {
                culture = value;
                RightToLeft = PopupLayout.ToCulture(culture).TextInfo.IsRightToLeft ? RightToLeft.Yes : RightToLeft.No;
            }
        }

        /// <summary>
        /// Null or empty clears the box. Text whose first non-blank characters are {\rtf is loaded
        /// as RTF, and anything else as plain text. So "  {\rtf1 ...}" is parsed as RTF, while
        /// "Hello" is shown literally.
        /// </summary>
        internal static void SetRtf(RichTextBox box, string rtf)
        {
            if (string.IsNullOrEmpty(rtf))
            {
                box.Clear();
            }
            else if (rtf.TrimStart().StartsWith(@"{\rtf"))
            {
                box.Rtf = rtf;
            }
            else
            {
                box.Text = rtf;
            }
        }
    }
}
