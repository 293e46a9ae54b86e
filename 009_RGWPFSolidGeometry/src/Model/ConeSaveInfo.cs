/*
 * Holds a cone's saved state: the shared ISaveInfo properties plus two maps from an int key to a
 * brush. CloneWithOutID takes the base clone, which has an empty Id, and copies its properties
 * through the reflection-based constructor. It then gives the result its own copies of both maps.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace RG.WPF.SolidGeometry.Model
{
    public class ConeSaveInfo : ISaveInfo
    {
        public Dictionary<int, Brush> Annulus { get; set; } = new Dictionary<int, Brush>();
        public Dictionary<int, Brush> Animations { get; set; } = new Dictionary<int, Brush>();
        
        public ConeSaveInfo()
        {
            Type = Constans.GeometryType.Cone;
        }

        public ConeSaveInfo(ISaveInfo saveInfo)
        {
            SynchronizationProperties(saveInfo, this);
        }

        public override ISaveInfo CloneWithOutID()
        {
            var savemodel = base.CloneWithOutID();
            // The dictionaries are copied, so changing the clone's entries leaves the original as it is.
            return new ConeSaveInfo(savemodel)
            {
                Annulus = new Dictionary<int, Brush>(this.Annulus),
                Animations = new Dictionary<int, Brush>(this.Animations)
            };
        }
    }
}
