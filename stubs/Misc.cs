// Stand-in for small outside libraries: translation files (StudentLocalization), zip extraction (NZip), phone state (PhoneControl), window docking (DockHelper).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;

namespace StudentLocalization
{
    public class Localization
    {
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>(StringComparer.Ordinal);
        private string culture = "";

        public string Culture
        {
            set { culture = value ?? ""; }
        }

        public void Init(string file, string path)
        {
            strings.Clear();
            string folder = path ?? "";
            string name = Path.Combine(folder, file + "." + culture + ".txt");
            if (culture.Length == 0 || !File.Exists(name))
            {
                name = Path.Combine(folder, file + ".txt");
            }
            if (!File.Exists(name))
            {
                return;
            }
            foreach (string raw in File.ReadAllLines(name, Encoding.UTF8))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (eq <= 0 || line.StartsWith("#") || line.StartsWith(";"))
                {
                    continue;
                }
                strings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
            }
        }

        public string GetString(string key, string def)
        {
            return key != null && strings.TryGetValue(key, out string v) ? v : def;
        }
    }
}

namespace NZip
{
    public static class CZip
    {
        public static void UnZip(string zipFile, string targetDir)
        {
            string root = Path.GetFullPath(targetDir);
            Directory.CreateDirectory(root);
            using (ZipArchive archive = ZipFile.OpenRead(zipFile))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string dest = Path.GetFullPath(Path.Combine(root, entry.FullName.Replace('\\', '/')));
                    if (!dest.StartsWith(root, StringComparison.Ordinal))
                    {
                        continue;
                    }
                    if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
                    {
                        Directory.CreateDirectory(dest);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    entry.ExtractToFile(dest, true);
                }
            }
        }
    }
}

namespace PhoneControl
{
    public enum PhoneState { Idle, Master }

    public class PhoneUI
    {
        public PhoneState State { get; set; }
    }
}

namespace DockHelper
{
    public class FormDockHelper
    {
        public enum DockLocation { RIGHT }

        private readonly Form child;
        private readonly Form owner;

        public FormDockHelper(Form child, Form owner, DockLocation where)
        {
            this.child = child;
            this.owner = owner;
            if (child == null || owner == null)
            {
                return;
            }
            child.StartPosition = FormStartPosition.Manual;
            owner.LocationChanged += ownerMoved;
            owner.SizeChanged += ownerMoved;
            child.Shown += ownerMoved;
            child.FormClosed += (s, e) =>
            {
                owner.LocationChanged -= ownerMoved;
                owner.SizeChanged -= ownerMoved;
            };
            Dock();
        }

        public void Dock()
        {
            if (child.IsDisposed || owner.IsDisposed || owner.WindowState == FormWindowState.Minimized)
            {
                return;
            }
            child.Location = new Point(owner.Right, owner.Top);
        }

        private void ownerMoved(object sender, EventArgs e)
        {
            Dock();
        }
    }
}
