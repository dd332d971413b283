// Stand-in for the .NET chart control System.Windows.Forms.DataVisualization.Charting:
// only the members Oven Commander calls, drawn plainly with GDI+.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public class AnnotationCollection : UpdatableCollection
    {
        internal readonly List<Annotation> Items = new List<Annotation>();

        internal AnnotationCollection(Chart chart) : base(chart)
        {
        }

        public void Add(Annotation annotation)
        {
            Items.Add(annotation);
            chart.Repaint();
        }

        public void Clear()
        {
            Items.Clear();
            chart.Repaint();
        }
    }

    public class SmartLabelStyle
    {
        public bool Enabled { get; set; }
        public bool IsOverlappedHidden { get; set; }
        public bool IsMarkerOverlappingAllowed { get; set; }
    }

    /// <summary>Text drawn near the pixel position of its anchor point, in ForeColor.</summary>
    public abstract class Annotation
    {
        protected Annotation()
        {
            Visible = true;
            Text = "";
            SmartLabelStyle = new SmartLabelStyle();
            ForeColor = Color.Black;
            LineColor = Color.Black;
            BackColor = Color.White;
            LineWidth = 1;
            Font = new Font(FontFamily.GenericSansSerif, 8f);
        }

        public bool Visible { get; set; }
        public string Text { get; set; }
        public bool AllowMoving { get; set; }
        public bool IsSizeAlwaysRelative { get; set; }
        public SmartLabelStyle SmartLabelStyle { get; private set; }
        public DataPoint AnchorDataPoint { get; set; }
        public Color ForeColor { get; set; }
        public Color LineColor { get; set; }
        public Color BackColor { get; set; }
        public double Height { get; set; }
        public int LineWidth { get; set; }
        public Font Font { get; set; }

        /// <summary>Sets Height from the font's height.</summary>
        public void ResizeToContent()
        {
            // The chart control's ResizeToContent fits the annotation's size to its text; this
            // stub ignores Text and takes one font line as the height.
            Height = Font.Height;
        }
    }

    public class CalloutAnnotation : Annotation
    {
    }
}
