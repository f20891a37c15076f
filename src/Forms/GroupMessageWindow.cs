/*
 * A minimal form whose SetProperty handles only TitleText, setting the caption, and ignores other
 * properties.
 */
using System.Windows.Forms;

namespace StudentApplication.Forms
{
    public class GroupMessageWindow : Form
    {
        public void SetProperty(GMessageWindowProperty property, string text)
        {
            if (property == GMessageWindowProperty.TitleText)
            {
                Text = text;
            }
        }
    }
}
