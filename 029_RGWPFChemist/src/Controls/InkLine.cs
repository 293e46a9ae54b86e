/*
 * Draws one ink stroke as a filled black geometry built from its stylus points. All instances
 * share one static set of drawing attributes, created on first use with width 3. Unless that
 * shared object is changed, every stroke has the same width and the same LineSize.
 */
using ILog = log4net.ILog;
using LogManager = log4net.LogManager;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Ink;
using Com.Zenvelin.Internal;
using Com.Zenvelin.Internal.Ink;
using Com.Zenvelin;

namespace RG.WPF.Chemist.Controls
{
    public class InkLine : FrameworkElement
    {
        public  StylusPointCollection StylusPoints { get; set; }
        public double LineSize { get => DrawingAttributes.Width; }
        private Geometry _geometry;
        /// <summary>
        /// The geometry is built on first read and cached, so changing StylusPoints later does not
        /// rebuild it unless Geometry is set to null. With no points it stays null and is retried
        /// on each read.
        /// </summary>
        public Geometry Geometry { get { if (_geometry == null) UpdateGeometry(); return _geometry; } set => _geometry = value; }
        private static PenDrawingAttributes _drawingAttributes;
        public static PenDrawingAttributes DrawingAttributes
        {
            get
            {
                if (_drawingAttributes == null)
                {
                    _drawingAttributes = new PenDrawingAttributes();
                    _drawingAttributes.Color = Colors.Black;
                    _drawingAttributes.PenType = PenType.Normal;
                    _drawingAttributes.UseQuad = false;
                    _drawingAttributes.Height = 3.0;
                    _drawingAttributes.Width = 3.0;
                }
                return _drawingAttributes;
            }
        }
        protected override void OnRender(DrawingContext dcx)
        {
            // Fill only, with no outline pen, so the drawn width comes entirely from the geometry.
            dcx.DrawGeometry(Brushes.Black, null, this.Geometry);
        }

        void UpdateGeometry()
        {
            Rect rect = new Rect();
            if (this.StylusPoints.Count > 0)
            {
                InkOperation.CreateGeometry(this.StylusPoints, DrawingAttributes, true, out _geometry, out rect);
            }           
        }
    }
}
