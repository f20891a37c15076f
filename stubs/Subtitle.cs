// Stand-in for the maker's subtitle editor: a window with a grid of timed lines (start, duration, text) the user edits and saves.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using NCommon;

namespace Subtitle
{
    public delegate void AnnotationsUpdatedHandler();
    public delegate void AnnotationListCompleteHandler(List<IPlayerAnnotation> list);
    public delegate void SubtitlesReadyHandler(List<IPlayerAnnotation> a);
    public delegate void ClientDisposedHandler();

    public interface PlayerInterface
    {
        void SetSubtitleAnnotations(List<IPlayerAnnotation> a);
        void QuerySubtitleAnnotations();
        void PlayerPlay(long startPosition);
        void PlayerStop();
        event AnnotationsUpdatedHandler OnAnnotationsUpdated;
        event AnnotationListCompleteHandler OnAnnotationListComplete;
    }

    public class Client
    {
        private readonly Form view = new Form();
        private readonly DataGridView grid = new DataGridView();
        private string savedLines = "";

        public event SubtitlesReadyHandler m_eSubtitlesReady;
        public event ClientDisposedHandler m_eDisposed;

        public Client(PlayerInterface player, Point location, string language)
        {
            view.Text = "Subtitles";
            view.StartPosition = FormStartPosition.Manual;
            view.Location = location;
            view.Size = new Size(520, 360);
            grid.Dock = DockStyle.Fill;
            grid.AllowUserToAddRows = true;
            grid.AllowUserToDeleteRows = true;
            grid.Columns.Add("start", "Start (ms)");
            grid.Columns.Add("duration", "Duration (ms)");
            grid.Columns.Add("text", "Text");
            grid.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32 };
            addButton(buttons, "Play", () => player?.PlayerPlay(selectedStart()));
            addButton(buttons, "Stop", () => player?.PlayerStop());
            addButton(buttons, "Save", () => Save());
            view.Controls.Add(grid);
            view.Controls.Add(buttons);
            view.FormClosed += (s, e) => m_eDisposed?.Invoke();
            Culture = language;
            if (player != null)
            {
                player.OnAnnotationListComplete += annotationListComplete;
                view.FormClosed += (s, e) => player.OnAnnotationListComplete -= annotationListComplete;
            }
            view.Show();
            player?.QuerySubtitleAnnotations();
        }

        public Form View => view;

        /// <summary>The lines differ from those loaded or last saved.</summary>
        public bool HasChanged => describe(GetLines()) != savedLines;

        /// <summary>A right-to-left language mirrors the window.</summary>
        public string Culture
        {
            set
            {
                try
                {
                    view.RightToLeft = CultureInfo.GetCultureInfo(value ?? "").TextInfo.IsRightToLeft ? RightToLeft.Yes : RightToLeft.No;
                }
                catch (CultureNotFoundException)
                {
                }
            }
        }

        /// <summary>The lines of the grid as annotations of the type each was loaded with, new ones as subtitles (rows without a valid start are skipped).</summary>
        public List<IPlayerAnnotation> GetLines()
        {
            List<IPlayerAnnotation> lines = new List<IPlayerAnnotation>();
            foreach (DataGridViewRow row in grid.Rows)
            {
                if (row.IsNewRow || !long.TryParse(Convert.ToString(row.Cells[0].Value), NumberStyles.Integer, CultureInfo.InvariantCulture, out long start))
                {
                    continue;
                }
                long.TryParse(Convert.ToString(row.Cells[1].Value), NumberStyles.Integer, CultureInfo.InvariantCulture, out long duration);
                lines.Add(new PlayerAnnotation(row.Tag is TAnnotationType type ? type : TAnnotationType.Subtitle, start, duration, Convert.ToString(row.Cells[2].Value) ?? ""));
            }
            lines.Sort((a, b) => a.Position.CompareTo(b.Position));
            return lines;
        }

        public void Save()
        {
            List<IPlayerAnnotation> lines = GetLines();
            m_eSubtitlesReady?.Invoke(lines);
            savedLines = describe(lines);
        }

        private void annotationListComplete(List<IPlayerAnnotation> list)
        {
            if (view.IsDisposed)
            {
                return;
            }
            if (view.InvokeRequired)
            {
                view.BeginInvoke(new Action(() => annotationListComplete(list)));
                return;
            }
            grid.Rows.Clear();
            foreach (IPlayerAnnotation a in list ?? new List<IPlayerAnnotation>())
            {
                if (a != null && (a.Type == TAnnotationType.Subtitle || a.Type == TAnnotationType.ReadingAid))
                {
                    grid.Rows[grid.Rows.Add(a.Position.ToString(CultureInfo.InvariantCulture), a.Duration.ToString(CultureInfo.InvariantCulture), a.Data)].Tag = a.Type;
                }
            }
            savedLines = describe(GetLines());
        }

        private long selectedStart()
        {
            DataGridViewRow row = grid.CurrentRow;
            return row != null && long.TryParse(Convert.ToString(row.Cells[0].Value), out long start) ? start : 0;
        }

        private static string describe(List<IPlayerAnnotation> lines)
        {
            return string.Join("\n", lines);
        }

        private static void addButton(Panel panel, string text, Action click)
        {
            Button button = new Button { Text = text, Width = 70 };
            button.Click += (s, e) => click();
            panel.Controls.Add(button);
        }
    }
}
