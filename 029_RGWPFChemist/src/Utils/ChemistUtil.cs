/*
 * Returns a clone of the document's Word; a null document, a null Word, or any exception while
 * cloning gives null instead.
 */
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Chemist.Models;

namespace RG.WPF.Chemist.Utils
{
    public static class ChemistUtil
    {
        public static RWord GetSaveInfo(this IBoxDocument document)
        {
            try
            {
                if (document == null || document.Word == null) return null;
                return document.Word.Clone();
            }
            catch
            {
                return null;
            }
        }
    }
}
