/*
 * A poem with its author and info objects, four flags, a location, and the last content and
 * background-music positions. It is not a ModelBase, and ToString returns it as JSON with the
 * nested objects included.
 */
namespace Com.Zenvelin.SQLite.Model
{
    public class Poetry
    {
        public int Id { get; set; }

        public PoetryAuthor Author { get; set; }

        public PoetryInfo Info { get; set; }

        public bool TitleFlag { get; set; }

        public bool PoetFlag { get; set; }

        public bool OFlag { get; set; }

        public bool IFlag { get; set; }

        public double LoactionX { get; set; }

        public double LoactionY { get; set; }

        public double LastContentPosition { get; set; }

        public double LastBgmPosition { get; set; }

        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
}
