using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using MS.Internal.Mita.MitaSpy;
using Xunit;

namespace Mita.Tests
{
    [Collection("Spy")]
    public class SpyStartTests
    {
        /// <summary>
        /// Starts the spy as Program.Main does on a stand-in desktop holding a window of this
        /// process, reads its menus once it is shown, closes it, and finds the settings saved.
        /// </summary>
        [Fact]
        public void SpyStartsShowsItsMenusAndSavesSettingsOnClose()
        {
            string dir = Path.Combine(Path.GetTempPath(), "spystart" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string desktop = Path.Combine(dir, "desktop.txt");
            File.WriteAllText(desktop, "101 0 " + Process.GetCurrentProcess().Id + " 0 TestWindow 10 10 300 200 - Test window\n");
            Environment.SetEnvironmentVariable("MITA_DESKTOP", desktop);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);

            List<string> menus = new List<string>();
            Exception failure = null;
            Thread ui = new Thread(delegate()
            {
                try
                {
                    Application.EnableVisualStyles();
                    MitaSpyForm form = new MitaSpyForm();
                    form.Shown += delegate
                    {
                        foreach (Control control in form.Controls)
                        {
                            MenuStrip menuStrip = control as MenuStrip;
                            if (menuStrip != null)
                            {
                                foreach (ToolStripMenuItem item in menuStrip.Items)
                                {
                                    menus.Add(item.Text + ":" + item.DropDownItems.Count);
                                }
                            }
                        }
                        form.Close();
                    };
                    Application.Run(form);
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(60000), "the spy did not close");
            Assert.Null(failure);

            Assert.Equal(new string[] { "&File:4", "&Options...:4", "&Help:2" }, menus.ToArray());
            Assert.StartsWith(dir, Settings.FileName);
            Assert.Contains("<HighlightEnabled>True</HighlightEnabled>", File.ReadAllText(Settings.FileName));
        }
    }
}
