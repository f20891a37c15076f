/*
 * Asks for a stream address in a small dialog whose title, prompt and button texts come from
 * PopupLayout.GetString for the given culture. The box starts with the scheme already typed, and
 * Address returns the trimmed entry once the dialog has closed with OK or Cancel.
 */
using System;
using System.Windows.Forms;

namespace StudentApplication.Forms
{
    public class frmQueryMMS : Form
    {
        private readonly TextBox addressBox;

        public frmQueryMMS(string culture)
        {
            Panel main = PopupLayout.Init(this, null, 360, 64, out FlowLayoutPanel buttons);
            Text = PopupLayout.GetString(culture, "mmsTitleText");
            PopupLayout.AddLabel(main, PopupLayout.Gap, PopupLayout.Gap, 340).Text = PopupLayout.GetString(culture, "mmsAddressText");
            addressBox = PopupLayout.AddTextBox(main, PopupLayout.Gap, 32, 344);
            addressBox.Text = "mms://";
            Button cancel = PopupLayout.AddButton(buttons, (s, e) => PopupLayout.Finish(this, DialogResult.Cancel));
            cancel.Text = PopupLayout.GetString(culture, "buttonQueryCancel");
            Button ok = PopupLayout.AddButton(buttons, (s, e) => PopupLayout.Finish(this, DialogResult.OK));
            ok.Text = PopupLayout.GetString(culture, "buttonQueryOK");
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string Address
        {
            get { return addressBox.Text.Trim(); }
        }
    }
}
