/*
 * Prompts for a stream name with a help label above a single text box. OK and Cancel set
 * DialogResult through PopupLayout.Finish, and Enter and Escape trigger the same two buttons.
 * StreamName returns the typed text with surrounding whitespace removed.
 */
using System.Windows.Forms;

namespace StudentApplication.Forms
{
    public class OpenStreamWindow : Form
    {
        private readonly Label helpLabel;
        private readonly TextBox streamBox;
        private readonly Button okButton;
        private readonly Button cancelButton;

        public OpenStreamWindow()
        {
            Panel main = PopupLayout.Init(this, null, 360, 64, out FlowLayoutPanel buttons);
            helpLabel = PopupLayout.AddLabel(main, PopupLayout.Gap, PopupLayout.Gap, 344);
            streamBox = PopupLayout.AddTextBox(main, PopupLayout.Gap, 32, 344);
            // Cancel is added first, so it sits rightmost in the right-to-left button row.
            cancelButton = PopupLayout.AddButton(buttons, (s, e) => PopupLayout.Finish(this, DialogResult.Cancel));
            okButton = PopupLayout.AddButton(buttons, (s, e) => PopupLayout.Finish(this, DialogResult.OK));
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        public string StreamName
        {
            // Trimmed, so an entry made only of spaces reads as an empty string.
            get { return streamBox.Text.Trim(); }
        }

        /// <summary>
        /// Types outside the four cases fall through the switch and change nothing.
        /// </summary>
        public void SetProperty(OpenStreamWindowPropertyType type, string text)
        {
            switch (type)
            {
                case OpenStreamWindowPropertyType.TitleText:
                    Text = text;
                    break;
                case OpenStreamWindowPropertyType.HelpText:
                    helpLabel.Text = text;
                    break;
                case OpenStreamWindowPropertyType.OkText:
                    okButton.Text = text;
                    break;
                case OpenStreamWindowPropertyType.CancelText:
                    cancelButton.Text = text;
                    break;
            }
        }
    }
}
