/*
 * Shows a borderless, always-on-top message window with one centred line of text. The frame comes
 * from padding the form by the style guide's border width: the form's back color shows in that
 * strip, and the label fills the rest with its own back color.
 */
using System.Drawing;
using System.Windows.Forms;

namespace StudentApplication.Forms
{
    public class WaitEventWindow : Form
    {
        private readonly Label mainLabel;

        public WaitEventWindow()
        {
            var styleGuide = new StyleGuide();
            int border = styleGuide.GetPropertyInt(StyleGuideType.PleaseWaitBorderWidth);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            ClientSize = new Size(260, 64);
            BackColor = styleGuide.GetPropertyColor(StyleGuideType.PleaseWaitBorderColor);
            Padding = new Padding(border);
            mainLabel = new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                BackColor = styleGuide.GetPropertyColor(StyleGuideType.PleaseWaitBackColor)
            };
            Controls.Add(mainLabel);
        }

        public void SetPropertyString(WaitEventWindowProperty property, string text)
        {
            mainLabel.Text = text;
            // Refresh repaints the label at once, so the new text appears even if the UI thread
            // stays busy right after.
            mainLabel.Refresh();
        }
    }
}
