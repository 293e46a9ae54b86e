/*
 * Holds a cylinder's saved state, laid out like the cone's: the shared ISaveInfo properties plus
 * Annulus and Animations, maps from an int key to a brush. CloneWithOutID passes the base clone,
 * whose Id is empty, through the reflection-based constructor. It then attaches separate copies of
 * both maps.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace RG.WPF.SolidGeometry.Model
{
    public class CylinderSaveInfo : ISaveInfo
    {
        public Dictionary<int, Brush> Annulus { get; set; } = new Dictionary<int, Brush>();
        public Dictionary<int, Brush> Animations { get; set; } = new Dictionary<int, Brush>();
        
        public CylinderSaveInfo()
        {
            Type = Constans.GeometryType.Cylinder;
        }

        public CylinderSaveInfo(ISaveInfo save)
        {
            SynchronizationProperties(save, this);
        }

        public override ISaveInfo CloneWithOutID()
        {
            var savemodel = base.CloneWithOutID();
            // Annulus and Animations are copied, so the clone does not share them with the source instance.
            return new CylinderSaveInfo(savemodel) { 
                Annulus = new Dictionary<int, Brush>(this.Annulus),
                Animations = new Dictionary<int, Brush>(this.Animations)
            };
        }
    }
}
