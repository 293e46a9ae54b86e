using RG.WPF.SolidGeometry.Constans;
using System;

namespace RG.WPF.SolidGeometry
{
    /// <summary>
    /// Carries the GeometryType chosen for insertion; it is read-only once constructed.
    /// </summary>
    public class InsertInfoEventArgs : EventArgs
    {
        public GeometryType GeometryType { get; }
       
        public InsertInfoEventArgs(GeometryType type)
        {
            this.GeometryType = type;
        }
    }
}
