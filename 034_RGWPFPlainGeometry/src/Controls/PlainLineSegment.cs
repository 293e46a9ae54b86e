namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// Edge of a linear shape from one vertex to the next; the snapping tests read its ends.
    /// </summary>
    public class PlainLineSegment
    {
        public PlainLineSegment(IPlainGeometryDataTool geometry, PlainPoint bgnPlainPoint, PlainPoint endPlainPoint)
        {
            GeometryDataTool = geometry;
            BgnPlainPoint = bgnPlainPoint;
            EndPlainPoint = endPlainPoint;
        }

        public IPlainGeometryDataTool GeometryDataTool { get; }

        public PlainPoint BgnPlainPoint { get; }

        public PlainPoint EndPlainPoint { get; }
    }
}
