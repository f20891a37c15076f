// Stand-in for the brand libraries: brand names, paths and registry roots, blank placeholder images, hex colour parsing.
using System;
using System.Drawing;
using System.Globalization;

namespace Brand
{
    public enum BrandType { Mango, LanguageLab }

    public class Brand
    {
        public enum AppType { Tutor, Solo, StudentSolo, Student }

        public static string ApplicationName = "Language Lab Student";
        public static string BrandName = "Language Lab";
        public static string ApplicationDataPath = "LanguageLab";
        public static string ApplicationDataFileNameStart = "StudentData";
        public static string ApplicationDataFileNameEnd = ".xml";
        public static string RegistryMainPath = @"Software\LanguageLab";
        public static string RegistrySubPath = "Student";
        public static string RegistryFullPath = @"Software\LanguageLab\Student\Settings";
        public static string DefaultCulture = "en-US";
        public static string FamilyName = "Language Lab";
        public static string FileAssociateName = "LanguageLab.Media";
        public static string LicenseInstanceName = "LanguageLabStudent";
        public static BrandType BrandId = BrandType.LanguageLab;

        public Brand(AppType t)
        {
        }

        public Image GetObject(BitmapsStudy.BrandPropertyType p)
        {
            return BitmapBmpLibraryControl.BitmapBmpControl.Blank(120, 40);
        }
    }
}

namespace BitmapsStudy
{
    public enum BrandPropertyType { IVONA_LOGO, NUANCE_LOGO }
}

namespace BitmapBmpLibraryControl
{
    public enum BitmapLibrary { StartupLogo, TitleLogo, CloseButton, MinimizeButton }

    public class BitmapBmpControl
    {
        public enum AppType { Tutor, Solo, StudentSolo, Student }

        public BitmapBmpControl(AppType t)
        {
        }

        public Image GetImage(BitmapLibrary b)
        {
            switch (b)
            {
                case BitmapLibrary.StartupLogo: return Blank(400, 250);
                case BitmapLibrary.TitleLogo: return Blank(100, 24);
                default: return Blank(16, 16);
            }
        }

        internal static Image Blank(int width, int height)
        {
            Bitmap bmp = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);
            }
            return bmp;
        }
    }

    public static class ColorHelper
    {
        public static Color FromHtml(string hex)
        {
            string s = (hex ?? "").Trim().TrimStart('#');
            if (s.Length == 3)
            {
                s = new string(new[] { s[0], s[0], s[1], s[1], s[2], s[2] });
            }
            if (s.Length == 6)
            {
                s = "FF" + s;
            }
            if (s.Length != 8 || !int.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int argb))
            {
                throw new FormatException("Not a hex colour: " + hex);
            }
            return Color.FromArgb(argb);
        }
    }
}
