/*
 * Pairs an integer ID with an author record and a poetry record from the SQLite model namespace.
 */
using Com.Zenvelin.SQLite.Model;

namespace RG.WPF.Poetry.Controls.Model
{
    public class PoetryInfo
    {
        public int ID { get; set; }
        public PoetryAuthor poetryAuthor { get; set; }
        /// <summary>
        /// Fully qualified because this class is also named PoetryInfo.
        /// </summary>
        public Com.Zenvelin.SQLite.Model.PoetryInfo poetryInfo { get; set; }
    }
}
