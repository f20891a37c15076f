// Stand-in for the sound device wizard: a small settings window; exits 100 when saved, 0 when cancelled or closed.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SoundDeviceWizard
{
    internal static class Program
    {
        private const int Saved = 100;
        private const int Cancelled = 0;

        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Any(a => a.Equals("/autosave", StringComparison.OrdinalIgnoreCase)))
            {
                return Saved;
            }
            if (args.Any(a => a.Equals("/autocancel", StringComparison.OrdinalIgnoreCase)))
            {
                return Cancelled;
            }
            Application.EnableVisualStyles();
            using (Form form = createWindow())
            {
                return form.ShowDialog() == DialogResult.OK ? Saved : Cancelled;
            }
        }

        private static Form createWindow()
        {
            Form form = new Form
            {
                Text = "Sound device settings",
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterScreen,
                MaximizeBox = false,
                MinimizeBox = false,
                ClientSize = new Size(320, 150),
            };
            Label labelPlayback = new Label { Text = "Playback device:", Location = new Point(12, 16), AutoSize = true };
            ComboBox comboPlayback = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(130, 12), Width = 176 };
            comboPlayback.Items.Add("Default playback device");
            comboPlayback.SelectedIndex = 0;
            Label labelRecording = new Label { Text = "Recording device:", Location = new Point(12, 50), AutoSize = true };
            ComboBox comboRecording = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(130, 46), Width = 176 };
            comboRecording.Items.Add("Default recording device");
            comboRecording.SelectedIndex = 0;
            Button buttonSave = new Button { Text = "Save", DialogResult = DialogResult.OK, Location = new Point(144, 110), Width = 75 };
            Button buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(231, 110), Width = 75 };
            form.Controls.AddRange(new Control[] { labelPlayback, comboPlayback, labelRecording, comboRecording, buttonSave, buttonCancel });
            form.AcceptButton = buttonSave;
            form.CancelButton = buttonCancel;
            return form;
        }
    }
}
