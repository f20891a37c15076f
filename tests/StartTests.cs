/*
 * Starts the application through AppHarness.Start and checks the main window: it is visible,
 * titled with the brand name, has its three menu labels, and has non-null cApi and config fields.
 * The form is closed in finally even when a check fails.
 */
using System.Windows.Forms;
using Xunit;

namespace StudentApplication.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartBuildsMainWindowThroughInitChain()
        {
            MainForm form = AppHarness.Start();
            try
            {
                Assert.True(form.Visible);
                Assert.Equal(Brand.Brand.ApplicationName, form.Text);
                Assert.Equal("File", ((Label)AppHarness.Get(form, "fileLabel")).Text);
                Assert.Equal("Tools", ((Label)AppHarness.Get(form, "toolsLabel")).Text);
                Assert.Equal("Help", ((Label)AppHarness.Get(form, "helpLabel")).Text);
                Assert.NotNull(AppHarness.Get(form, "cApi"));
                Assert.NotNull(AppHarness.Get(form, "config"));
            }
            finally
            {
                AppHarness.Close(form);
            }
        }
    }
}
