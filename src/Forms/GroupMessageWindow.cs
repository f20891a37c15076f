using System.Drawing;
using System.Windows.Forms;

namespace StudentApplication.Forms
{
    public class GroupMessageWindow : Form
    {
        private readonly ToolTip toolTip = new ToolTip();
        private readonly ListBox membersList;

        public GroupMessageWindow()
        {
            var styleGuide = new StyleGuide();
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            ClientSize = new Size(240, 200);
            BackColor = styleGuide.GetPropertyColor(StyleGuideType.PopupMainBackgroundColor);
            Padding = new Padding(PopupLayout.Gap);
            membersList = new ListBox { Dock = DockStyle.Fill, BackColor = styleGuide.GetPropertyColor(StyleGuideType.ListBoxBackgroundColor) };
            Controls.Add(membersList);
        }

        public void SetProperty(GMessageWindowProperty property, string text)
        {
            switch (property)
            {
                case GMessageWindowProperty.TitleText:
                    Text = text;
                    break;
                case GMessageWindowProperty.DefaultUserName:
                    membersList.Items.Clear();
                    membersList.Items.Add(text ?? "");
                    break;
                case GMessageWindowProperty.GroupMembersTooltip:
                    toolTip.SetToolTip(membersList, text);
                    break;
            }
        }
    }
}
