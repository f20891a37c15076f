/*
 * Shows instruction text in an editable rich text box, with a checkbox that records whether the
 * instructions may be closed. Pressing save marks the form as saved and raises eventSaveClicked
 * with the editor's RTF and the checkbox state. Closing the form raises m_eClosed only if save was
 * never pressed. The constructor loads the initial content last, through LoadRtf, which the owner
 * can also call later to replace it.
 */
using System.Windows.Forms;
using BitmapBmpLibraryControl;

namespace StudentApplication.Forms
{
    public class Instructions : Form
    {
        private readonly RichTextBox editor;
        private readonly CheckBox closableCheck;
        private string culture;
        /// <summary>
        /// Set by the save button and never cleared, so after one save m_eClosed is no longer
        /// raised when the form closes.
        /// </summary>
        private bool saved;

        public event InstructionsSaveHandler eventSaveClicked;

        public event InstructionsClosedHandler m_eClosed;

        public Instructions(ref StyleGuide styleGuide, ref BitmapBmpControl bmpLibrary, string rtf, bool closable, string culture)
        {
            Panel main = PopupLayout.Init(this, styleGuide, 420, 360, out FlowLayoutPanel buttons);
            // Replaces the fixed dialog border set by PopupLayout.Init, so this form can be
            // resized.
            FormBorderStyle = FormBorderStyle.Sizable;
            StartPosition = FormStartPosition.CenterScreen;
            Text = PopupLayout.GetString(culture, "instructionsTitleText");
            editor = new RichTextBox { Dock = DockStyle.Fill };
            main.Padding = new Padding(PopupLayout.Gap);
            main.Controls.Add(editor);
            // The handler reads closableCheck, which is only assigned further down; this is safe
            // because a click can only run after the constructor has finished.
            Button save = PopupLayout.AddButton(buttons, (s, e) =>
            {
                saved = true;
                if (eventSaveClicked != null)
                {
                    eventSaveClicked(this, editor.Rtf, closableCheck.Checked);
                }
            });
            save.Text = PopupLayout.GetString(culture, "instructionsSaveButtonText");
            closableCheck = new CheckBox { AutoSize = true, Margin = new Padding(PopupLayout.Gap, 4, PopupLayout.Gap, 0) };
            closableCheck.Text = PopupLayout.GetString(culture, "instructionsClosableText");
            buttons.Controls.Add(closableCheck);
            FormClosed += (s, e) =>
            {
                if (!saved && m_eClosed != null)
                {
                    m_eClosed();
                }
            };
            // Chooses right-to-left layout from the culture; a null, empty or unknown name falls
            // back to the current UI culture.
            Culture = culture;
            LoadRtf(rtf, closable);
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
        /// Accepts both RTF and plain text; InstructionsShow.SetRtf decides which one it is.
        /// </summary>
        public void LoadRtf(string rtf, bool closable)
        {
            InstructionsShow.SetRtf(editor, rtf);
            closableCheck.Checked = closable;
        }
    }
}
