/*
 * Lists the symbols an edit line can add, with None meaning no symbol.
 */
namespace RG.WPF.Chemist.Models
{
    public enum SymbolType
    {
        None,
        Heat,
        UpArrow,
        DownArrow,
        Space,
    }
}
