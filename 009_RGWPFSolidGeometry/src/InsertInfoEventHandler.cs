/*
 * Handler signature taking a sender and InsertInfoEventArgs with the shape type.
 */
namespace RG.WPF.SolidGeometry
{
    public delegate void InsertInfoEventHandler(object sender, InsertInfoEventArgs e);
}
