/*
 * Asks for a bookmark name in a small dialog with a label, a text box and Apply and Cancel
 * buttons, and reports the choice through the EventButton event as a PopupButtonEventArgs. Cancel
 * raises the event with an empty string and then closes the form. Apply raises the event with the
 * typed text and leaves closing to the handler.
 */
using System.Windows.Forms;
using BitmapBmpLibraryControl;

namespace StudentApplication.Forms
{
    public class BookmarkNameWindowControl : Form
    {
        private readonly ToolTip toolTip = new ToolTip();
        private readonly Label nameLabel;
        private readonly TextBox nameBox;
        private readonly Button applyButton;
        private readonly Button cancelButton;

        public event BookmarkNameWindowEventHandler EventButton;

        public BookmarkNameWindowControl(StyleGuide styleGuide, BitmapBmpControl bmpLibrary)
        {
            Panel main = PopupLayout.Init(this, styleGuide, 320, 64, out FlowLayoutPanel buttons);
            StartPosition = FormStartPosition.Manual;
            nameLabel = PopupLayout.AddLabel(main, PopupLayout.Gap, PopupLayout.Gap, 304);
            nameBox = PopupLayout.AddTextBox(main, PopupLayout.Gap, 32, 304);
            cancelButton = PopupLayout.AddButton(buttons, (s, e) =>
            {
                raiseEventButton(PopupButton.Cancel, "");
                PopupLayout.CloseIfOpen(this);
            });
            // This is the accept button, so pressing Enter raises Ok with the current text.
            applyButton = PopupLayout.AddButton(buttons, (s, e) => raiseEventButton(PopupButton.Ok, nameBox.Text));
            AcceptButton = applyButton;
        }

        public void SetControlText(BookmarkNameWindowControlType type, string text)
        {
            // TitleText sets the window caption; every other value goes through controlOf to the
            // matching control's Text.
            if (type == BookmarkNameWindowControlType.TitleText)
            {
                Text = text;
            }
            else
            {
                controlOf(type).Text = text;
            }
        }

        public void SetControlTooltip(BookmarkNameWindowControlType type, string text)
        {
            toolTip.SetToolTip(controlOf(type), text);
        }

        private Control controlOf(BookmarkNameWindowControlType type)
        {
            switch (type)
            {
                case BookmarkNameWindowControlType.BookmarkNameText:
                    return nameLabel;
                case BookmarkNameWindowControlType.BookmarkNameTextBox:
                    return nameBox;
                case BookmarkNameWindowControlType.ApplyButton:
                    return applyButton;
                case BookmarkNameWindowControlType.CancelButton:
                    return cancelButton;
                default:
                    // Only TitleText reaches this fallback, so a tooltip set for it attaches to
                    // the form itself.
                    return this;
            }
        }

        private void raiseEventButton(PopupButton button, string text)
        {
            // With no subscriber a click raises nothing; Cancel still closes the form afterwards.
            if (EventButton != null)
            {
                EventButton(this, new PopupButtonEventArgs(button, text));
            }
        }
    }
}
