// Stand-in for the maker's player control: a plain UserControl showing file, position, state and bookmarks, raising EventPlayer from its buttons.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace PlayerControl
{
    public enum CommandType { Instruction, Subtitle, Balance, cmdVocabularyExerciseEnabled, cmdExerciseEnabled, instructionsWindowShow, RecordSource }

    public enum ControlType { Speak, RecordSource1, RecordSource2, RecordSource3 }

    public enum PropertyType { Bookmark, BookmarkPosition, playerpause, playerplay, playerstop, playerspeak, VoicerecorderInsert, FileName, Length, Position, State }

    public class PlayerUIEventArgs : EventArgs
    {
        public PlayerUIEventArgs(PropertyType action, int index)
        {
            Action = action;
            Index = index;
        }

        public PropertyType Action { get; }
        public int Index { get; }
    }

    public delegate void PlayerUIEventHandler(object sender, PlayerUIEventArgs e);

    public class PlayerUI : UserControl
    {
        private readonly Label labelFile = new Label();
        private readonly Label labelTime = new Label();
        private readonly Label labelState = new Label();
        private readonly Label labelStatus = new Label();
        private readonly Button buttonPlay = new Button();
        private readonly Button buttonPause = new Button();
        private readonly Button buttonStop = new Button();
        private readonly Button buttonRecord = new Button();
        private readonly Button buttonBookmark = new Button();
        private readonly Button[] buttonSources = new Button[3];
        private readonly ToolTip toolTip = new ToolTip();
        private readonly Dictionary<int, string> bookmarkNames = new Dictionary<int, string>();
        private readonly Dictionary<int, long> bookmarkPositions = new Dictionary<int, long>();
        private readonly Dictionary<CommandType, object> commands = new Dictionary<CommandType, object>();
        private long length;
        private long position;

        public event PlayerUIEventHandler EventPlayer;

        public PlayerUI()
        {
            Size = new Size(420, 110);
            labelFile.SetBounds(4, 4, 410, 18);
            labelTime.SetBounds(4, 24, 140, 18);
            labelState.SetBounds(150, 24, 260, 18);
            labelFile.Text = "(no file)";
            labelState.Text = "Stopped";
            addButton(buttonPlay, "Play", 4, (s, e) => raise(PropertyType.playerplay, 0));
            addButton(buttonPause, "Pause", 82, (s, e) => raise(PropertyType.playerpause, 0));
            addButton(buttonStop, "Stop", 160, (s, e) => raise(PropertyType.playerstop, 0));
            addButton(buttonRecord, "Record", 238, (s, e) => raise(PropertyType.playerspeak, 0));
            addButton(buttonBookmark, "Bookmark", 316, (s, e) => raise(PropertyType.Bookmark, nextBookmark()));
            for (int i = 0; i < buttonSources.Length; i++)
            {
                int index = i + 1;
                buttonSources[i] = new Button();
                addButton(buttonSources[i], "Source " + index, 4 + i * 78, (s, e) => raise(PropertyType.VoicerecorderInsert, index));
                buttonSources[i].Top = 68;
            }
            labelStatus.SetBounds(240, 70, 176, 36);
            labelStatus.Font = new Font(Font.FontFamily, 7f);
            Controls.AddRange(new Control[] { labelFile, labelTime, labelState, labelStatus });
            showTime();
        }

        public void SetCommand(CommandType c, object value)
        {
            commands[c] = value;
            for (int i = 0; c == CommandType.RecordSource && i < buttonSources.Length; i++)
            {
                buttonSources[i].Font = new Font(Font, (int)value == i + 1 ? FontStyle.Bold : FontStyle.Regular);
            }
            labelStatus.Text = string.Join("; ", commands.Select(kv => kv.Key + "=" + kv.Value));
        }

        public void SetTooltip(ControlType c, string normal, string pause, string disabled)
        {
            Control target = c == ControlType.Speak ? buttonRecord : buttonSources[(int)c - 1];
            toolTip.SetToolTip(target, target.Enabled ? normal : disabled);
        }

        public string GetPropertyString(PropertyType p, int index)
        {
            switch (p)
            {
                case PropertyType.Bookmark: return bookmarkNames.TryGetValue(index, out string name) ? name : "";
                case PropertyType.FileName: return labelFile.Text;
                case PropertyType.State: return labelState.Text;
                case PropertyType.Length: return length.ToString(CultureInfo.InvariantCulture);
                case PropertyType.Position: return position.ToString(CultureInfo.InvariantCulture);
                default: return "";
            }
        }

        public long GetPropertyLong(PropertyType p, int index)
        {
            switch (p)
            {
                case PropertyType.BookmarkPosition: return bookmarkPositions.TryGetValue(index, out long pos) ? pos : 0;
                default: return 0;
            }
        }

        public void SetProperty(PropertyType p, object value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => SetProperty(p, value)));
                return;
            }
            switch (p)
            {
                case PropertyType.FileName:
                    labelFile.Text = string.IsNullOrEmpty(value as string) ? "(no file)" : (string)value;
                    break;
                case PropertyType.Length:
                    length = Convert.ToInt64(value);
                    showTime();
                    break;
                case PropertyType.Position:
                    position = Convert.ToInt64(value);
                    showTime();
                    break;
                case PropertyType.State:
                    labelState.Text = Convert.ToString(value);
                    break;
                case PropertyType.Bookmark:
                    storeBookmark(value, (i, text) => bookmarkNames[i] = text);
                    break;
                case PropertyType.BookmarkPosition:
                    storeBookmark(value, (i, text) => bookmarkPositions[i] = long.Parse(text, CultureInfo.InvariantCulture));
                    break;
                case PropertyType.VoicerecorderInsert:
                    bool enabled = value is bool b ? b : true;
                    foreach (Button source in buttonSources)
                    {
                        source.Enabled = enabled;
                    }
                    break;
                case PropertyType.playerplay:
                case PropertyType.playerstop:
                case PropertyType.playerpause:
                case PropertyType.playerspeak:
                    raise(p, 0);
                    break;
            }
        }

        private void addButton(Button button, string text, int left, EventHandler click)
        {
            button.Text = text;
            button.SetBounds(left, 44, 76, 22);
            button.Click += click;
            Controls.Add(button);
        }

        private void raise(PropertyType action, int index)
        {
            EventPlayer?.Invoke(this, new PlayerUIEventArgs(action, index));
        }

        private int nextBookmark()
        {
            int i = 0;
            while (bookmarkPositions.ContainsKey(i))
            {
                i++;
            }
            return i;
        }

        private static void storeBookmark(object value, Action<int, string> store)
        {
            string text = Convert.ToString(value) ?? "";
            int bar = text.IndexOf('|');
            if (bar > 0 && int.TryParse(text.Substring(0, bar), out int index))
            {
                try
                {
                    store(index, text.Substring(bar + 1));
                }
                catch (FormatException)
                {
                }
            }
        }

        private void showTime()
        {
            labelTime.Text = format(position) + " / " + format(length);
        }

        private static string format(long ms)
        {
            TimeSpan t = TimeSpan.FromMilliseconds(Math.Max(0, ms));
            return $"{(int)t.TotalMinutes:00}:{t.Seconds:00}";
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
