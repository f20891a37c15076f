/*
 * Collects a name and a classroom position in two labelled text boxes. Apply raises EventButton
 * with PopupButton.Ok and both values joined by a newline, and leaves the window open. Cancel
 * raises PopupButton.Cancel with empty text and then closes the window. The GUIMessages.Message
 * given to the constructor is kept so MessageBoxType can report its type. All captions and
 * tooltips are set afterwards through PersonalDataWindowControlType values.
 */
using System.Windows.Forms;
using BitmapBmpLibraryControl;

namespace StudentApplication.Forms
{
    public class PersonalDataWindow : Form
    {
        private readonly GUIMessages.Message message;
        private readonly ToolTip toolTip = new ToolTip();
        private readonly Label nameLabel;
        private readonly Label positionLabel;
        private readonly TextBox nameBox;
        private readonly TextBox positionBox;
        private readonly Button applyButton;
        private readonly Button cancelButton;

        public event PersonalDataWindowEventHandler EventButton;

        public PersonalDataWindow(StyleGuide styleGuide, BitmapBmpControl bmpLibrary, GUIMessages.Message message)
        {
            this.message = message;
            Panel main = PopupLayout.Init(this, styleGuide, 360, 72, out FlowLayoutPanel buttons);
            StartPosition = FormStartPosition.Manual;
            // Each label sits 3 pixels lower than its text box (11 against 8, and 43 against 40).
            nameLabel = PopupLayout.AddLabel(main, PopupLayout.Gap, 11, 130);
            nameBox = PopupLayout.AddTextBox(main, 144, PopupLayout.Gap, 208);
            positionLabel = PopupLayout.AddLabel(main, PopupLayout.Gap, 43, 130);
            positionBox = PopupLayout.AddTextBox(main, 144, 40, 208);
            cancelButton = PopupLayout.AddButton(buttons, (s, e) =>
            {
                raiseEventButton(PopupButton.Cancel, "");
                PopupLayout.CloseIfOpen(this);
            });
            // For example, name "Ana" and position "Row 2" arrive as the single string "Ana\nRow
            // 2".
            applyButton = PopupLayout.AddButton(buttons, (s, e) =>
                raiseEventButton(PopupButton.Ok, nameBox.Text + "\n" + positionBox.Text));
            // Enter triggers Apply; no CancelButton is assigned, so Escape is not mapped to
            // Cancel.
            AcceptButton = applyButton;
        }

        public GUIMessages.Message.MessageTypes MessageBoxType
        {
            get { return message.Type; }
        }

        public void SetControlText(PersonalDataWindowControlType type, string text)
        {
            if (type == PersonalDataWindowControlType.TitleText)
            {
                Text = text;
            }
            else
            {
                controlOf(type).Text = text;
            }
        }

        public void SetControlTooltip(PersonalDataWindowControlType type, string text)
        {
            toolTip.SetToolTip(controlOf(type), text);
        }

        /// <summary>
        /// Each label and text box has its own enum value. Any other value maps to the form itself,
        /// so a tooltip set for it attaches to the whole window.
        /// </summary>
        private Control controlOf(PersonalDataWindowControlType type)
        {
            switch (type)
            {
                case PersonalDataWindowControlType.UserNameText:
                    return nameLabel;
                case PersonalDataWindowControlType.UserClassroomPositionText:
                    return positionLabel;
                case PersonalDataWindowControlType.UserNameTextBox:
                    return nameBox;
                case PersonalDataWindowControlType.UserClassroomPositionTextBox:
                    return positionBox;
                case PersonalDataWindowControlType.ApplyButton:
                    return applyButton;
                case PersonalDataWindowControlType.CancelButton:
                    return cancelButton;
                default:
                    return this;
            }
        }

        private void raiseEventButton(PopupButton button, string text)
        {
            if (EventButton != null)
            {
                EventButton(this, new PopupButtonEventArgs(button, text));
            }
        }
    }
}
