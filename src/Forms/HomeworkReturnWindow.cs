/*
 * Lets a user collect files in a list and send them, tracking each file's delivery status. Each
 * row's Tag holds a HomeworkFile, and showFile renders the four columns from it, so every state
 * change updates the HomeworkFile first and then calls showFile. send marks pending rows as
 * Sending and hands their paths out through SendFiles, and the handler reports progress back
 * through SetFileStatus. Every user-visible string, including status names and message-box texts,
 * comes from SetProperty and is kept in the texts dictionary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace StudentApplication.Forms
{
    public class HomeworkReturnWindow : Form
    {
        /// <summary>
        /// Holds every string set through SetProperty, so later lookups for the status column and
        /// message boxes use the latest value.
        /// </summary>
        private readonly Dictionary<HRControlType, string> texts = new Dictionary<HRControlType, string>();
        private readonly GroupBox filesGroup;
        private readonly ListView fileList;
        /// <summary>
        /// The column widths total 450, which fits inside the 464-wide list.
        /// </summary>
        private readonly ColumnHeader nameColumn = new ColumnHeader { Width = 170 };
        private readonly ColumnHeader sizeColumn = new ColumnHeader { Width = 70, TextAlign = HorizontalAlignment.Right };
        private readonly ColumnHeader modifiedColumn = new ColumnHeader { Width = 120 };
        private readonly ColumnHeader statusColumn = new ColumnHeader { Width = 90 };
        private readonly MenuItem removeItem;
        private readonly Button browseButton;
        private readonly Button sendButton;

        public event EventHandler<HomeworkSendEventArgs> SendFiles;

        public HomeworkReturnWindow()
        {
            Panel main = PopupLayout.Init(this, null, 496, 240, out FlowLayoutPanel buttons);
            StartPosition = FormStartPosition.CenterScreen;
            filesGroup = new GroupBox { Bounds = new Rectangle(PopupLayout.Gap, PopupLayout.Gap / 2, 480, 228) };
            // The menu item is created with empty text; SetProperty later fills it with the
            // ContextMenuDeleteText string.
            removeItem = new MenuItem("", (s, e) => removeSelected());
            fileList = new ListView
            {
                Bounds = new Rectangle(PopupLayout.Gap, 20, 464, 200),
                View = View.Details,
                FullRowSelect = true,
                ContextMenu = new ContextMenu(new[] { removeItem })
            };
            fileList.Columns.AddRange(new[] { nameColumn, sizeColumn, modifiedColumn, statusColumn });
            filesGroup.Controls.Add(fileList);
            main.Controls.Add(filesGroup);
            // Send is added before browse, which fixes their order in the button row.
            sendButton = PopupLayout.AddButton(buttons, (s, e) => send());
            browseButton = PopupLayout.AddButton(buttons, (s, e) => browse());
        }

        public void SetProperty(HRControlType type, string text)
        {
            texts[type] = text;
            switch (type)
            {
                case HRControlType.WindowTitleText:
                    Text = text;
                    break;
                case HRControlType.BrowseButtonText:
                    browseButton.Text = text;
                    break;
                case HRControlType.SendButtonText:
                    sendButton.Text = text;
                    break;
                case HRControlType.columnNameText:
                    nameColumn.Text = text;
                    break;
                case HRControlType.columnSizeText:
                    sizeColumn.Text = text;
                    break;
                case HRControlType.columnModifiedText:
                    modifiedColumn.Text = text;
                    break;
                case HRControlType.columnStatusText:
                    statusColumn.Text = text;
                    break;
                case HRControlType.groupBoxText:
                    filesGroup.Text = text;
                    break;
                case HRControlType.ContextMenuDeleteText:
                    removeItem.Text = text;
                    break;
                case HRControlType.StatusUndelivered:
                case HRControlType.StatusSending:
                case HRControlType.StatusDelivered:
                case HRControlType.StatusError:
                    // Status strings appear in the rows, so changing one re-renders every row to
                    // pick up the new text.
                    foreach (ListViewItem item in fileList.Items)
                    {
                        showFile(item);
                    }
                    break;
            }
        }

        public void SetFileStatus(string path, HRControlType status)
        {
            // May be called from a worker thread; the call is re-posted to the UI thread, and the
            // method returns before the row is updated.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string, HRControlType>(SetFileStatus), path, status);
                return;
            }
            // Rows are matched by full path, ignoring case; a path not in the list is ignored.
            ListViewItem item = find(f => string.Equals(f.Path, path, StringComparison.OrdinalIgnoreCase));
            if (item != null)
            {
                ((HomeworkFile)item.Tag).Status = status;
                showFile(item);
            }
        }

        private void browse()
        {
            using (var dialog = new OpenFileDialog { Multiselect = true, CheckFileExists = true })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // Each chosen file goes through addFile separately, so a name clash prompts once
                // per file.
                foreach (string path in dialog.FileNames)
                {
                    addFile(path);
                }
            }
        }

        private void addFile(string path)
        {
            var info = new FileInfo(path);
            // An existing row is matched by file name alone, ignoring case and folder, so
            // C:\a\x.txt and D:\b\X.TXT share one row.
            ListViewItem item = find(f => string.Equals(Path.GetFileName(f.Path), info.Name, StringComparison.OrdinalIgnoreCase));
            if (item == null)
            {
                item = fileList.Items.Add(new ListViewItem(new[] { "", "", "", "" }) { Tag = new HomeworkFile() });
            }
            else
            {
                HRControlType status = ((HomeworkFile)item.Tag).Status;
                // A row that is being sent or is already delivered cannot be replaced; any other
                // status asks the user first and replaces the row only on Yes.
                if (status == HRControlType.StatusDelivered || status == HRControlType.StatusSending)
                {
                    MessageBox.Show(this, text(HRControlType.CannotReplaceText), text(HRControlType.ReplaceMessageBoxTitleText), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                if (MessageBox.Show(this, text(HRControlType.ReplaceMessageBoxText), text(HRControlType.ReplaceMessageBoxTitleText), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }
            }
            // New and replaced rows alike take the new file's data and restart as Undelivered.
            var file = (HomeworkFile)item.Tag;
            file.Path = info.FullName;
            file.Size = info.Length;
            file.Modified = info.LastWriteTime;
            file.Status = HRControlType.StatusUndelivered;
            showFile(item);
        }

        private void send()
        {
            var paths = new List<string>();
            foreach (ListViewItem item in fileList.Items)
            {
                var file = (HomeworkFile)item.Tag;
                // Only Undelivered and Error rows are sent; Sending and Delivered rows are
                // skipped, so pressing Send twice does not hand out the same file twice.
                if (file.Status == HRControlType.StatusUndelivered || file.Status == HRControlType.StatusError)
                {
                    file.Status = HRControlType.StatusSending;
                    showFile(item);
                    paths.Add(file.Path);
                }
            }
            // The event fires only when at least one path was collected and a handler is attached.
            if (paths.Count > 0 && SendFiles != null)
            {
                SendFiles(this, new HomeworkSendEventArgs(paths));
            }
        }

        private void removeSelected()
        {
            bool failed = false;
            // The selection is copied to a list first, because removing items changes
            // SelectedItems while it is being enumerated.
            foreach (ListViewItem item in fileList.SelectedItems.Cast<ListViewItem>().ToList())
            {
                // Rows still Sending are kept, and one warning after the loop covers all of them.
                if (((HomeworkFile)item.Tag).Status == HRControlType.StatusSending)
                {
                    failed = true;
                }
                else
                {
                    fileList.Items.Remove(item);
                }
            }
            if (failed)
            {
                MessageBox.Show(this, text(HRControlType.CouldNotDeleteText), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Returns the first row whose HomeworkFile matches, or null if none does.
        /// </summary>
        private ListViewItem find(Predicate<HomeworkFile> match)
        {
            foreach (ListViewItem item in fileList.Items)
            {
                if (match((HomeworkFile)item.Tag))
                {
                    return item;
                }
            }
            return null;
        }

        private void showFile(ListViewItem item)
        {
            var file = (HomeworkFile)item.Tag;
            item.SubItems[0].Text = Path.GetFileName(file.Path);
            // Size is rounded up to whole kilobytes: 0 bytes shows 0 KB, 1 and 1024 show 1 KB, and
            // 1025 shows 2 KB; N0 adds group separators.
            item.SubItems[1].Text = ((file.Size + 1023) / 1024).ToString("N0") + " KB";
            // The "g" format gives the current culture's short date with short time.
            item.SubItems[2].Text = file.Modified.ToString("g");
            item.SubItems[3].Text = text(file.Status);
        }

        private string text(HRControlType type)
        {
            // A key that was never set yields an empty string, so status cells and message boxes
            // stay blank until SetProperty supplies the text.
            return texts.TryGetValue(type, out string value) ? value : "";
        }
    }
}
