/*
 * Hosts a single ScreenTransfer.ScreenView on a black background and hands it to callers through
 * GetPictureBoxHandle. The view starts at the initial client size and only follows resizing once
 * SetPictureBoxDocking(true) is called. After DestroyPicturebox, the other methods do nothing and
 * the handle is null.
 */
using System.Windows.Forms;

namespace StudentApplication.Forms
{
    public class ScreenTransferWindow : Form
    {
        private ScreenTransfer.ScreenView view;

        public ScreenTransferWindow()
        {
            StartPosition = FormStartPosition.Manual;
            BackColor = System.Drawing.Color.Black;
            view = new ScreenTransfer.ScreenView { SizeMode = PictureBoxSizeMode.Zoom, Size = ClientSize };
            Controls.Add(view);
        }

        public void SetPictureBoxDocking(bool dock)
        {
            if (view != null)
            {
                view.Dock = dock ? DockStyle.Fill : DockStyle.None;
            }
        }

        public ScreenTransfer.ScreenView GetPictureBoxHandle()
        {
            return view;
        }

        public void StopDrawing()
        {
            if (view != null)
            {
                // Clears the displayed image and forces a repaint, so the last frame is not left
                // on screen.
                view.Image = null;
                view.Invalidate();
            }
        }

        public void DestroyPicturebox()
        {
            if (view != null)
            {
                Controls.Remove(view);
                view.Dispose();
                view = null;
            }
        }
    }
}
