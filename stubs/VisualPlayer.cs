// Stand-in for the maker's visual player (video/image windows) and screen view control: keeps its settings, shows no video.
using System.Collections.Generic;
using System.Windows.Forms;

namespace VisualPlayer
{
    public enum VisualPlayerProperty { VideoWindowTitle, SeparateControlWindowTitle, ImageWindowTitle }

    public class CVisualPlayer
    {
        private readonly Dictionary<VisualPlayerProperty, string> titles = new Dictionary<VisualPlayerProperty, string>();
        private Form owner;

        public CVisualPlayer()
        {
        }

        public bool DockWindows { get; set; }
        public PlayerEngine.MediaPlayer PlayerInterface { get; set; }
        public bool SubtitlesEnabled { get; private set; }
        public Form Owner => owner;

        public void Open(Form owner)
        {
            this.owner = owner;
        }

        public void SetProperty(VisualPlayerProperty p, string value)
        {
            titles[p] = value;
        }

        public string GetProperty(VisualPlayerProperty p)
        {
            return titles.TryGetValue(p, out string v) ? v : "";
        }

        public void EnableSubtitles()
        {
            SubtitlesEnabled = true;
        }

        public void DisableSubtitles()
        {
            SubtitlesEnabled = false;
        }
    }
}

namespace ScreenTransfer
{
    public class ScreenView : PictureBox
    {
        public ScreenView()
        {
            SizeMode = PictureBoxSizeMode.Zoom;
        }
    }
}
