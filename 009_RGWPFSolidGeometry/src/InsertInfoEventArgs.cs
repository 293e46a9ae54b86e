using RG.WPF.SolidGeometry.Constans;
using System;
using System.Windows;

namespace RG.WPF.SolidGeometry
{
    /// <summary>
    /// Carries the GeometryType chosen for insertion and, when raised by GeometryWindow, the saved JSON (Info).
    /// </summary>
    public class InsertInfoEventArgs : RoutedEventArgs
    {
        public GeometryType GeometryType => Type;

        public GeometryType Type { get; set; }

        /// <summary>
        /// 保存信息（Json，含缩略图路径Path）
        /// </summary>
        public string Info { get; set; }

        public InsertInfoEventArgs(GeometryType type)
        {
            this.Type = type;
        }

        public InsertInfoEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }
    }
}
