/*
 * Runs the wrapper class generator's Main in-process and checks the text it prints and the files
 * it writes. Run makes the example folder current and sends Console output to a StringWriter, then
 * restores both, so each test gets the printed text back as a string. The first two tests write
 * into their own GUID-named temp folder, so they never see files from another run. The tests cover
 * a sample application's generated files, IDs that are not valid C# names, and the usage message
 * when -f is missing.
 */
extern alias generator;

using System;
using System.IO;
using Xunit;
using Generator = generator::MS.Internal.Directory.UI.Common.Tool.WrapperClassGenerator.WrapperClassGenerator;

// The generator reads wrapper.config from the current folder and the WinForms tests share one
// display, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mita.Tests
{
    public class GeneratorTests
    {
        /// <summary>
        /// Five levels up from the test binary folder, so it depends on the build output layout;
        /// GetFullPath resolves the '..' parts into an absolute path.
        /// </summary>
        static readonly string Example = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
            "../../../../../003_MSInternalDirectoryUICommonToolW/example"));

        /// <summary>
        /// Both the current folder and Console.Out are process-wide. They are restored in finally
        /// so that a Main that throws does not leave later tests printing into this writer or
        /// running from the example folder.
        /// </summary>
        static string Run(params string[] args)
        {
            string old = Environment.CurrentDirectory;
            StringWriter output = new StringWriter();
            TextWriter oldOut = Console.Out;
            try
            {
                Environment.CurrentDirectory = Example;
                Console.SetOut(output);
                Generator.Main(args);
            }
            finally
            {
                Console.SetOut(oldOut);
                Environment.CurrentDirectory = old;
            }
            return output.ToString();
        }

        [Fact]
        public void GeneratesAppComponentsAndSources()
        {
            string dir = Path.Combine(Path.GetTempPath(), "gen-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The relative "Sample.xml" is found because Run has made the example folder current.
            Run("-f", "Sample.xml", "-output", dir);

            string app = File.ReadAllText(Path.Combine(dir, "SampleApp.cs"));
            Assert.Contains("namespace Sample.TestAutomation", app);
            // The application class builds the top-level component from the application's
            // metadata, passing null for its parent.
            Assert.Contains("m_mainWindow = new MainWindowComponent(m_app, DSControlHelper.GetChild(m_app.AppMetaData, s_MainWindow), null);", app);

            string main = File.ReadAllText(Path.Combine(dir, "MainWindow.cs"));
            Assert.Contains("public class MainWindowComponent : Object, IIdentifiablePage", main);
            // The generated control count for the main window in Sample.xml must be 4; the nested
            // group's count is checked separately below.
            Assert.Contains("s_NoOfControls = 4;", main);
            Assert.Contains("DSControlHelper.GetChild(OptionsPane.MetaData, s_NameEdit), OptionsPane", main);
            Assert.Contains("m_searchGroup = new SearchGroupComponent(", main);
            Assert.Contains("public bool WaitForPage(", main);

            // The nested component counts its own control only and has no page function.
            string search = File.ReadAllText(Path.Combine(dir, "SearchGroup.cs"));
            // Carriage returns are removed so the check holds for either line ending. The newline
            // right after Object shows that no interface follows, unlike the main window's
            // IIdentifiablePage.
            Assert.Contains("public class SearchGroupComponent : Object\n", search.Replace("\r", ""));
            Assert.Contains("s_NoOfControls = 1;", search);

            string sources = File.ReadAllText(Path.Combine(dir, "sources"));
            Assert.Contains("TARGETNAME=SampleTestAutomation", sources);
            // The sources file lists each generated file on a line that continues with a trailing
            // backslash.
            Assert.Contains("SearchGroup.cs \\", sources);
            foreach (string f in Directory.GetFiles(dir))
                Assert.DoesNotContain("%", File.ReadAllText(f));
        }

        [Fact]
        public void IDsThatAreNotCSharpNamesAreConvertedOnceAndKeepTheirKeys()
        {
            string dir = Path.Combine(Path.GetTempPath(), "gen-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string xml = Path.Combine(dir, "Demo.xml");
            // 'Window_#32770_' holds '#' and 'Ok Button' holds a space, and C# identifiers allow
            // neither; 'Cancel' is already a valid name. The Ok control has an empty ChildControls
            // element and Cancel has none, so both forms are read.
            File.WriteAllText(xml, "<Application><Name>Demo</Name><ProcessName>demo</ProcessName><ChildControls>" +
                "<ControlMetaData ID=\"Window_#32770_\"><Component>true</Component>" +
                "<Identifier><ClassName>#32770</ClassName><ControlType>Window</ControlType></Identifier><ChildControls>" +
                "<ControlMetaData ID=\"Ok Button\"><Identifier><AutomationId>1</AutomationId><ControlType>Button</ControlType></Identifier><ChildControls /></ControlMetaData>" +
                "<ControlMetaData ID=\"Cancel\"><Identifier><AutomationId>2</AutomationId><ControlType>Button</ControlType></Identifier></ControlMetaData>" +
                "</ChildControls></ControlMetaData></ChildControls></Application>");
            Run("-f", xml, "-output", dir);

            // Only the window is a component, so exactly one converted file must exist. The '#'
            // becomes '_' and a 'prefix_' with digits is put in front, so 'Window_#32770_' turns
            // into a name such as prefix_<digits>Window__32770_.
            string[] files = Directory.GetFiles(dir, "prefix_*.cs");
            Assert.Single(files);
            string name = Path.GetFileNameWithoutExtension(files[0]);
            Assert.Matches("^prefix_[0-9]+Window__32770_$", name);
            string app = File.ReadAllText(Path.Combine(dir, "DemoApp.cs"));
            // The same converted name is used for the file, the component class and the constant,
            // which shows the ID is converted once and that result is reused.
            Assert.Contains("new " + name + "Component(m_app, DSControlHelper.GetChild(m_app.AppMetaData, s_" + name + ")", app);
            // The string value keeps the original ID, so metadata lookups by key are unchanged and
            // only the C# name differs.
            Assert.Contains("private const string s_" + name + " = \"Window_#32770_\";", app);
            string component = File.ReadAllText(files[0]);
            Assert.Contains("public class " + name + "Component : Object", component);
            // The space in 'Ok Button' becomes '_' in the constant's name, but the value keeps the
            // space; 'Cancel' passes through unchanged.
            Assert.Contains("private const string s_Ok_Button = \"Ok Button\";", component);
            Assert.Contains("private const string s_Cancel = \"Cancel\";", component);
        }

        [Fact]
        public void MissingFileSwitchPrintsUsage()
        {
            // Only -output is given; Main reports the missing -f and prints the usage text instead
            // of generating anything.
            string output = Run("-output", Path.GetTempPath());
            Assert.Contains("Missing required parameter: -f", output);
            Assert.Contains("Usage: $ toolname -f <meta-data-xml-file-name>", output);
        }
    }
}
