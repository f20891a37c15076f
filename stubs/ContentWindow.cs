// Stand-in for the maker's exercise content windows: show the exercise file, collect answers and raise the window events from their buttons.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace ContentWindow
{
    public delegate void StudyContentWindowdelegateSaveRequest(string file);
    public delegate void StudyContentWindowdelegatePlayerStop();
    public delegate void ContentVoid();
    public delegate void ContentInt(int v);
    public delegate void ContentBool(bool v);
    public delegate void ContentIntInt(int a, int b);
    public delegate void ContentString(string s);

    public class ContentForm : Form
    {
        protected readonly TextBox textContent = new TextBox();
        protected readonly TextBox textAnswers = new TextBox();
        protected readonly Label labelTitle = new Label();
        private readonly FlowLayoutPanel panelButtons = new FlowLayoutPanel();
        private bool loading;

        public event StudyContentWindowdelegateSaveRequest m_SaveRequest;
        public event ContentVoid m_SavingStarted;
        public event ContentVoid m_SavingFinished;
        public event ContentVoid ePlayerSpeak;
        public event ContentVoid ePlayerPlay;
        public event ContentVoid ePlayerPause;
        public event ContentVoid eResetLimits;
        public event ContentVoid eEnableSubtitles;
        public event ContentVoid eDisableSubtitles;
        public event ContentVoid eExerciseChanged;
        public event StudyContentWindowdelegatePlayerStop ePlayerStop;
        public event ContentInt m_SavingInProgress;
        public event ContentInt eGotoBookmark;
        public event ContentBool eSetVoiceInsert;
        public event ContentIntInt eSetBookmarkLimits;
        public event ContentString eLessonProgressInfo;
        public event EventHandler WebBrowserContentChanged;
        public event EventHandler DocumentCompleted;

        public ContentForm()
        {
            Text = "Exercise";
            Size = new Size(420, 560);
            ShowInTaskbar = false;
            labelTitle.Dock = DockStyle.Top;
            labelTitle.Height = 24;
            labelTitle.Font = new Font(Font, FontStyle.Bold);
            textContent.Multiline = true;
            textContent.ReadOnly = true;
            textContent.ScrollBars = ScrollBars.Both;
            textContent.Dock = DockStyle.Fill;
            textAnswers.Multiline = true;
            textAnswers.ScrollBars = ScrollBars.Vertical;
            textAnswers.Dock = DockStyle.Bottom;
            textAnswers.Height = 140;
            textAnswers.TextChanged += (s, e) =>
            {
                if (!loading)
                {
                    eExerciseChanged?.Invoke();
                }
            };
            panelButtons.Dock = DockStyle.Bottom;
            panelButtons.Height = 32;
            addButton("Play", () => ePlayerPlay?.Invoke());
            addButton("Pause", () => ePlayerPause?.Invoke());
            addButton("Stop", () => ePlayerStop?.Invoke());
            addButton("Speak", () => ePlayerSpeak?.Invoke());
            addButton("Save", () => SaveAnswers());
            Controls.Add(textContent);
            Controls.Add(textAnswers);
            Controls.Add(panelButtons);
            Controls.Add(labelTitle);
        }

        /// <summary>Writes the answers to a temporary .html file and asks the owner to save it.</summary>
        public string SaveAnswers()
        {
            m_SavingStarted?.Invoke();
            m_SavingInProgress?.Invoke(0);
            string file = Path.Combine(Path.GetTempPath(), "exercise_" + Guid.NewGuid().ToString("N") + ".html");
            StringBuilder html = new StringBuilder();
            html.Append("<html><head><meta charset=\"utf-8\"><title>").Append(WebUtility.HtmlEncode(labelTitle.Text)).Append("</title></head><body>\n");
            html.Append("<h1>").Append(WebUtility.HtmlEncode(labelTitle.Text)).Append("</h1>\n");
            foreach (string line in textAnswers.Lines)
            {
                html.Append("<p>").Append(WebUtility.HtmlEncode(line)).Append("</p>\n");
            }
            html.Append("</body></html>\n");
            File.WriteAllText(file, html.ToString(), new UTF8Encoding(false));
            m_SavingInProgress?.Invoke(100);
            m_SaveRequest?.Invoke(file);
            m_SavingFinished?.Invoke();
            return file;
        }

        protected void ShowContent(string title, string content)
        {
            loading = true;
            try
            {
                labelTitle.Text = title ?? "";
                textContent.Text = (content ?? "").Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
                textAnswers.Text = "";
            }
            finally
            {
                loading = false;
            }
            WebBrowserContentChanged?.Invoke(this, EventArgs.Empty);
            DocumentCompleted?.Invoke(this, EventArgs.Empty);
        }

        private void addButton(string text, Action click)
        {
            Button button = new Button { Text = text, Width = 70 };
            button.Click += (s, e) => click();
            panelButtons.Controls.Add(button);
        }
    }

    public class ExerciseForm : ContentForm
    {
        public ExerciseForm(bool designMode, Form owner, DockHelper.FormDockHelper.DockLocation where)
        {
            new DockHelper.FormDockHelper(this, owner, where);
            textAnswers.ReadOnly = designMode;
        }
    }
}

namespace ContentWindow2
{
    using ContentWindow;

    public class DynamicContentForm : ContentForm
    {
        private static readonly string[] shownKeys = { "title", "name", "question", "text", "prompt", "instruction", "instructions" };
        private readonly string closeQuery;
        private readonly bool sessionLocked;
        private bool changed;

        public DynamicContentForm(string exercisesJsonPath, string productName, string productVersion, string closeQuery, bool sessionLocked, Form owner, DockHelper.FormDockHelper.DockLocation where)
        {
            this.closeQuery = closeQuery;
            this.sessionLocked = sessionLocked;
            Text = (productName + " " + productVersion).Trim();
            new DockHelper.FormDockHelper(this, owner, where);
            string path = exercisesJsonPath ?? "";
            if (!File.Exists(path))
            {
                path = path.Replace('\\', Path.DirectorySeparatorChar);
            }
            eExerciseChanged += () => changed = true;
            m_SavingFinished += () => changed = false;
            Load += (s, e) => ShowContent(Path.GetFileName(Path.GetDirectoryName(path)), describe(path));
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                if (sessionLocked)
                {
                    e.Cancel = true;
                }
                else if (changed && !string.IsNullOrEmpty(closeQuery)
                    && MessageBox.Show(this, closeQuery, Text, MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    e.Cancel = true;
                }
            }
            base.OnFormClosing(e);
        }

        private static string describe(string path)
        {
            try
            {
                byte[] json = File.ReadAllBytes(path);
                using (XmlDictionaryReader reader = JsonReaderWriterFactory.CreateJsonReader(json, XmlDictionaryReaderQuotas.Max))
                {
                    XElement root = XElement.Load(reader);
                    List<string> lines = new List<string>();
                    collect(root, 0, lines);
                    return lines.Count > 0 ? string.Join("\n", lines) : Encoding.UTF8.GetString(json);
                }
            }
            catch (Exception ex)
            {
                return "Cannot read " + path + ": " + ex.Message;
            }
        }

        private static void collect(XElement element, int depth, List<string> lines)
        {
            foreach (XElement child in element.Elements())
            {
                string key = child.Attribute("item")?.Value ?? child.Name.LocalName;
                if (!child.HasElements)
                {
                    if (shownKeys.Contains(key.ToLowerInvariant()) && child.Value.Trim().Length > 0)
                    {
                        lines.Add(new string(' ', depth * 2) + child.Value.Trim());
                    }
                }
                else
                {
                    collect(child, child.Attribute("type")?.Value == "array" ? depth : depth + 1, lines);
                }
            }
        }
    }
}
