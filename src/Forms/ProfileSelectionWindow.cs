/*
 * Lets the user pick one of three fixed bitrate entries from a list, with the middle one
 * preselected. OK, Enter and a double-click on the list all finish with DialogResult.OK; Cancel
 * and Escape finish with DialogResult.Cancel. SelectedProfile then gives the chosen entry's text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace StudentApplication.Forms
{
    public class ProfileSelectionWindow : Form
    {
        public enum ProfileWindowProperty
        {
            TitleText,
            HelpText,
            OkButtonText,
            CancelButtonText
        }

        private readonly Label helpLabel;
        private readonly ListBox profileList;
        private readonly Button okButton;
        private readonly Button cancelButton;

        public ProfileSelectionWindow()
        {
            Panel main = PopupLayout.Init(this, null, 300, 132, out FlowLayoutPanel buttons);
            helpLabel = PopupLayout.AddLabel(main, PopupLayout.Gap, PopupLayout.Gap, 284, 36);
            profileList = new ListBox { Bounds = new Rectangle(PopupLayout.Gap, 48, 284, 76) };
            profileList.Items.AddRange(new object[] { "64 kbps", "128 kbps", "192 kbps" });
            // Index 1 is "128 kbps", the default choice.
            profileList.SelectedIndex = 1;
            // A double-click selects the clicked item and then ends the dialog as if OK were
            // pressed.
            profileList.DoubleClick += (s, e) => PopupLayout.Finish(this, DialogResult.OK);
            main.Controls.Add(profileList);
            cancelButton = PopupLayout.AddButton(buttons, (s, e) => PopupLayout.Finish(this, DialogResult.Cancel));
            okButton = PopupLayout.AddButton(buttons, (s, e) => PopupLayout.Finish(this, DialogResult.OK));
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        public string SelectedProfile
        {
            // Returns null when no item is selected.
            get { return profileList.SelectedItem as string; }
        }

        /// <summary>
        /// Only relabels the controls; the list entries themselves stay fixed.
        /// </summary>
        public void SetProperty(ProfileWindowProperty property, string text)
        {
            switch (property)
            {
                case ProfileWindowProperty.TitleText:
                    Text = text;
                    break;
                case ProfileWindowProperty.HelpText:
                    helpLabel.Text = text;
                    break;
                case ProfileWindowProperty.OkButtonText:
                    okButton.Text = text;
                    break;
                case ProfileWindowProperty.CancelButtonText:
                    cancelButton.Text = text;
                    break;
            }
        }
    }
}
