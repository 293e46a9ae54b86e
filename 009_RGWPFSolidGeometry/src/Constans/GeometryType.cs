/*
 * Names the three solid shapes: cube, cone and cylinder.
 */
using System.Xml.Serialization;

namespace RG.WPF.SolidGeometry.Constans
{
    public enum GeometryType
    {
        Cube,
        Cone,
        Cylinder
    }
}
