/*
 * Describes one eraser stroke as a list of sampled points plus an erase width, height and type,
 * serialized by opt-in JSON under lower-case names. GetGemoetry turns the samples into ink
 * geometry the first time it is needed and keeps it. Each point's pressure comes from its own
 * width relative to the shape's width, and the tip is a square of the erase width. Other shape
 * classes hold lists of these erasers.
 */
using Com.Zenvelin.Internal;
using Newtonsoft.Json;
using System.Windows.Ink;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System;

namespace Com.Zenvelin.MateFiles.Shapes
{
    /// <summary>
    /// 橡皮擦的形状 
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EraserShape
    {
        /// <summary>
        /// 橡皮擦的大小
        /// </summary>
        private double eraseWidth;
        /// <summary>
        /// erase height
        /// </summary>
        private double eraseHeight;
        /// <summary>
        /// 橡皮擦擦除的点集合
        /// </summary>
        private List<EraserPoint> points;
        /// <summary>
        /// 擦除方式
        /// </summary>
        private int eraseType;
        /// <summary>
        /// 缓存几何图形
        /// </summary>
        private Geometry gemetryCatch;

        /// <summary>
        /// 橡皮点
        /// </summary>
        [JsonProperty("points")]
        public List<EraserPoint> Points
        {
            get
            {
                return points;
            }

            set
            {
                points = value;
            }
        }

        /// <summary>
        /// 橡皮宽度
        /// </summary>
        [JsonProperty("erasewidth")]
        public double EraseWidth
        {
            get
            {
                return eraseWidth;
            }

            set
            {
                eraseWidth = value;
            }
        }

        /// <summary>
        /// 橡皮高度
        /// </summary>
        [JsonProperty("eraseheight")]
        public double EraseHeight
        {
            get
            {
                return eraseHeight;
            }

            set
            {
                eraseHeight = value;
            }
        }

        /// <summary>
        /// 擦除类型，（0：整条擦除内容，1：笔划擦除）
        /// </summary>
        [JsonProperty("erasetype")]
        public int EraseType
        {
            get
            {
                return eraseType;
            }
            set
            {
                eraseType = value;
            }
        }

        /// <summary>
        /// 橡皮擦构造函数，设置初始值
        /// </summary>
        public EraserShape()
        {

        }

        /// <summary>
        /// 获取橡皮的几何形状
        /// </summary>
        /// <returns>橡皮的几何形状</returns>
        internal Geometry GetGemoetry()
        {
            // The cached geometry is built once and nothing in this class clears it, so later
            // changes through the Points or EraseWidth setters do not alter what is returned after
            // the first successful build.
            if (gemetryCatch == null)
            {
                // 空的图元，不创建
                if (eraseWidth == 0 || points.Count < 1)
                {
                    // The empty result is not cached, so a later call with points or a width set
                    // will still build the geometry. Points must not be null here.
                    return Geometry.Empty;
                }

                // 将橡皮擦构成的墨迹点存储到数组中
                StylusPointCollection inkpoints = new StylusPointCollection();
                // Pressure is the sample width over the erase width, capped at 1: width 5 with
                // erase width 10 gives 0.5, and width 15 gives 1.0.
                for (int i = 0; i < points.Count; i++)
                {
                    //用橡皮宽度转化为笔触的压力值
                    StylusPoint stylusPint = new StylusPoint(points[i].Point.X, points[i].Point.Y, (float)Math.Min(1.0f, points[i].Width / eraseWidth));
                    inkpoints.Add(stylusPint);
                }

                // 用橡皮宽度构建橡皮笔触印记的墨迹
                DrawingAttributes drawAttributes = new DrawingAttributes();
                // Both tip dimensions use the erase width; the erase height is not read when
                // building the geometry.
                drawAttributes.Width = eraseWidth;
                drawAttributes.Height = eraseWidth;
                //由于已使用橡皮宽度，所以橡皮本身压力值忽略，减少计算
                drawAttributes.IgnorePressure = true;


                // The covered bounds come back from InkOperation but are not kept; only the
                // geometry is stored.
                Rect rect = Rect.Empty;
                // 获取这段墨迹的几何形状和墨迹覆盖的范围
                InkOperation.CreateGeometry(inkpoints, drawAttributes, true, out gemetryCatch, out rect);
            }

            // Either the geometry just built or the one cached by an earlier call.
            return gemetryCatch;
        }
    }
}
