// Stand-in for the maker's visual player (video/image windows) and screen view control: shows no video.
using System.Windows.Forms;

namespace VisualPlayer
{
    public enum VisualPlayerProperty { VideoWindowTitle, SeparateControlWindowTitle, ImageWindowTitle }

    public class CVisualPlayer
    {
        public bool DockWindows { get; set; }
        public PlayerEngine.MediaPlayer PlayerInterface { get; set; }

        public void Open(Form owner)
        {
        }

        public void SetProperty(VisualPlayerProperty p, string value)
        {
        }

        public void EnableSubtitles()
        {
        }

        public void DisableSubtitles()
        {
        }
    }
}

namespace ScreenTransfer
{
    public class ScreenView : PictureBox
    {
    }
}
