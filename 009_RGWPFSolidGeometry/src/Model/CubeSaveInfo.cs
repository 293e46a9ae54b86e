/*
 * Holds a cube's saved state: the shared ISaveInfo properties plus Lines and Pages, each a map
 * from an int key to a brush. The constructor taking an ISaveInfo copies properties by reflection.
 * CloneWithOutID builds on the base clone, which has an empty Id, and adds fresh copies of both
 * maps.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace RG.WPF.SolidGeometry.Model
{
    public class CubeSaveInfo : ISaveInfo
    {
        public Dictionary<int, Brush> Lines { get; set; } = new Dictionary<int, Brush>();
        public Dictionary<int, Brush> Pages { get; set; } = new Dictionary<int, Brush>();
        
        public CubeSaveInfo()
        {
            Type = Constans.GeometryType.Cube;
        }

        public CubeSaveInfo(ISaveInfo save)
        {
            SynchronizationProperties(save, this);
        }

        public override ISaveInfo CloneWithOutID()
        {
            var savemodel = base.CloneWithOutID();
            // Lines and Pages are copied, so the clone does not share them with the source instance.
            return new CubeSaveInfo(savemodel)
            {
                Lines = new Dictionary<int, Brush>(this.Lines),
                Pages =new Dictionary<int, Brush>(this.Pages)
            };
        }
    }
}
