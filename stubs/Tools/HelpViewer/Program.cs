// Stand-in for the help viewer that shows the program's help page (Windows opens it with Help.ShowHelp; Mono starts the viewer named by MONO_HELP_VIEWER): a window with the page's title and text.
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace HelpViewer
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            string html = File.ReadAllText(args[0]);
            Match title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            string body = Regex.Replace(html, "<head>.*?</head>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            body = Regex.Replace(body, "<(li|/h[1-6]|/p)>", "\r\n$0", RegexOptions.IgnoreCase);
            body = Regex.Replace(Regex.Replace(body, "<[^>]*>", ""), "(\\s*\\r?\\n)+", "\r\n");
            Form form = new Form { Text = WebUtility.HtmlDecode(title.Groups[1].Value), Width = 600, Height = 500, AutoScroll = true, StartPosition = FormStartPosition.CenterScreen };
            form.Controls.Add(new Label { Text = WebUtility.HtmlDecode(body).Trim(), AutoSize = true, Padding = new Padding(8) });
            Application.Run(form);
        }
    }
}
