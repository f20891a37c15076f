/*
 * Asks for a server name with a prompt, a help line and one text box. Both buttons go through
 * press. press first raises EventButton, carrying the trimmed server name for OK and empty text
 * for Cancel. It then finishes the form with the matching DialogResult, so listeners see the
 * choice before the dialog ends.
 */
using System;
using System.Windows.Forms;

namespace StudentApplication.Forms
{
    public class QueryWindow : Form
    {
        private readonly Label promptLabel;
        private readonly Label helpLabel;
        private readonly TextBox serverBox;
        private readonly Button okButton;
        private readonly Button cancelButton;

        public event QueryWindowEventHandler EventButton;

        public QueryWindow()
        {
            Panel main = PopupLayout.Init(this, null, 360, 104, out FlowLayoutPanel buttons);
            promptLabel = PopupLayout.AddLabel(main, PopupLayout.Gap, PopupLayout.Gap, 344, 36);
            helpLabel = PopupLayout.AddLabel(main, PopupLayout.Gap, 48, 344);
            serverBox = PopupLayout.AddTextBox(main, PopupLayout.Gap, 72, 344);
            cancelButton = PopupLayout.AddButton(buttons, (s, e) => press(PopupButton.Cancel, DialogResult.Cancel));
            okButton = PopupLayout.AddButton(buttons, (s, e) => press(PopupButton.Ok, DialogResult.OK));
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        public string ServerName
        {
            get { return serverBox.Text.Trim(); }
        }

        public void SetProperty(QueryWindowPropertyType type, object value)
        {
            // Convert.ToString turns null into an empty string and any other value into its text,
            // so a caption can be passed as any object.
            string text = Convert.ToString(value);
            switch (type)
            {
                case QueryWindowPropertyType.TitleText:
                    Text = text;
                    break;
                case QueryWindowPropertyType.PromptText:
                    promptLabel.Text = text;
                    break;
                case QueryWindowPropertyType.HelpText:
                    helpLabel.Text = text;
                    break;
                case QueryWindowPropertyType.OkText:
                    okButton.Text = text;
                    break;
                case QueryWindowPropertyType.CancelText:
                    cancelButton.Text = text;
                    break;
                // Prefills the box; ServerName later returns this value trimmed unless the user
                // edits it.
                case QueryWindowPropertyType.TextBoxDefault:
                    serverBox.Text = text;
                    break;
            }
        }

        /// <summary>
        /// The event is raised before Finish, so handlers run while the form is still open and can
        /// read ServerName.
        /// </summary>
        private void press(PopupButton button, DialogResult result)
        {
            if (EventButton != null)
            {
                EventButton(this, new PopupButtonEventArgs(button, button == PopupButton.Ok ? ServerName : ""));
            }
            PopupLayout.Finish(this, result);
        }
    }
}
