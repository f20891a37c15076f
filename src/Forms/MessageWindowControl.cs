/*
 * A message popup whose behaviour depends on MessageWindowType. In a receive window, a read-only
 * text area collects incoming messages; in a send window, the text area is editable. Both buttons
 * report through EventButton. The main button reports Reply with the last received message, or
 * Send with the typed text, and leaves the form open. The cancel button reports Close or Cancel
 * and then closes the form. Callers set captions and tooltips through MessageWindowControlType
 * values.
 */
using System.Drawing;
using System.Windows.Forms;
using BitmapBmpLibraryControl;

namespace StudentApplication.Forms
{
    public class MessageWindowControl : Form
    {
        private readonly MessageWindowType type;
        private readonly ToolTip toolTip = new ToolTip();
        private readonly TextBox textArea;
        private readonly Button mainButton;
        private readonly Button cancelButton;
        /// <summary>
        /// Holds only the most recent message passed to AddMessage; Reply sends this, not the whole
        /// text area.
        /// </summary>
        private string lastMessage = "";

        public event MessageWindowEventHandler EventButton;

        public MessageWindowControl(ref StyleGuide styleGuide, ref BitmapBmpControl bmpLibrary, MessageWindowType type, int x, int y)
        {
            this.type = type;
            Panel main = PopupLayout.Init(this, styleGuide, 360, 160, out FlowLayoutPanel buttons);
            StartPosition = FormStartPosition.Manual;
            Location = new Point(x, y);
            bool receive = type == MessageWindowType.ReceiveMessage;
            textArea = new TextBox
            {
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                ReadOnly = receive,
                Location = new Point(PopupLayout.Gap, PopupLayout.Gap),
                Size = new Size(344, 144)
            };
            main.Controls.Add(textArea);
            PopupButton closing = receive ? PopupButton.Close : PopupButton.Cancel;
            cancelButton = PopupLayout.AddButton(buttons, (s, e) =>
            {
                raiseEventButton(closing, "");
                PopupLayout.CloseIfOpen(this);
            });
            // Added after the cancel button, so the right-to-left button row places it to the left
            // of the cancel button.
            mainButton = PopupLayout.AddButton(buttons, (s, e) => raiseEventButton(receive ? PopupButton.Reply : PopupButton.Send,
                receive ? lastMessage : textArea.Text));
        }

        public void AddMessage(string message)
        {
            lastMessage = message ?? "";
            // A line break is added only between messages, so the first message starts at the top
            // with no blank line.
            if (textArea.TextLength > 0)
            {
                textArea.AppendText("\r\n");
            }
            textArea.AppendText(lastMessage);
        }

        public void SetControlText(MessageWindowControlType control, string text)
        {
            if (control == MessageWindowControlType.TitleText)
            {
                Text = text;
            }
            else if (controlOf(control) != null)
            {
                controlOf(control).Text = text;
            }
        }

        public void SetControlTooltip(MessageWindowControlType control, string text)
        {
            if (controlOf(control) != null)
            {
                toolTip.SetToolTip(controlOf(control), text);
            }
        }

        /// <summary>
        /// The Send and Reply buttons are the same control. The one that does not match this
        /// window's type yields null, and the setters then skip it. Unlisted values return the form
        /// itself, so their text becomes the title.
        /// </summary>
        private Control controlOf(MessageWindowControlType control)
        {
            switch (control)
            {
                case MessageWindowControlType.SendButton:
                    return type == MessageWindowType.SendMessage ? mainButton : null;
                case MessageWindowControlType.ReplyButton:
                    return type == MessageWindowType.ReceiveMessage ? mainButton : null;
                case MessageWindowControlType.CancelButton:
                    return cancelButton;
                case MessageWindowControlType.TextArea:
                case MessageWindowControlType.MessageText:
                    return textArea;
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
