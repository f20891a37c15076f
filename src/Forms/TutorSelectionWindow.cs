/*
 * Builds a small dialog that asks for a tutor name and a classroom name for the corridor shown at
 * its top. The constructor lays out every label, text box and button through PopupLayout. The
 * caller then fills the visible texts with SetProperty and CorridorName, shows the dialog, and
 * reads TutorName and ClassroomName after it closes. Both buttons end the dialog through
 * PopupLayout.Finish with their own DialogResult.
 */
using System.Windows.Forms;

namespace StudentApplication.Forms
{
    public class TutorSelectionWindow : Form
    {
        private readonly Label helpLabel;
        private readonly Label corridorLabel;
        private readonly Label tutorLabel;
        private readonly Label classroomLabel;
        private readonly TextBox tutorBox;
        private readonly TextBox classroomBox;
        private readonly Button okButton;
        private readonly Button cancelButton;

        public TutorSelectionWindow()
        {
            // PopupLayout.Init returns the content panel that takes the labels and boxes, and,
            // through buttons, the flow panel that takes the two buttons.
            Panel main = PopupLayout.Init(this, null, 360, 136, out FlowLayoutPanel buttons);
            helpLabel = PopupLayout.AddLabel(main, PopupLayout.Gap, PopupLayout.Gap, 344, 36);
            corridorLabel = PopupLayout.AddLabel(main, PopupLayout.Gap, 48, 344);
            // Each label sits 3 pixels lower than its text box (79 against 76, 109 against 106)
            // and is 130 wide, which keeps it left of the box starting at x 144.
            tutorLabel = PopupLayout.AddLabel(main, PopupLayout.Gap, 79, 130);
            tutorBox = PopupLayout.AddTextBox(main, 144, 76, 208);
            classroomLabel = PopupLayout.AddLabel(main, PopupLayout.Gap, 109, 130);
            classroomBox = PopupLayout.AddTextBox(main, 144, 106, 208);
            // Cancel is added before OK, and the flow panel places the buttons in the order they
            // are added.
            cancelButton = PopupLayout.AddButton(buttons, (s, e) => PopupLayout.Finish(this, DialogResult.Cancel));
            okButton = PopupLayout.AddButton(buttons, (s, e) => PopupLayout.Finish(this, DialogResult.OK));
            // Enter presses OK and Escape presses Cancel, through the same Finish calls as a
            // click.
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        public string CorridorName
        {
            get { return corridorLabel.Text; }
            set { corridorLabel.Text = value; }
        }

        public string TutorName
        {
            // Leading and trailing spaces are dropped, so an entry of only spaces reads as an
            // empty string.
            get { return tutorBox.Text.Trim(); }
        }

        public string ClassroomName
        {
            get { return classroomBox.Text.Trim(); }
        }

        /// <summary>
        /// Types the switch does not list are ignored and leave every control unchanged.
        /// </summary>
        public void SetProperty(TutorSelectionWindowPropertyType type, string text)
        {
            switch (type)
            {
                case TutorSelectionWindowPropertyType.TitleText:
                    Text = text;
                    break;
                case TutorSelectionWindowPropertyType.HelpText:
                    helpLabel.Text = text;
                    break;
                case TutorSelectionWindowPropertyType.OkText:
                    okButton.Text = text;
                    break;
                case TutorSelectionWindowPropertyType.CancelText:
                    cancelButton.Text = text;
                    break;
                case TutorSelectionWindowPropertyType.TutorNameText:
                    tutorLabel.Text = text;
                    break;
                case TutorSelectionWindowPropertyType.ClassroomNameText:
                    classroomLabel.Text = text;
                    break;
            }
        }
    }
}
