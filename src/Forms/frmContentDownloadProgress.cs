/*
 * Borderless download progress window: its write-only properties pass range, position and a
 * "Downloading <name>" caption straight to its progress bar and label.
 */
using System.Windows.Forms;

namespace StudentApplication.Forms
{
	public partial class frmContentDownloadProgress : Form
	{
		public int Max
		{
			set { progressBar1.Maximum = value; }
		}

		public int Min
		{
			set { progressBar1.Minimum = value; }
		}

		public int Value
		{
			set { progressBar1.Value = value; }
		}

		public string Filename
		{
			set { labelProgress.Text = @"Downloading " + value; }
		}

		public frmContentDownloadProgress()
		{
			InitializeComponent();
		}
	}
}
