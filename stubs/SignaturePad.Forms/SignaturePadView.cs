// Stand-in for SignaturePad.Forms' SignaturePadView, written from the app's pages: a view that
// holds the strokes drawn on it, each a list of points.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public class SignaturePadView : ContentView
    {
        private List<IEnumerable<Point>> m_lstStrokes = new List<IEnumerable<Point>>();

        public string CaptionText { get; set; }
        public Color CaptionTextColor { get; set; }
        public double CaptionFontSize { get; set; }
        public string PromptText { get; set; }
        public Color SignatureLineColor { get; set; }
        public float StrokeWidth { get; set; }
        public Color StrokeColor { get; set; }

        /// <summary>
        /// The strokes drawn, in order; setting it replaces the drawing.
        /// </summary>
        public IEnumerable<IEnumerable<Point>> Strokes
        {
            get { return m_lstStrokes; }
            set { m_lstStrokes = value.Select(s => (IEnumerable<Point>)s.ToList()).ToList(); }
        }

        /// <summary>
        /// Every point of every stroke, in drawing order.
        /// </summary>
        public IEnumerable<Point> Points
        {
            get { return m_lstStrokes.SelectMany(s => s); }
        }
    }
}
