using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace RG.WPF.SolidGeometry.Model
{
    /// <summary>
    /// Save model for a cube. Brushes are stored per index for Lines and Pages.
    /// </summary>
    public class CubeSaveInfo : ISaveInfo
    {
        public Dictionary<int, Brush> Lines { get; set; } = new Dictionary<int, Brush>();
        public Dictionary<int, Brush> Pages { get; set; } = new Dictionary<int, Brush>();
        
        public CubeSaveInfo()
        {
            Type = Constans.GeometryType.Cube;
        }

        /// <summary>
        /// Reflection copy of all public properties of save.
        /// </summary>
        public CubeSaveInfo(ISaveInfo save)
        {
            SynchronizationProperties(save, this);
        }

        public override ISaveInfo CloneWithOutID()
        {
            var savemodel = base.CloneWithOutID();
            // Lines and Pages are shared by reference with the source instance.
            return new CubeSaveInfo(savemodel)
            {
                Lines = this.Lines,
                Pages =this.Pages
            };
        }
    }
}
