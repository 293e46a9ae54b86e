/*
 * Gives an element a settable reference to the box that owns it.
 */
namespace RG.WPF.Chemist.Interfaces
{
    public interface IBoxOwned
    {
        IBox Owner { get; set; }
    }
}
