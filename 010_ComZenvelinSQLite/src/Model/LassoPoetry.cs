/*
 * Pairs a highlighted text with its poem and its poetry group type.
 */
namespace Com.Zenvelin.SQLite.Model
{
    public class LassoPoetry
    {
        public string HighlightText { get; set; }

        public PoetryGroupType PoetryGroupType { get; set; }

        public PoetryInfo PoetryInfo { get; set; }
    }
}
