/*
 * Table model for a poet: name, gender, dynasty, birth and death years as strings, an introduction
 * and wiki text.
 */
namespace Com.Zenvelin.SQLite.Model
{
    public class PoetryAuthor : ModelBase
    {
        public string Name { get; set; }

        public string Gender { get; set; }

        public string Introduce { get; set; }

        public string Dynasty { get; set; }

        public string BirthYear { get; set; }

        public string DeathYear { get; set; }

        public string Wiki { get; set; }
    }
}
