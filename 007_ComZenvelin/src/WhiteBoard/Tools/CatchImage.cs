/*
 * Draws a captured bitmap over a half-transparent crimson rectangle, sized to RenderRect and
 * placed on a parent Canvas at RenderRect's top-left corner. The visible area can be narrowed by a
 * clip geometry in the element's local coordinates. Each AddClip cuts a canvas-space shape out of
 * that clip and requests a redraw. OnRender draws only while Dirty is set and clears the flag, so
 * each invalidation with Dirty set produces one full draw.
 */
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Utils;
using Zenvelin.Internal.Ink.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Com.Zenvelin.WhiteBoard.Tools
{
    /// <summary>
    /// 截图的图片
    /// </summary>
    class CatchImage : UIElement
    {
        Parallelogram paralle;
        private BitmapSource image;
        public BitmapSource Image { get => image; set => image = value; }
        /// <summary>
        /// 渲染的矩形范围
        /// </summary>
        public Rect RenderRect
        {
            get => renderRect;
            set
            {
                // Assigning an equal rect does nothing, so the Parallelogram is not rebuilt and
                // the Canvas position is not set again.
                if (RenderRect != value)
                {
                    renderRect = value;
                    paralle = new Parallelogram(renderRect);
                    // The Canvas attached properties place the element. Drawing then uses the
                    // local origin, which is why OnRender and AddClip use only renderRect.Size and
                    // offsets.
                    Canvas.SetTop(this, renderRect.Y);
                    Canvas.SetLeft(this, renderRect.X);
                }
            }
        }
        /// <summary>
        /// 需要更新标志
        /// </summary>
        public bool Dirty { get => dirty; set => dirty = value; }
        /// <summary>
        /// 图片的剪切几何体
        /// </summary>
        public Geometry Geometry { get => renderGeo; set => renderGeo = value; }
        /// <summary>
        /// 平行四边形
        /// </summary>
        public Parallelogram Paralle => paralle;
        /// <summary>
        /// 是否在使用（没有被的Image可以回收掉
        /// </summary>
        public bool IsUsing { get => isUsing; set { isUsing = value; if (IsUsing) renderGeo = null; } }

        bool dirty = true;
        Rect renderRect = Rect.Empty;
        bool isUsing = true;

        public CatchImage() { }
        private Geometry renderGeo;

        protected override void OnRender(DrawingContext drawingContext)
        {
            // A render pass with Dirty false records no drawing.
            if (!Dirty) return;
            Dirty = false;
            base.OnRender(drawingContext);
            // The clip is pushed only when a geometry exists, and the matching Pop below is
            // guarded the same way.
            if (Geometry != null) drawingContext.PushClip(renderGeo);
            drawingContext.DrawRectangle(new SolidColorBrush(Colors.Crimson) { Opacity = 0.5 }, null, new Rect(renderRect.Size));
            drawingContext.DrawImage(image, new Rect(renderRect.Size));
            if (Geometry != null) drawingContext.Pop();
        }
        /// <summary>
        /// 添加一个盖子
        /// </summary>
        /// <param name="clip"></param>
        public void AddClip(Geometry clip)
        {
            // The first clip starts from a rectangle covering the whole element in local space;
            // for example, RenderRect (100,50,200,80) gives (0,0,200,80).
            if (Geometry == null)
                Geometry = new RectangleGeometry(new Rect(RenderRect.Size));
            // Once everything has been cut away, later clips are ignored and no redraw is
            // requested.
            if (Geometry.IsEmpty())
            {
                dirty = false;
                return;
            }
            // The clip is cloned so that setting Transform does not change the caller's geometry.
            Geometry geo = clip.Clone();
            // Shifts canvas coordinates into local space; for example, a clip at (150,60) with
            // RenderRect at (100,50) lands at (50,10).
            geo.Transform = new TranslateTransform(-renderRect.X, -renderRect.Y);
            // Exclude subtracts the clip from the current visible region, so repeated calls
            // accumulate holes.
            Geometry = Geometry.Combine(Geometry, geo, GeometryCombineMode.Exclude, null);
            dirty = true;
            InvalidateVisual();
        }
        private void OnCompositionTargetRendering(object sender, EventArgs e)
        {
            string.Format("OnCompositionTargetRendering CatchImage:" + sender).WriteToConsoleLine();
        }
    }
}
