using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using MS.Internal.Mita.MitaSpy;
using Xunit;

namespace Mita.Tests
{
    [Collection("Spy")]
    public class SpyStartTests
    {
        /// <summary>
        /// Starts the spy as Program.Main does on a desktop holding a window of this process,
        /// reads its menus and permission status once shown, closes it, and finds the settings saved.
        /// </summary>
        [Fact]
        public void SpyStartsShowsItsMenusAndSavesSettingsOnClose()
        {
            List<string> menus = new List<string>();
            SpyHost host = new SpyHost("101 0 PID 0 TestWindow 10 10 300 200 - Test window\n");
            using (host)
            {
                host.Ui(delegate
                {
                    foreach (ToolStripMenuItem item in host.Field<MenuStrip>("menuStrip").Items)
                    {
                        menus.Add(item.Text + ":" + item.DropDownItems.Count);
                    }
                });
                Assert.Equal("Elevated = N/A UIAccess = N/A", host.Ui(() => host.Field<ToolStripStatusLabel>("permissionStatusLabel").Text));
            }

            Assert.Equal(new string[] { "&File:4", "&Options...:4", "&Help:2" }, menus.ToArray());
            Assert.StartsWith(host.Dir, Settings.FileName);
            Assert.Contains("<HighlightEnabled>True</HighlightEnabled>", File.ReadAllText(Settings.FileName));
        }
    }
}
