/*
 * Builds a fixed-size about box: a large logo, four stacked text labels and two small logo boxes,
 * all placed at fixed coordinates inside the panel that PopupLayout.Init returns, plus a single
 * button. Callers fill the box after construction through SetPropertyImage and SetPropertyText,
 * both keyed by AboutWindowControlType. Each picture stays hidden until an image is supplied for
 * it.
 */
using System.Drawing;
using System.Windows.Forms;
using BitmapBmpLibraryControl;

namespace StudentApplication.Forms
{
    public class AboutWindowControl : Form
    {
        private readonly PictureBox logo;
        private readonly PictureBox ivonaLogo;
        private readonly PictureBox nuanceLogo;
        private readonly Label titleLabel;
        private readonly Label copyrightLabel;
        private readonly Label trademarkLabel;
        private readonly Label licenseLabel;
        private readonly Button okButton;

        public AboutWindowControl(ref StyleGuide styleGuide, ref BitmapBmpControl bmpLibrary)
        {
            // The returned panel hosts all the content below; the out parameter is the row the
            // single button is added to.
            Panel main = PopupLayout.Init(this, styleGuide, 420, 250, out FlowLayoutPanel buttons);
            StartPosition = FormStartPosition.Manual;
            logo = addPicture(main, new Rectangle(PopupLayout.Gap, PopupLayout.Gap, 404, 80));
            titleLabel = PopupLayout.AddLabel(main, PopupLayout.Gap, 96, 404);
            // The title font is derived from the form's own font, so only the weight differs.
            titleLabel.Font = new Font(Font, FontStyle.Bold);
            copyrightLabel = PopupLayout.AddLabel(main, PopupLayout.Gap, 120, 404);
            trademarkLabel = PopupLayout.AddLabel(main, PopupLayout.Gap, 144, 404);
            // The license label gets an extra height argument of 36 so it has room for more than
            // one line; the small logos start at y 208, just below it (168 + 36 = 204).
            licenseLabel = PopupLayout.AddLabel(main, PopupLayout.Gap, 168, 404, 36);
            ivonaLogo = addPicture(main, new Rectangle(PopupLayout.Gap, 208, 120, 36));
            nuanceLogo = addPicture(main, new Rectangle(136, 208, 120, 36));
            okButton = PopupLayout.AddButton(buttons, (s, e) => PopupLayout.CloseIfOpen(this));
            // Accept and cancel both point at the same button, so Enter and Esc each run the close
            // handler.
            AcceptButton = okButton;
            CancelButton = okButton;
        }

        public void SetPropertyImage(AboutWindowControlType type, Image image)
        {
            // Any type other than the two small-logo values selects the main logo, including
            // text-only values such as TitleText.
            PictureBox picture = type == AboutWindowControlType.IvonaLogo ? ivonaLogo
                : type == AboutWindowControlType.NuanceLogo ? nuanceLogo : logo;
            picture.Image = image;
            // Passing a null image hides the box again, so clearing an image removes it from view.
            picture.Visible = image != null;
        }

        public void SetPropertyText(AboutWindowControlType type, string text)
        {
            // The image-type values have no case here and are ignored.
            switch (type)
            {
                case AboutWindowControlType.AboutText:
                    Text = text;
                    break;
                case AboutWindowControlType.ButtonOk:
                    okButton.Text = text;
                    break;
                case AboutWindowControlType.TitleText:
                    titleLabel.Text = text;
                    break;
                case AboutWindowControlType.CopyrightText:
                    copyrightLabel.Text = text;
                    break;
                case AboutWindowControlType.TrademarkText:
                    trademarkLabel.Text = text;
                    break;
                case AboutWindowControlType.LicenseText:
                    licenseLabel.Text = text;
                    break;
            }
        }

        private static PictureBox addPicture(Control parent, Rectangle bounds)
        {
            // Zoom keeps the image's aspect ratio inside the fixed bounds; the box starts hidden
            // until SetPropertyImage gives it an image.
            var picture = new PictureBox { Bounds = bounds, SizeMode = PictureBoxSizeMode.Zoom, Visible = false };
            parent.Controls.Add(picture);
            return picture;
        }
    }
}
