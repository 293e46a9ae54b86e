/*
 * Draws a line shape whose outline comes from a WPF path-markup string, which is stored as
 * "svgdata" together with a list of erasers. UpdateGeometry parses the markup and subtracts the
 * union of all eraser geometries from it. Changing StrGeometry drops the cached Geometry and marks
 * the shape dirty, so the next update and render rebuild it. OnRender draws only while Dirty. It
 * applies the page transform and then the shape transform, and chooses fill, stroke or both from
 * the paint style.
 */
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.Internal.Ink;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Shapes
{
    /// <summary>
    /// 由一段SVG数据定义的形状，线条。
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class StringShape : LineShape
    {
        /// <summary>
        /// SVG数据
        /// </summary>
        [JsonProperty("svgdata")]
        private string strGeometry;

        /// <summary>
        /// 形状类型
        /// </summary>
        public override ShapeType Name => ShapeType.svg;

        /// <summary>
        /// SVG数据
        /// </summary>
        public string StrGeometry
        {
            get => strGeometry;
            set
            {
                // Assigning the same string does nothing, so neither the geometry nor the dirty
                // flag is touched.
                if (strGeometry != value)
                {
                    strGeometry = value;

                    // Clearing Geometry forces a rebuild, and Dirty lets the next OnRender draw
                    // again.
                    Geometry = null;
                    Dirty = true;
                }
            }
        }

        /// <summary>
        /// 橡皮列表
        /// </summary>
        [JsonProperty("erases", NullValueHandling = NullValueHandling.Ignore)]
        private List<EraserShape> erasers = new List<EraserShape>();

        private Geometry eraserGeo = Geometry.Empty;

        public override void UpdateGeometry()
        {
            // An empty or null markup string leaves the current Geometry untouched and skips the
            // base update.
            if (!string.IsNullOrEmpty(StrGeometry))
            {
                // The eraser region is reset on each call, so erasers are not combined in twice.
                eraserGeo = Geometry.Empty;

                if (erasers != null)
                {
                    foreach (var e in erasers)
                    {
                        eraserGeo = Geometry.Combine(eraserGeo, e.GetGemoetry(), GeometryCombineMode.Union, null);
                    }
                }

                // Exclude removes every erased area from the parsed path; Geometry.Parse throws if
                // the markup is malformed.
                Geometry = Geometry.Combine(Geometry.Parse(strGeometry), eraserGeo, GeometryCombineMode.Exclude, null);
                base.UpdateGeometry();
            }
        }

        public override void OnRender(DrawingContext drawingContext)
        {
            // A clean shape draws nothing; Dirty is cleared at the end of a full render.
            if (!Dirty)
            {
                return;
            }

            // Convert.ToInt32 rounds to the nearest integer, so width 3 pushes the half-pixel
            // guidelines while width 2.5 rounds to 2 and does not. The matching Pop at the end
            // uses the same test.
            int lineSize = Convert.ToInt32(AtomAttr.Line.Width);
            if ((lineSize % 2) == 1)
            {
                drawingContext.PushGuidelineSet(new GuidelineSet(new double[] { -0.5, 0.5 }, new double[] { 0.5, -0.5 }));
            }


            // The attributes are cloned so that merging in the parent's attributes leaves this
            // shape's own attributes unchanged.
            AtomAttribute attr = this.AtomAttr.Clone();            

            if (ParentDrawingAttr != null)
            {
                attr = AtomAttribute.OverrideAttribute(ParentDrawingAttr, attr);
            }

            Pen pen = attr.GetPen();
            Transform shapeTransform = attr.GetTransform();
            // A zero pen is widened to 5, and this is also written back into the shape's own
            // attributes, so the change persists.
            if (pen.Thickness == 0)
            {
                pen.Thickness = 5;
                AtomAttr.Line.Width = 5;
            }

            // The page transform is pushed outermost. The shape transform is pushed only when
            // ScaleMatrix.M11 is non-zero, and the pops below repeat that test so that the stack
            // stays balanced.
            drawingContext.PushTransform(PageTransform);
            if (ScaleMatrix.M11 != 0)
            {
                drawingContext.PushTransform(shapeTransform);
            }

            // The style is read from the shape's own attributes, not from the merged ones; any
            // style other than these three draws nothing.
            switch (AtomAttr.Line.PaintStyle)
            {
                case PaintStyle.Fill:
                    {
                        drawingContext.DrawGeometry(pen.Brush, null, Geometry);
                        break;
                    }
                case PaintStyle.Stroke:
                    {
                        // Stroke-only drawing always uses a 1-unit outline, whatever the line
                        // width is.
                        pen.Thickness = 1;
                        drawingContext.DrawGeometry(null, pen, Geometry);
                        break;
                    }
                case PaintStyle.FillAndStroke:
                    {
                        drawingContext.DrawGeometry(pen.Brush, pen, Geometry);
                        break;
                    }
            }

            if (ScaleMatrix.M11 != 0)
            {
                drawingContext.Pop();
            }
            drawingContext.Pop();
            if ((lineSize % 2) == 1)
            {
                drawingContext.Pop();
            }
            // The next render returns early until something marks the shape dirty again.
            Dirty = false;
        }

        public override Shape Clone()
        {
            // The instance is created from the type name and cast to StringShape; the eraser list
            // is new but holds the same eraser objects.
            Shape shape = Shape.TryParse(Name);
            (shape as StringShape).StrGeometry = StrGeometry;
            (shape as StringShape).erasers = erasers == null ? null : new List<EraserShape>(erasers);
            shape.AtomAttr = AtomAttr.Clone();
            shape.Height = Height;
            shape.Width = Width;
            shape.Location = Location;
            return shape;
        }
    }
}
