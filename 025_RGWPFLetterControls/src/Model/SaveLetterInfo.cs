using System.Collections.Generic;
using System.Windows.Media;

namespace RG.WPF.Letter.Model
{
    /// <summary>
    /// The saved state of a letter card: one string per line, the PNG snapshot and the widths
    /// the card is rebuilt with.
    /// </summary>
    public class SaveLetterInfo
    {
        public string Id { get; set; }
        /// <summary>
        /// Created empty up front, since the card clears and refills it in place.
        /// </summary>
        public List<string> Letters { get; set; } = new List<string>();
        /// <summary>
        /// Ink outlines, drawn only when every line is empty.
        /// </summary>
        public List<Geometry> Paths { get; set; } = new List<Geometry>();
        public double LastMinWidth { get; set; }
        public double Width { get; set; }
        /// <summary>
        /// Full path of the PNG snapshot.
        /// </summary>
        public string Path { get; set; }
    }
}
