using System.Drawing;
using System.Windows.Forms;

namespace MS.Internal.Mita.Foundation.Utilities
{
    /// <summary>
    /// Settings new highlighters start with.
    /// </summary>
    public class HighlighterProperties
    {
        public static HighlighterProperties Default
        {
            get { return defaultProperties; }
        }

        /// <summary>
        /// The colour of the frame.
        /// </summary>
        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        private Color color = Color.Red;
        private static readonly HighlighterProperties defaultProperties = new HighlighterProperties();
    }

    /// <summary>
    /// A frame drawn around a rectangle of the screen: a borderless topmost window whose region
    /// is only its edges, in BackColor. Use it from the UI thread.
    /// </summary>
    public class Highlighter : Form
    {
        public Highlighter()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            BackColor = HighlighterProperties.Default.Color;
        }

        /// <summary>
        /// Frames the rectangle (screen coordinates) with edges just outside it.
        /// </summary>
        public void SetLocation(Rectangle rectangle)
        {
            Rectangle outer = Rectangle.Inflate(rectangle, Thickness, Thickness);
            Bounds = outer;
            Region region = new Region(new Rectangle(Point.Empty, outer.Size));
            region.Exclude(new Rectangle(Thickness, Thickness, rectangle.Width, rectangle.Height));
            Region = region;
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        private const int Thickness = 3;
    }
}
