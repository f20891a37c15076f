/*
 * Asks a yes-or-no save question. Callers set the question, button texts and tooltips through
 * SetProperty, may subscribe to EventButton, and show the form. A click on either button first
 * raises EventButton with the pressed button and then closes the form with the matching
 * DialogResult.
 */
using System.Windows.Forms;

namespace StudentApplication.Forms
{
    public class WantSaveWindow : Form
    {
        /// <summary>
        /// One ToolTip instance serves both buttons; each button keeps its own tip text in it.
        /// </summary>
        private readonly ToolTip toolTip = new ToolTip();
        private readonly Label questionLabel;
        private readonly Button yesButton;
        private readonly Button noButton;

        public event WantSaveWindowEventHandler EventButton;

        public WantSaveWindow()
        {
            Panel main = PopupLayout.Init(this, null, 320, 56, out FlowLayoutPanel buttons);
            questionLabel = PopupLayout.AddLabel(main, PopupLayout.Gap, PopupLayout.Gap, 304, 40);
            // No is added before Yes, so the flow panel places it first.
            noButton = PopupLayout.AddButton(buttons, (s, e) => press(PopupButton.No, DialogResult.No));
            yesButton = PopupLayout.AddButton(buttons, (s, e) => press(PopupButton.Yes, DialogResult.Yes));
            // Enter answers Yes.
            AcceptButton = yesButton;
        }

        public void SetProperty(WantSaveWindowProperty property, string text)
        {
            switch (property)
            {
                case WantSaveWindowProperty.DoYouWantToSaveText:
                    questionLabel.Text = text;
                    break;
                case WantSaveWindowProperty.YesText:
                    yesButton.Text = text;
                    break;
                case WantSaveWindowProperty.NoText:
                    noButton.Text = text;
                    break;
                case WantSaveWindowProperty.YesTooltipText:
                    toolTip.SetToolTip(yesButton, text);
                    break;
                case WantSaveWindowProperty.NoTooltipText:
                    toolTip.SetToolTip(noButton, text);
                    break;
            }
        }

        /// <summary>
        /// Subscribers run while the window is still open, before Finish ends it; the event
        /// argument carries the pressed button and an empty text.
        /// </summary>
        private void press(PopupButton button, DialogResult result)
        {
            if (EventButton != null)
            {
                EventButton(this, new WantSaveWindowEventArgs(button, ""));
            }
            PopupLayout.Finish(this, result);
        }
    }
}
