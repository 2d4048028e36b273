/*
 * Tests two desktop helpers: tray-icon settings saved to a per-user file and read back, and
 * finding an open window by its title.
 */
using System.IO;
using System.Windows.Forms;
using IAStorUtil;
using IAStorUtil.Preferences;
using Xunit;

namespace IAStorIcon.Tests
{
    [Collection("Desktop")]
    public class UtilTests
    {
        [Fact]
        public void TrayIconSettingsAreReadBackAndMissingValuesReadTrue()
        {
            // Deleting the stored file first makes Create start with no saved values, so the
            // assertion checks that missing values read as true.
            File.Delete(Path.Combine(SystemPreferencesBuilder.PathToUserFile, "NAISettings.xml"));
            TrayIconSettings settings = TrayIconSettings.Create();
            Assert.True(settings.ShowError && settings.ShowWarning && settings.ShowInfo && settings.ShowIcon);

            settings.ShowWarning = false;
            settings.ShowIcon = false;
            settings.Write();
            TrayIconSettings read = TrayIconSettings.Create();
            Assert.True(read.ShowError && read.ShowInfo);
            // Only the two flags cleared before Write come back false.
            Assert.False(read.ShowWarning || read.ShowIcon);
        }

        [Fact]
        public void WindowExistsFindsAnOpenWindowByItsExactTitle()
        {
            using (Form form = new Form { Text = "Window check" })
            {
                form.Show();
                // Pumps pending messages so the shown form is processed before the search.
                Application.DoEvents();
                int index = -1;
                Assert.True(WindowsHelpers.WindowExists("Window check", ref index));
                Assert.True(index >= 0);
                // A prefix of the title must not match.
                Assert.False(WindowsHelpers.WindowExists("Window chec", ref index));
            }
        }
    }
}
