/*
 * Base record for a saved solid: geometry type, identifier, path, sizes, camera vectors for the
 * normal and unfolded views, a default fill and an animation value. Subclasses extend
 * CloneWithOutID with their own brush maps. They reuse SynchronizationProperties to rebuild
 * themselves from the base clone. ToString turns that clone into JSON.
 */
using Newtonsoft.Json;
using RG.WPF.SolidGeometry.Constans;
using System;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Model
{
    public class ISaveInfo
    {
        public GeometryType Type { get; set; }
        public string Id { get; set; }
        public string Path { get; set; }
        public double XHeight { get; set; }
        public double YHeight { get; set; }
        public double ZHeight { get; set; }

        public double CameraWidth { get; set; }
        public Vector3D UpDirection { get; set; }
        public Vector3D LookDirection { get; set; }
        public Point3D Position { get; set; }
        public double ViewHeight { get; set; }
        public double ViewWidth { get; set; }
        public Brush DefaulFill { get; set; }
        public bool IsUnfold { get; set; }

        public Vector3D UnfoldUpDirection { get; set; }
        public Vector3D UnfoldLookDirection { get; set; }
        public Point3D UnfoldPosition { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public int Animation { get; set; }

        /// 对象同步
        public void SynchronizationProperties(object src, object des)
        {
            // Properties are read from src's runtime type and set on des, so des must expose every
            // one of them. Reference values such as brushes and dictionaries end up shared, not
            // copied.
            var properties = src.GetType().GetProperties();
            foreach (var item in properties)
            {
                item.SetValue(des, item.GetValue(src));
            }
        }

        /// 克隆处理
        public virtual ISaveInfo CloneWithOutID()
        {
            // Every property is carried over except Id, which becomes empty. Vector3D and Point3D
            // are structs and are copied, while DefaulFill stays the same Brush object.
            return new ISaveInfo()
            {
                Type=this.Type,
                Id=string.Empty,
                Path =this.Path,
                Animation=this.Animation,
                CameraWidth=this.CameraWidth,
                DefaulFill = this.DefaulFill,
                Height = this.Height,
                IsUnfold =this.IsUnfold,
                LookDirection=this.LookDirection,
                Position=this.Position,
                ViewHeight=this.ViewHeight,
                ViewWidth=this.ViewWidth,
                UnfoldUpDirection =this.UnfoldUpDirection,
                UnfoldLookDirection =this.UnfoldLookDirection,
                Width=this.Width,
                UnfoldPosition =this.UnfoldPosition,
                UpDirection=this.UpDirection,
                XHeight=this.XHeight,
                YHeight=this.YHeight,
                ZHeight=this.ZHeight
            };
        }

        /// 转成Json字符串
        public override string ToString()
        {
            // CloneWithOutID is virtual, so a subclass's extra maps are serialized too, and the
            // JSON always holds an empty Id.
            var model=CloneWithOutID();
            return JsonConvert.SerializeObject(model);
        }
    }
}
