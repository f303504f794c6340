/*
 * Keeps six user preferences in one lazily loaded Settings object and round-trips them through an
 * XML file with one element per value. Instance calls Load on its first read. After that the
 * properties change only memory, until SaveSettings writes every value to FileName and creates its
 * folder when needed. Load expects exactly the formats that SaveSettings writes. It falls back to
 * the field defaults when the file is absent or any value cannot be read.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace MS.Internal.Mita.MitaSpy
{
    /// <summary>
    /// The user's settings, kept as a small XML file in the user's application-data folder.
    /// </summary>
    public class Settings
    {
        private static Settings instance;

        /// <summary>
        /// These initializers are the defaults for a new user and after a failed load.
        /// </summary>
        private bool highlightEnabled = true;
        private bool identifyUIObj = false;
        private Point windowLocation = new Point(100, 100);
        // Wide enough for the whole toolbar: Mono does not raise the toolbar's ItemClicked for
        // buttons in its overflow.
        private Size windowSize = new Size(860, 550);
        private FormWindowState windowState = FormWindowState.Normal;
        private Color indicationColor = Color.Yellow;

        public static Settings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = Load();
                }
                return instance;
            }
        }

        /// <summary>
        /// The settings file: MitaSpy/Settings.xml under the application-data folder.
        /// </summary>
        public static string FileName
        {
            get
            {
                // Recomputed on each read; Path.Combine supplies the separators.
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MitaSpy"), "Settings.xml");
            }
        }

        public bool HighlightEnabled
        {
            get { return highlightEnabled; }
            set { highlightEnabled = value; }
        }

        public bool IdentifyUIObj
        {
            get { return identifyUIObj; }
            set { identifyUIObj = value; }
        }

        public Point WindowLocation
        {
            get { return windowLocation; }
            set { windowLocation = value; }
        }

        public Size WindowSize
        {
            get { return windowSize; }
            set { windowSize = value; }
        }

        public FormWindowState WindowState
        {
            get { return windowState; }
            set { windowState = value; }
        }

        public Color IndicationColor
        {
            get { return indicationColor; }
            set { indicationColor = value; }
        }

        public void SaveSettings()
        {
            // Creating the folder first lets the first save succeed on a new profile;
            // CreateDirectory does nothing when the folder exists. Errors from this call or from
            // Save are not caught here and reach the caller.
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("Settings");
            document.AppendChild(root);
            // bool.ToString writes True or False, which bool.Parse reads back.
            Add(root, "HighlightEnabled", highlightEnabled.ToString());
            Add(root, "IdentifyUIObj", identifyUIObj.ToString());
            // Saved as "x,y", e.g. the default location as "100,100", which is the form Numbers
            // splits.
            Add(root, "WindowLocation", windowLocation.X + "," + windowLocation.Y);
            Add(root, "WindowSize", windowSize.Width + "," + windowSize.Height);
            // Saved by enum name, e.g. Normal, which Enum.Parse turns back into the value.
            Add(root, "WindowState", windowState.ToString());
            // ToHtml writes a color name or #RRGGBB text, and FromHtml reads either back.
            Add(root, "IndicationColor", ColorTranslator.ToHtml(indicationColor));
            document.Save(FileName);
        }

        private static void Add(XmlElement root, string name, string value)
        {
            // AppendChild returns the new element, so its text is set in the same statement.
            root.AppendChild(root.OwnerDocument.CreateElement(name)).InnerText = value;
        }

        /// <summary>
        /// Reads the file when there is one; a file that cannot be read gives the defaults.
        /// </summary>
        private static Settings Load()
        {
            Settings settings = new Settings();
            // A missing file is not treated as an error: the defaults are returned without
            // tracing.
            if (!File.Exists(FileName))
            {
                return settings;
            }
            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(FileName);
                XmlElement root = document.DocumentElement;
                // A missing element makes the indexer return null, so reading InnerText throws.
                // That and any parse failure land in the catch below.
                settings.highlightEnabled = bool.Parse(root["HighlightEnabled"].InnerText);
                settings.identifyUIObj = bool.Parse(root["IdentifyUIObj"].InnerText);
                int[] location = Numbers(root["WindowLocation"].InnerText);
                settings.windowLocation = new Point(location[0], location[1]);
                int[] size = Numbers(root["WindowSize"].InnerText);
                settings.windowSize = new Size(size[0], size[1]);
                settings.windowState = (FormWindowState)Enum.Parse(typeof(FormWindowState), root["WindowState"].InnerText);
                settings.indicationColor = ColorTranslator.FromHtml(root["IndicationColor"].InnerText);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Settings not read: " + e.Message, "Settings");
                // The object is replaced rather than kept, so a file that fails partway does not
                // leave some values read and the rest default.
                settings = new Settings();
            }
            return settings;
        }

        private static int[] Numbers(string text)
        {
            string[] parts = text.Split(',');
            // Uses only the first two parts: "100,200" gives {100, 200}, "7,8,9" gives {7, 8}, and
            // "5" throws IndexOutOfRangeException, which Load catches.
            return new int[] { int.Parse(parts[0], CultureInfo.InvariantCulture), int.Parse(parts[1], CultureInfo.InvariantCulture) };
        }
    }
}
