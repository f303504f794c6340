using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Mita.Tests
{
    [Collection("Spy")]
    public class SpyStartTests
    {
        /// <summary>
        /// Starts the spy as Program.Main does on a desktop holding a window of this process,
        /// reads its permission status once shown, closes it, and finds the settings saved under
        /// the application-data folder.
        /// </summary>
        [Fact]
        public void SpyStartsAndSavesSettingsOnClose()
        {
            SpyHost host = new SpyHost("101 0 PID 0 TestWindow 10 10 300 200 - Test window\n");
            using (host)
            {
                Assert.Equal("Elevated = N/A UIAccess = N/A", host.Ui(() => host.Field<ToolStripStatusLabel>("permissionStatusLabel").Text));
            }

            Assert.Contains("<HighlightEnabled>True</HighlightEnabled>", File.ReadAllText(Path.Combine(host.Dir, "MitaSpy/Settings.xml")));
        }
    }
}
