// Stand-in for the maker's common controls: registry roots, the volume bar, the call/chat button area and the image button.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CMCCommon
{
    public static class CMCCommonDefs
    {
        public static string GetStudyRegistryRoot() => @"Software\LanguageLab\Study";
        public static string GetSharedComponentsRegistryRoot() => @"Software\LanguageLab\Shared";
        public static object GetBrandRegistryRoot() => @"Software\LanguageLab";
    }

    public enum VolumeBarProperty { VolumePercentage, DisableSideTone, MuteStatus, ButtonSideTone }

    public class VolumeBarEventArgs : EventArgs
    {
        public VolumeBarEventArgs(VolumeBarProperty property, object value)
        {
            Property = property;
            Value = value;
        }

        public VolumeBarProperty Property { get; }
        public object Value { get; }
    }

    public delegate void MyEventHandler(object sender, VolumeBarEventArgs e);

    public class Volumebar : UserControl
    {
        private readonly TrackBar trackVolume = new TrackBar();
        private readonly CheckBox checkSound = new CheckBox();
        private readonly CheckBox checkSideTone = new CheckBox();
        private bool updating;

        public event MyEventHandler EventVolumebar;

        public Volumebar()
        {
            trackVolume.Minimum = 0;
            trackVolume.Maximum = 100000;
            trackVolume.TickFrequency = 10000;
            trackVolume.SmallChange = 1000;
            trackVolume.LargeChange = 10000;
            trackVolume.Dock = DockStyle.Fill;
            checkSound.Text = "Sound on";
            checkSound.Checked = true;
            checkSound.Dock = DockStyle.Right;
            checkSound.Width = 16;
            checkSideTone.Text = "Side tone";
            checkSideTone.Dock = DockStyle.Right;
            checkSideTone.Width = 16;
            Controls.Add(trackVolume);
            Controls.Add(checkSideTone);
            Controls.Add(checkSound);
            Size = new Size(160, 100);
            trackVolume.ValueChanged += (s, e) => raise(VolumeBarProperty.VolumePercentage, (long)trackVolume.Value);
            checkSound.CheckedChanged += (s, e) => raise(VolumeBarProperty.MuteStatus, checkSound.Checked);
            checkSideTone.CheckedChanged += (s, e) => raise(VolumeBarProperty.ButtonSideTone, checkSideTone.Checked);
        }

        public void SetProperty(VolumeBarProperty p, object value)
        {
            updating = true;
            try
            {
                switch (p)
                {
                    case VolumeBarProperty.VolumePercentage:
                        trackVolume.Value = (int)Math.Max(0, Math.Min(100000, Convert.ToInt64(value)));
                        break;
                    case VolumeBarProperty.MuteStatus:
                        checkSound.Checked = Convert.ToBoolean(value);
                        break;
                    case VolumeBarProperty.ButtonSideTone:
                        checkSideTone.Checked = Convert.ToBoolean(value);
                        break;
                    case VolumeBarProperty.DisableSideTone:
                        checkSideTone.Checked = !Convert.ToBoolean(value);
                        break;
                }
            }
            finally
            {
                updating = false;
            }
        }

        public void SetCommand(VolumeBarProperty p, bool value)
        {
            SetProperty(p, value);
        }

        private void raise(VolumeBarProperty p, object value)
        {
            if (!updating)
            {
                EventVolumebar?.Invoke(this, new VolumeBarEventArgs(p, value));
            }
        }
    }

    public enum ControlAreaCommand { DisableCallButton, DisableChatButton, EnableCallButton, EnableChatButton }

    public delegate void ButtonareaEventHandler(object sender, EventArgs e);

    public class ButtonArea : UserControl
    {
        private readonly System.Windows.Forms.Button buttonCall = new System.Windows.Forms.Button();
        private readonly System.Windows.Forms.Button buttonChat = new System.Windows.Forms.Button();

        public event ButtonareaEventHandler EventButtonarea;

        public ButtonArea()
        {
            buttonCall.Text = "Call";
            buttonCall.Dock = DockStyle.Left;
            buttonChat.Text = "Chat";
            buttonChat.Dock = DockStyle.Left;
            Controls.Add(buttonChat);
            Controls.Add(buttonCall);
            Size = new Size(160, 30);
            buttonCall.Click += (s, e) => EventButtonarea?.Invoke(this, e);
            buttonChat.Click += (s, e) => EventButtonarea?.Invoke(this, e);
        }

        public void SetCommand(ControlAreaCommand c)
        {
            switch (c)
            {
                case ControlAreaCommand.DisableCallButton: buttonCall.Enabled = false; break;
                case ControlAreaCommand.EnableCallButton: buttonCall.Enabled = true; break;
                case ControlAreaCommand.DisableChatButton: buttonChat.Enabled = false; break;
                case ControlAreaCommand.EnableChatButton: buttonChat.Enabled = true; break;
            }
        }

        public void SetTransparent()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }
    }
}

namespace ButtonControl
{
    public delegate void MyEventHandler(object sender, EventArgs e);

    public class Button : UserControl
    {
        private readonly ToolTip toolTip = new ToolTip();
        private Image buttonImage;
        private Image image;
        private string buttonText = "";

        public event MyEventHandler EventButton;

        public Button()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Size = new Size(32, 32);
            Cursor = Cursors.Hand;
        }

        public Image ButtonImage
        {
            set { buttonImage = value; Invalidate(); }
        }

        public string ButtonText
        {
            set { buttonText = value ?? ""; Invalidate(); }
        }

        public string Tooltip
        {
            set { toolTip.SetToolTip(this, value ?? ""); }
        }

        public Image Image
        {
            get { return image; }
            set { image = value; Invalidate(); }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            EventButton?.Invoke(this, e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Image shown = image ?? buttonImage;
            if (shown != null)
            {
                e.Graphics.DrawImage(shown, ClientRectangle);
            }
            else
            {
                ControlPaint.DrawBorder(e.Graphics, ClientRectangle, ForeColor, ButtonBorderStyle.Solid);
            }
            if (buttonText.Length > 0)
            {
                TextRenderer.DrawText(e.Graphics, buttonText, Font, ClientRectangle, ForeColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                toolTip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
