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
    /// A frame drawn around a rectangle of the screen: four borderless topmost windows, one an
    /// edge, in BackColor (this form is the top edge and shows, hides and colours the others with
    /// it). Use it from the UI thread.
    /// </summary>
    public class Highlighter : Form
    {
        public Highlighter()
        {
            edges = new Form[] { this, new Highlighter(false), new Highlighter(false), new Highlighter(false) };
            for (int i = 0; i < edges.Length; i++)
            {
                edges[i].FormBorderStyle = FormBorderStyle.None;
                edges[i].ShowInTaskbar = false;
                edges[i].StartPosition = FormStartPosition.Manual;
                edges[i].TopMost = true;
                // Mono ignores ShowWithoutActivation but does not activate a disabled form.
                edges[i].Enabled = false;
                edges[i].BackColor = HighlighterProperties.Default.Color;
            }
        }

        private Highlighter(bool edge)
        {
            edges = new Form[] { this };
        }

        /// <summary>
        /// Frames the rectangle (screen coordinates) with edges just outside it.
        /// </summary>
        public void SetLocation(Rectangle rectangle)
        {
            Rectangle o = Rectangle.Inflate(rectangle, Thickness, Thickness);
            edges[0].Bounds = new Rectangle(o.Left, o.Top, o.Width, Thickness);
            edges[1].Bounds = new Rectangle(o.Left, o.Bottom - Thickness, o.Width, Thickness);
            edges[2].Bounds = new Rectangle(o.Left, o.Top, Thickness, o.Height);
            edges[3].Bounds = new Rectangle(o.Right - Thickness, o.Top, Thickness, o.Height);
        }

        protected override void OnVisibleChanged(System.EventArgs e)
        {
            base.OnVisibleChanged(e);
            for (int i = 1; i < edges.Length; i++)
            {
                edges[i].Visible = Visible;
            }
        }

        protected override void OnBackColorChanged(System.EventArgs e)
        {
            base.OnBackColorChanged(e);
            for (int i = 1; i < edges.Length; i++)
            {
                edges[i].BackColor = BackColor;
            }
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        private readonly Form[] edges;
        private const int Thickness = 3;
    }
}
