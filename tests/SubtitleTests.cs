/*
 * Checks the subtitle editor and the instruction editor and viewer that the main window opens from
 * its menus. Each test starts the form, loads a generated WAV, seeds annotations through the
 * connectivity API and reads them back as strings. Private handlers and fields are reached through
 * AppHarness.Call and Get, and click passes a null sender. Each test ends in close, run from
 * finally, which closes the form, disposes every window left open and deletes the temp folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NCommon;
using PlayerControl;
using PlayerEngine;
using StudentApplication.Class;
using StudentApplication.Forms;
using Xunit;

namespace StudentApplication.Tests
{
    public class SubtitleTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder, which
        /// close removes.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "subtitletests_" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// Counts OnAnnotationsUpdated events; openSubtitles attaches the handler only after the
        /// file and the seed annotations are in place, so they are not counted.
        /// </summary>
        private int updates;

        private string wav(string name)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, AppHarness.Wav(2));
            return path;
        }

        private string textFile(string text)
        {
            // Plain text under an .rtf name; the editor and viewer are expected to show it
            // unchanged.
            string path = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".rtf");
            File.WriteAllText(path, text);
            return path;
        }

        private void close(MainForm form)
        {
            AppHarness.Close(form);
            // ToList copies the collection first, because disposing forms changes
            // Application.OpenForms while it is being enumerated.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                f.Dispose();
            Directory.Delete(dir, true);
        }

        private static void click(MainForm form, string handler) => AppHarness.Call(form, handler, null, EventArgs.Empty);

        private static ConnectivityApi api(MainForm form) => (ConnectivityApi)AppHarness.Get(form, "cApi");

        private static List<string> annotations(MainForm form)
        {
            List<IPlayerAnnotation> list = null;
            // Asks for every annotation type. The list is read right after the call, so this
            // depends on the callback having run by then; otherwise Select throws on the null
            // list.
            api(form).GetAnnotationsByType(r => list = (List<IPlayerAnnotation>)r, (TAnnotationType[])Enum.GetValues(typeof(TAnnotationType)));
            // Each entry is the annotation's own text plus " closable" when that flag is set, for
            // example "Text 0+0: keep closable".
            return list.Select(a => a + (a.Closable ? " closable" : "")).ToList();
        }

        /// <summary>
        /// Reads the command state kept by the player control; a key that is not present throws.
        /// </summary>
        private static object command(MainForm form, CommandType c) => ((Dictionary<CommandType, object>)AppHarness.Get(AppHarness.Get(form, "playerUI"), "commands"))[c];

        private static bool changed(MainForm form) => (bool)AppHarness.Get(AppHarness.Get(form, "sM"), "FileChanged");

        private static DataGridView grid(Subtitle.Client client) => (DataGridView)AppHarness.Get(client, "grid");

        private static Form waitPopup(MainForm form) => (Form)AppHarness.Get(form, "frmWaitPopup");

        /// <summary>Opens a WAV holding a marker, a reading aid and instructions, then Tools > Add Subtitles.</summary>
        private Subtitle.Client openSubtitles(MainForm form)
        {
            form.LoadFile(wav("lesson.wav"));
            // Seeds a marker at 100, a reading aid at 200 lasting 300, and a text annotation;
            // later checks expect each of these either to survive or to vanish.
            api(form).AddAnnotations(null, new List<IPlayerAnnotation> { new PlayerAnnotation(TAnnotationType.Marker, 100, 0, "m"),
                new PlayerAnnotation(TAnnotationType.ReadingAid, 200, 300, "aid"), new PlayerAnnotation(TAnnotationType.Text, 0, 0, "keep") });
            form.OnAnnotationsUpdated += () => updates++;
            click(form, "menuItemSubtitles_Click");
            return (Subtitle.Client)AppHarness.Get(form, "SubtitleClient");
        }

        [Fact]
        public void AddSubtitlesFollowsMainWindowPlaysAndReplacesSubtitleAnnotations()
        {
            MainForm form = AppHarness.Start();
            try
            {
                Subtitle.Client client = openSubtitles(form);
                Form view = client.View;
                Assert.True(view.Visible);
                // The subtitle window is expected flush against the main window's right edge, at
                // its top.
                Assert.Equal(new Point(form.Right, form.Top), view.Location);
                // The reading aid appears as the first grid row, with its text in column 2.
                Assert.Equal("aid", grid(client).Rows[0].Cells[2].Value);
                Assert.Equal(true, command(form, CommandType.Subtitle));
                form.Location = new Point(40, 50);
                form.Width += 30;
                // Moving and widening the main window moves the view along with it: the new X is
                // the new Right and Y is 50.
                Assert.Equal(new Point(form.Right, 50), view.Location);
                view.WindowState = FormWindowState.Minimized;
                // A second menu click reuses the same client and restores the minimised view
                // instead of opening another.
                click(form, "menuItemSubtitles_Click");
                Assert.Same(client, AppHarness.Get(form, "SubtitleClient"));
                Assert.Equal(FormWindowState.Normal, view.WindowState);

                MediaPlayer player = api(form).GetPlayerInterface();
                form.PlayerPlay(1000);
                Assert.Equal(PlayerState.Playing, player.State);
                Assert.True(player.Position >= 1000);
                form.PlayerStop();
                Assert.Equal(PlayerState.Stopped, player.State);

                // The columns are start, length and text, which the saved annotation shows as
                // "Subtitle 1000+500: Hello".
                grid(client).Rows.Add("1000", "500", "Hello");
                client.Save();
                Assert.True(changed(form));
                // Saving with changes raises OnAnnotationsUpdated exactly once and marks the file
                // as changed.
                Assert.Equal(1, updates);
                // The wait pop-up carried the loading label and is hidden again once Save ends.
                Assert.Equal("Loading subtitles...", waitPopup(form).Controls[0].Text);
                Assert.False(waitPopup(form).Visible);
                // After saving, the marker is gone, the text and reading aid stay, and the new
                // subtitle is added.
                Assert.Equal(new[] { "Text 0+0: keep", "ReadingAid 200+300: aid", "Subtitle 1000+500: Hello" }, annotations(form));

                view.Close();
                // Closing the view switches the Subtitle command off again.
                Assert.Equal(false, command(form, CommandType.Subtitle));
            }
            finally
            {
                close(form);
            }
        }

        [Fact]
        public void UnchangedSubtitlesChangeNothing()
        {
            MainForm form = AppHarness.Start();
            try
            {
                Subtitle.Client client = openSubtitles(form);
                List<string> before = annotations(form);
                // Saving the grid as it was opened must not mark the file, raise an update or
                // touch any annotation, the marker included.
                client.Save();
                Assert.False(changed(form));
                Assert.Equal(0, updates);
                Assert.Equal(before, annotations(form));
            }
            finally
            {
                close(form);
            }
        }

        [Fact]
        public void EmptySubtitleListStillReportsUpdatedAndClosesWaitPopup()
        {
            MainForm form = AppHarness.Start();
            try
            {
                Subtitle.Client client = openSubtitles(form);
                // Removing the only row, the reading aid, empties the grid; Save still counts this
                // as a change.
                grid(client).Rows.RemoveAt(0);
                client.Save();
                Assert.True(changed(form));
                Assert.Equal(1, updates);
                Assert.False(waitPopup(form).Visible);
                // Only the text annotation is left: the marker and the reading aid both go.
                Assert.Equal(new[] { "Text 0+0: keep" }, annotations(form));
            }
            finally
            {
                close(form);
            }
        }

        [Fact]
        public void AddInstructionsLoadsStoredTextAndSaveReplacesTextAnnotation()
        {
            MainForm form = AppHarness.Start();
            try
            {
                form.LoadFile(wav("lesson.wav"));
                // Adds a non-closable text annotation from the .rtf file, which the editor must
                // then load.
                api(form).AddTextAnnotation(null, textFile("old"), false);
                ((DataReader)AppHarness.Get(form, "myDataReader")).Set(DataReader.ReaderDataType.Culture, "ar");
                // The culture is set to "ar" before opening, so the editor is expected to open
                // right to left.
                click(form, "menuItemInstructions_Click");
                var editorWindow = (Instructions)AppHarness.Get(form, "frmInstructions");
                var editor = (RichTextBox)AppHarness.Get(editorWindow, "editor");
                Assert.Equal("old", editor.Text);
                Assert.False(((CheckBox)AppHarness.Get(editorWindow, "closableCheck")).Checked);
                Assert.Equal(RightToLeft.Yes, editorWindow.RightToLeft);
                Assert.Equal(true, command(form, CommandType.Instruction));
                Assert.Equal(true, command(form, CommandType.instructionsWindowShow));

                // Playback started here is expected to be stopped by saving.
                form.PlayerPlay(0);
                editor.Text = "new";
                ((CheckBox)AppHarness.Get(editorWindow, "closableCheck")).Checked = true;
                ((Panel)editorWindow.Controls[2]).Controls.OfType<Button>().Single().PerformClick();
                // The panel's button saves and closes the editor: the form's field is cleared and
                // the window is disposed.
                Assert.Null(AppHarness.Get(form, "frmInstructions"));
                Assert.True(editorWindow.IsDisposed);
                string saved = annotations(form).Single();
                // The saved text is RTF from the editor, carrying the new words and the closable
                // flag.
                Assert.StartsWith("Text 0+0: {\\rtf", saved);
                Assert.Contains("new", saved);
                Assert.EndsWith(" closable", saved);
                Assert.True(changed(form));
                Assert.Equal(PlayerState.Stopped, api(form).GetPlayerInterface().State);

                // Closing a reopened editor without saving switches instructionsWindowShow off.
                click(form, "menuItemInstructions_Click");
                ((Form)AppHarness.Get(form, "frmInstructions")).Close();
                Assert.Equal(false, command(form, CommandType.instructionsWindowShow));
            }
            finally
            {
                close(form);
            }
        }

        [Fact]
        public void SavedInstructionsShowReadOnlyOnOpenAndFollowCulture()
        {
            MainForm form = AppHarness.Start();
            try
            {
                string first = wav("first.wav"), second = wav("second.wav");
                // Two files are saved, the first with a non-closable instruction and the second
                // with a closable one.
                foreach (var (file, text, closable) in new[] { (first, "first", false), (second, "second", true) })
                {
                    form.LoadFile(file);
                    api(form).AddTextAnnotation(null, textFile(text), closable);
                    click(form, "menuItemSave_Click");
                }
                // Reopening the first file shows the read-only viewer at the main window's right
                // edge, at its top.
                form.LoadFile(first);
                var viewer = (InstructionsShow)AppHarness.Get(form, "frmInstructionsShow");
                var box = (RichTextBox)AppHarness.Get(viewer, "viewer");
                Assert.True(viewer.Visible);
                Assert.Equal(new Point(form.Right, form.Top), viewer.Location);
                Assert.True(box.ReadOnly);
                Assert.Equal("first", box.Text);
                viewer.Close();
                // The first instruction is not closable, so Close leaves the viewer visible.
                Assert.True(viewer.Visible);

                form.LoadFile(second);
                // Opening the second file reuses the same viewer and only swaps its text.
                Assert.Same(viewer, AppHarness.Get(form, "frmInstructionsShow"));
                Assert.Equal("second", box.Text);

                click(form, "menuItemSubtitles_Click");
                click(form, "menuItemInstructions_Click");
                // With the viewer, the editor and the subtitle view all open, switching the
                // culture to "ar" turns each of them right to left.
                AppHarness.Call(form, "UpdateCultures", "ar");
                Assert.Equal(RightToLeft.Yes, viewer.RightToLeft);
                Assert.Equal(RightToLeft.Yes, ((Form)AppHarness.Get(form, "frmInstructions")).RightToLeft);
                Assert.Equal(RightToLeft.Yes, ((Subtitle.Client)AppHarness.Get(form, "SubtitleClient")).View.RightToLeft);
                // The second instruction is closable, so Close now disposes the viewer.
                viewer.Close();
                Assert.True(viewer.IsDisposed);
            }
            finally
            {
                close(form);
            }
        }
    }
}
