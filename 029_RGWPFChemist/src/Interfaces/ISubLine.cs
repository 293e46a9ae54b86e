namespace RG.WPF.Chemist.Interfaces
{
    /// <summary>
    /// A nested line (the text above or below an arrow). Owner is the box that holds it, through
    /// which the caret leaves the line and points are mapped to the root line.
    /// </summary>
    public interface ISubLine : IBoxLine
    {
        // 所属的box
        IBox Owner { get; set; }
    }
}
