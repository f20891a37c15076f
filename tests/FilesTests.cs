/*
 * Drives the main window through its file commands (command-line open, the Open and Save As menus,
 * drag and drop, stream addresses, content packages, the ripping tool, player state and bookmarks,
 * the wait pop-up and the My Files folder) and checks what the player and its control show
 * afterwards. Every test runs inside With, which gets the form from Start with the given
 * arguments, runs the body, then closes the form and deletes every folder that Temp made. Menu
 * handlers that open modal windows are invoked through Run, together with timers from Pick, Reply
 * or Answer that find the modal window while the handler waits in it, then fill it in and close
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NCommon;
using PlayerControl;
using StudentApplication.Class;
using StudentApplication.Forms;
using Xunit;
using static StudentApplication.Tests.AppHarness;

namespace StudentApplication.Tests
{
    public class FilesTests
    {
        /// <summary>
        /// Folders made by Temp. The list is static and shared by all tests of the class, and With
        /// empties it after every body so no later test deletes the same folders again.
        /// </summary>
        private static readonly List<string> made = new List<string>();

        private static string Temp(string name)
        {
            // Each call makes a fresh folder, so two files with the same name never clash, and
            // Path.GetDirectoryName of the result gives a private place for extra files.
            string dir = Path.Combine(Path.GetTempPath(), "ft" + Guid.NewGuid().ToString("N"));
            made.Add(dir);
            Directory.CreateDirectory(dir);
            // Wav(3) is expected to last 3000 in the player, as the menu-open check asserts.
            File.WriteAllBytes(Path.Combine(dir, name), Wav(3));
            return Path.Combine(dir, name);
        }

        private static void With(Action<MainForm> body, params string[] args)
        {
            MainForm form = Start(args);
            try { body(form); }
            finally
            {
                Close(form);
                // Runs in finally, so the folders go even when an assertion fails; the true
                // argument removes their contents as well.
                made.ForEach(d => Directory.Delete(d, true));
                made.Clear();
            }
        }

        // Answers the next modal window once it shows: a file dialog or message box (mono) or an own pop-up.
        private static Timer Answer(bool mono, Action<Form> act)
        {
            // A Windows Forms timer ticks on the UI thread, so it still fires inside the modal
            // message loop of the window the handler opened, checking every 50 ms.
            var t = new Timer { Interval = 50 };
            t.Tick += (s, e) =>
            {
                // With mono true, only forms whose type comes from the System.Windows.Forms
                // assembly match; with false, only forms from other assemblies. Of the modal,
                // visible matches, the last one listed is taken.
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible && (x.GetType().Assembly == typeof(Form).Assembly) == mono);
                if (f == null) return;
                // Stopped before acting, so one timer answers exactly one window.
                t.Stop();
                act(f);
            };
            t.Start();
            return t;
        }

        /// <summary>
        /// Depth-first walk over every nested control, because dialog fields and buttons can sit
        /// inside child containers.
        /// </summary>
        private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        private static Timer Pick(string path) => Answer(true, f =>
        {
            // Types the path into the editable file-name combo box and presses whichever of Open
            // or Save exists, so one helper serves both open and save dialogs.
            All(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            All(f).OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
        });

        private static Timer Reply(DialogResult r, string text = null) => Answer(false, f =>
        {
            // Only the first text box found in the depth-first walk is filled.
            if (text != null) All(f).OfType<TextBox>().First().Text = text;
            // Setting DialogResult on a modal form closes it and hands that result back to the
            // waiting handler.
            f.DialogResult = r;
        });

        private static void Run(MainForm f, string handler, params Timer[] answers)
        {
            // Returns once the handler, and any modal window it opened, has finished. The timers
            // are then disposed so one that never found its window cannot answer a later step.
            Call(f, handler, f, EventArgs.Empty);
            foreach (Timer t in answers) t.Dispose();
            Pump();
        }

        /// <summary>
        /// Reads what the player control displays for slot 0; the default property is the file
        /// name.
        /// </summary>
        private static string Shown(MainForm f, PropertyType p = PropertyType.FileName) => ((PlayerUI)Get(f, "playerUI")).GetPropertyString(p, 0);
        private static ConnectivityApi Api(MainForm f) => (ConnectivityApi)Get(f, "cApi");
        private static PlayerEngine.MediaPlayer Player(MainForm f) => Api(f).GetPlayerInterface();
        private static bool Changed(MainForm f) => ((FileStateManager)Get(f, "sM")).FileChanged;
        private static void Press(MainForm f, PropertyType action) => Call(f, "playerUI_EventPlayer", f, new PlayerUIEventArgs(action, 0));

        private static List<IPlayerAnnotation> Annotations(MainForm f, TAnnotationType type)
        {
            List<IPlayerAnnotation> list = null;
            // The list arrives through a callback and is read right after the call, so a callback
            // that has not run yet leaves it null.
            Api(f).GetAnnotationsByType(r => list = (List<IPlayerAnnotation>)r, type);
            return list;
        }

        [Fact]
        public void OpenReachesPlayerFromCommandLineMenuAndDrop()
        {
            // A relative name puts the file in the working folder and passes it as the
            // command-line argument, so the form opens it at start and shows the name as given.
            string name = "cmd" + Guid.NewGuid().ToString("N") + ".wav";
            File.WriteAllBytes(name, Wav(2));
            With(form =>
            {
                Assert.Equal(name + " 2000", Shown(form) + " " + Player(form).Length);
                // Pick answers the open dialog with menu.wav, made by Wav(3), so the expected text
                // is "menu.wav 3000".
                Run(form, "menuItemOpen_Click", Pick(Temp("menu.wav")));
                Assert.Equal("menu.wav 3000", Shown(form) + " " + Player(form).Length);
                // Two files are dropped and only the first, drop.wav, is expected to open.
                var drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { Temp("drop.wav"), name }), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
                Call(form, "MainForm_DragEnter", form, drop);
                // DragEnter has to offer Copy for a file drop or the drop would not be accepted.
                Assert.Equal(DragDropEffects.Copy, drop.Effect);
                Call(form, "MainForm_DragDrop", form, drop);
                Assert.Equal("drop.wav", Shown(form));
                // The missing path leaves its error in the status area and the null is ignored;
                // neither replaces the file already open.
                form.LoadFile("/nowhere/missing.wav");
                form.LoadFile(null);
                Assert.Equal("The file does not exist: /nowhere/missing.wav", ((StatusAreaWindow)Get(form, "StatusAreaWindow1")).ErrorText);
                Assert.Equal("drop.wav", Shown(form));
            }, name);
            File.Delete(name);
        }

        /// <summary>
        /// Even after the /UI argument, the missing file named next on the command line is reported
        /// in the status area.
        /// </summary>
        [Fact]
        public void MissingAbsolutePathOnTheCommandLineIsReported() => With(form =>
            Assert.Equal("The file does not exist: /nowhere/missing.wav", ((StatusAreaWindow)Get(form, "StatusAreaWindow1")).ErrorText), "/UI", "/nowhere/missing.wav");

        [Theory]
        [InlineData("  a.wav ", true, "Stopped")]
        [InlineData("b.TXT", true, "Text to speech")]
        [InlineData("c.stxt", false, "Stopped")]
        public void LoadFileTrimsAndRoutesTextToSpeech(string file, bool tts, string state) => With(form =>
        {
            object ui = Get(form, "uiData");
            // In the third case bit 26 of FeatureSystem is cleared before loading, and the .stxt
            // file is then expected in state Stopped.
            if (!tts) ui.GetType().GetField("FeatureSystem").SetValue(ui, (long)Get(ui, "FeatureSystem") & ~(1L << 26));
            // Keeps the spaces around the real path: "  a.wav " becomes two spaces, the temp
            // folder path ending in a.wav, and a trailing space, so LoadFile has to trim before
            // opening.
            form.LoadFile(file.Replace(file.Trim(), Temp(file.Trim())));
            // The b.TXT case shows that an upper-case extension still leads to the Text to speech
            // state.
            Assert.Equal(file.Trim() + " " + state, Shown(form) + " " + Shown(form, PropertyType.State));
        });

        [Fact]
        public void FileMenuItemsReachTheirWindowsAndThePlayer() => With(form =>
        {
            form.LoadFile(Temp("rec.wav"));
            // Speaking and then stopping records a student track and marks the file as changed.
            Press(form, PropertyType.playerspeak);
            Press(form, PropertyType.playerstop);
            Assert.True(Player(form).HasStudentTrack && Changed(form));
            // Yes confirms the prompt before the student tracks are cleared.
            Run(form, "menuItemClearStudentTracks_Click", Reply(DialogResult.Yes));
            Assert.False(Player(form).HasStudentTrack);
            // Temp("x") yields a fresh folder that With deletes, so saved.wav is cleaned up too.
            string saved = Path.Combine(Path.GetDirectoryName(Temp("x")), "saved.wav");
            Run(form, "menuItemSaveAs_Click", Pick(saved));
            // Offset 24 of a canonical RIFF WAVE header holds the sample rate, expected to be
            // 22050.
            Assert.Equal(22050, BitConverter.ToInt32(File.ReadAllBytes(saved), 24));
            Assert.Equal("saved.wav", Shown(form));
            Assert.False(Changed(form));
            // Saving under a .wma name brings up an extra pop-up, answered OK, after which the new
            // name is shown.
            Run(form, "menuItemSaveAs_Click", Pick(saved + ".wma"), Reply(DialogResult.OK));
            Assert.Equal("saved.wav.wma", Shown(form));
            Press(form, PropertyType.playerspeak);
            // No at the save prompt drops the new recording and leaves the player with an empty
            // file name.
            Run(form, "menuItemNew_Click", Reply(DialogResult.No));
            Assert.Equal("", Player(form).FileName);
            Run(form, "menuItemOpenStream_Click", Reply(DialogResult.OK, "http://127.0.0.1/live.mp3"));
            Assert.Equal("http://127.0.0.1/live.mp3", Player(form).FileName);
            Run(form, "menuItemReturnHomework_Click");
            Assert.Equal("Return homework", ((Form)Get(form, "frmHomeworkReturnWindow")).Text);
            ((DataReader)Get(form, "myDataReader")).Set(DataReader.ReaderDataType.NoExit, "True");
            // With NoExit set to True, Exit is expected only to hide the form.
            Run(form, "menuItemExit_Click");
            Assert.False(form.Visible);
        });

        [Fact]
        public void NewKeepsTheRecordingWhenSaveAsIsCancelled() => With(form =>
        {
            Press(form, PropertyType.playerspeak);
            // Lets the recording run long enough that its length is above zero.
            Pump(60);
            Press(form, PropertyType.playerstop);
            long length = Player(form).Length;
            // Yes to saving opens a save dialog, which is cancelled; New must then keep the
            // recording, its length and the changed flag.
            Run(form, "menuItemNew_Click", Reply(DialogResult.Yes), Answer(true, f => All(f).OfType<Button>().First(b => b.Text == "Cancel").PerformClick()));
            Assert.True(length > 0 && Changed(form));
            Assert.Equal(length, Player(form).Length);
        });

        [Fact]
        public void OpenMmsStreamOpensTheAddressOnOkOnly() => With(form =>
        {
            Run(form, "menuItemOpenMMS_Click", Reply(DialogResult.OK, "mms://127.0.0.1/lesson"));
            Assert.Equal("mms://127.0.0.1/lesson", Player(form).FileName);
            Run(form, "menuItemOpenMMS_Click", Reply(DialogResult.Cancel, "mms://127.0.0.1/other"));
            // The Cancel answer leaves the earlier stream open, displayed by the last part of its
            // address.
            Assert.Equal("lesson", Shown(form));
        });

        [Fact]
        public void ImportContentPackageExtractsAndOpensTheExercise()
        {
            // TMP is pointed at the package's folder so the extracted Exercise folder lands where
            // With deletes it; the old value is put back right after the import.
            string zip = Temp("pack.zip"), tmp = Path.GetDirectoryName(zip), old = Environment.GetEnvironmentVariable("TMP");
            using (var z = new ZipArchive(File.Create(zip), ZipArchiveMode.Create))
            using (var w = new StreamWriter(z.CreateEntry("Exercises.json").Open()))
                w.Write("{\"title\":\"Lesson one\"}");
            Environment.SetEnvironmentVariable("TMP", tmp);
            With(form =>
            {
                Run(form, "menuItemImportContent_Click", Pick(zip));
                Environment.SetEnvironmentVariable("TMP", old);
                // Exactly one Exercise_ folder is expected. It holds the JSON and an images
                // folder, even though the package has no images folder.
                string dir = Directory.GetDirectories(tmp, "Exercise_*").Single();
                Assert.True(File.Exists(Path.Combine(dir, "Exercises.json")) && Directory.Exists(Path.Combine(dir, "images")));
                var window = (Form)Get(form, "frmExercise");
                Assert.True(window is ContentWindow2.DynamicContentForm && window.Visible);
                // The single HTML annotation points into the extracted files under tmp.
                Assert.StartsWith(tmp, Annotations(form, TAnnotationType.HTML).Single().Data);
            });
        }

        [Fact]
        public void TutorExerciseShowsAndStaysClosedOnAPackageWithoutExercises()
        {
            string zip = Temp("bare.zip"), tmp = Path.GetDirectoryName(zip), old = Environment.GetEnvironmentVariable("TMP");
            // Exercises.json is placed loose in the folder rather than in the package, so the
            // ExerciseFile notification can show the window from that folder.
            File.WriteAllText(Path.Combine(tmp, "Exercises.json"), "{\"title\":\"Lesson one\"}");
            using (var z = new ZipArchive(File.Create(zip), ZipArchiveMode.Create))
                z.CreateEntry("readme.txt");
            Environment.SetEnvironmentVariable("TMP", tmp);
            With(form =>
            {
                Call(form, "apiCB_CallbackConnection", form, new UserInterfaceNotifyEventArgs(UserInterfaceEvent.ExerciseFile, tmp));
                var window = (Form)Get(form, "frmExercise");
                Assert.True(window.Visible);
                window.Close();
                Run(form, "menuItemImportContent_Click", Pick(zip));
                Environment.SetEnvironmentVariable("TMP", old);
                // The package holds no Exercises.json, so the closed window is not recreated: the
                // field still holds the disposed form, yet an HTML annotation under tmp is still
                // added.
                Assert.True(window.IsDisposed && Get(form, "frmExercise") == window);
                Assert.StartsWith(tmp, Annotations(form, TAnnotationType.HTML).Single().Data);
            });
        }

        [Fact]
        public void RippingToolStartsOrReportsItsAbsence()
        {
            // The test host's base folder has no final slash: the tool goes where the program looks.
            string dir = AppDomain.CurrentDomain.BaseDirectory, tool = dir + "ExtractionTool.exe", box = null;
            bool copy = !File.Exists(tool);
            // Copied only when missing under the concatenated name, and deleted again afterwards.
            if (copy) File.Copy(Path.Combine(dir, "ExtractionTool.exe"), tool);
            With(form =>
            {
                Run(form, "menuItemRippingTool_Click", Answer(true, f => { box = f.Text; f.Close(); }));
                // While the tool is present, no message box appears.
                Assert.Null(box);
                // Moving the tool away makes the next click report its absence in a box titled
                // Error; the tool is moved back before that assertion.
                File.Move(tool, tool + ".away");
                Run(form, "menuItemRippingTool_Click", Answer(true, f => { box = f.Text; f.Close(); }));
                File.Move(tool + ".away", tool);
                if (copy) File.Delete(tool);
                Assert.Equal("Error", box);
            });
        }

        [Fact]
        public void PlayerStateAndBookmarksShowInThePlayerControl() => With(form =>
        {
            form.LoadFile(Temp("play.wav"));
            Press(form, PropertyType.playerplay);
            Assert.Equal("Playing", Shown(form, PropertyType.State));
            // playerStop takes a private nested enum, so its value 0 has to be built by
            // reflection.
            Call(form, "playerStop", Enum.ToObject(typeof(MainForm).GetNestedType("playerActionType", BindingFlags.NonPublic), 0));
            Pump();
            Assert.Equal("Stopped", Shown(form, PropertyType.State));
            Call(form, "playerSetPosition", 1200L);
            Press(form, PropertyType.Bookmark);
            // OK with "intro" in the name pop-up closes it and stores a bookmark at the position
            // set just before, 1200.
            Call(form, "BookmarkNameWindowControl_EventButton", Get(form, "BookmarkNameWindowControl"), new PopupButtonEventArgs(PopupButton.Ok, "intro"));
            Pump();
            Assert.Null(Get(form, "BookmarkNameWindowControl"));
            Assert.Equal("intro", Shown(form, PropertyType.Bookmark));
            IPlayerAnnotation mark = Annotations(form, TAnnotationType.Bookmark).Single();
            Assert.Equal("intro 1200", mark.Data + " " + mark.Position);
            // A player callback for Recording at 500 of 4000 is expected to show directly in the
            // control.
            Call(form, "cApi_ConnectivityEventsPlayer", form, new PlayerCallbackEventArgs(PlayerEngine.PlayerState.Recording, 500, 4000));
            Assert.Equal("Recording 500 4000", Shown(form, PropertyType.State) + " " + Shown(form, PropertyType.Position) + " " + Shown(form, PropertyType.Length));
        });

        [Fact]
        public void WaitPopupShowsOpeningWhileAFileOpens() => With(form =>
        {
            var popup = (Form)Get(form, "frmWaitPopup");
            string shown = null;
            // The ?? keeps only the first visibility change, when the pop-up appears, recording
            // its label and whether another open was allowed at that moment.
            popup.VisibleChanged += (s, e) => shown = shown ?? ((Label)Get(popup, "mainLabel")).Text + " " + form.CanOpenFile;
            form.LoadFile(Temp("open.wav"));
            Pump();
            Assert.Equal("Opening... False", shown);
            Assert.True(!popup.Visible && form.CanOpenFile);
        });

        [Fact]
        public void MyFilesWatcherForgetsTheDeletedOpenFile() => With(form =>
        {
            string file = Path.Combine((string)Call(form, "readMyFilesDirectorySetting"), "mine.wav");
            File.WriteAllBytes(file, Wav(1));
            form.LoadFile(file);
            Assert.Equal(file, Get(form, "currentFileName"));
            File.Delete(file);
            // The deletion is noticed asynchronously, so the loop pumps up to 200 times until the
            // name is cleared.
            for (int i = 0; i < 200 && Get(form, "currentFileName") != null; i++) Pump(5);
            Assert.Null(Get(form, "currentFileName"));
        });

        [Theory]
        [InlineData("/plain", "/plain_P", false)]
        [InlineData("/has_P", "/has_P", false)]
        [InlineData("\\\\\\a\\\\\\\\b", "\\a\\b_P", false)]
        [InlineData("\\\\unc\\\\x", "\\\\unc\\\\x_P", true)]
        public void MyFilesDirectoryAddsPostfixOnceAndFoldsDoubleBackslashes(string stored, string expected, bool unc) => With(form =>
        {
            // In the unc case the root's slashes become backslashes, so the whole stored setting
            // starts with a backslash.
            string root = Path.GetDirectoryName(Temp("x")), prefix = unc ? root.Replace('/', '\\') : root;
            object ui = Get(form, "uiData");
            ui.GetType().GetField("Postfix").SetValue(ui, "P");
            ((DataReader)Get(form, "myDataReader")).Set(DataReader.ReaderDataType.MyFilesDirectory, prefix + stored);
            // Expected results: "/plain" gains "_P"; "/has_P" already ends in it and is kept; runs
            // of three or four backslashes between names fold to one; in the unc case the doubled
            // backslashes stay.
            string dir = (string)Call(form, "readMyFilesDirectorySetting");
            Assert.Equal(prefix + expected, dir);
            // Backslashes are turned into slashes for the check, so the created folder is found
            // where '/' separates folders.
            Assert.True(Directory.Exists(dir.Replace('\\', '/')));
        });
    }
}
