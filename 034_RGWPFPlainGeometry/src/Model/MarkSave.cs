/*
 * Holds the saveable description of one plane shape (type, id, vertex collection, stroke colour
 * string, style flag, per-angle visibility flags and angle list) and makes independent copies of
 * it. Clone copies the scalar fields, builds fresh lists and clones the PointCollection, so
 * editing the copy leaves the source unchanged. The pie subclass repeats this and adds its sweep
 * angle. ToString goes through CloneWithOutID, which calls the virtual Clone, so a pie is
 * serialized as a PieSaveInfo with Angle kept, Id blanked and RotateCenter at its NaN default.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;

namespace RG.WPF.PlainGeometry.Model
{
    /// <summary>
    /// 基础数据
    /// </summary>
    public class BasePlainSaveInfo
    {
        public PlainGeometryType Type { set; get; }

        public string Id { set; get; }

        public PointCollection Points { set; get; }

        /// <summary>
        /// 旋转角作为中心点
        /// </summary>
        public Point RotateCenter { set; get; } = new Point(Double.NaN, Double.NaN);

        /// <summary>
        /// 线条颜色
        /// </summary>
        public string LineBrush { set; get; }
        /// <summary>
        /// 线条样式
        /// </summary>
        public bool LineStyle { set; get; }
        /// <summary>
        /// 角可见性序列
        /// </summary>
        public List<bool> AngleVisibles { set; get; }

        /// <summary>
        /// 圆/扇形 的角
        /// </summary>
        public List<double> Angles { set; get; }

        /// <summary>
        /// 旋转顶点改变
        /// </summary>
        public bool IsRotatePointChanged { set; get; }

        /// <summary>
        /// Points must be non-null here, since it is cloned without a check. RotateCenter and
        /// IsRotatePointChanged are not copied, so the copy has RotateCenter = (NaN, NaN) and
        /// IsRotatePointChanged = false. A null AngleVisibles or Angles stays null in the copy
        /// instead of becoming an empty list.
        /// </summary>
        public virtual BasePlainSaveInfo Clone()
        {
            BasePlainSaveInfo result = new BasePlainSaveInfo()
            {
                Type = Type,
                Id = Id,
                Points = Points.Clone(),
                LineBrush = LineBrush,
                LineStyle = LineStyle,
            };
            if (AngleVisibles != null)
            {
                result.AngleVisibles = new List<bool>();
                AngleVisibles.ForEach(b =>
                {
                    result.AngleVisibles.Add(b);
                });
            }
            if (Angles != null)
            {
                result.Angles = new List<double>();
                Angles.ForEach((b) =>
                {
                    result.Angles.Add(b);
                });
            }

            return result;
        }
        /// <summary>
        /// Clone is virtual, so a PieSaveInfo comes back as a PieSaveInfo with its Angle. Only Id
        /// changes, to an empty string.
        /// </summary>
        public virtual BasePlainSaveInfo CloneWithOutID()
        {
            BasePlainSaveInfo result = this.Clone();
            result.Id = string.Empty;
            return result;
        }

        /// <summary>
        /// Serializes the id-less copy as JSON, so two shapes that differ only in Id give the same
        /// string.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(CloneWithOutID());
        }
    }

    /// <summary>
    /// 圆扇形
    /// </summary>
    public class PieSaveInfo : BasePlainSaveInfo
    {
        /// <summary>
        /// 扇形角
        /// </summary>
        public double Angle { set; get; } = -1;

        /// <summary>
        /// Like the base Clone, also copying Angle. RotateCenter and IsRotatePointChanged are not
        /// copied.
        /// </summary>
        public override BasePlainSaveInfo Clone()
        {
            // Mirrors the base Clone field by field. A field later added to the base must also be
            // copied here, or pie copies will lose it.
            PieSaveInfo clone = new PieSaveInfo()
            {
                Type = Type,
                Id = Id,
                Points = Points.Clone(),
                LineBrush = LineBrush,
                LineStyle = LineStyle,
                Angle = Angle
            };
            if (AngleVisibles != null)
            {
                clone.AngleVisibles = new List<bool>();
                AngleVisibles.ForEach(b =>
                {
                    clone.AngleVisibles.Add(b);
                });
            }
            if (Angles != null)
            {
                clone.Angles = new List<double>();
                Angles.ForEach((b) =>
                {
                    clone.Angles.Add(b);
                });
            }

            return clone;
        }
    }
}
