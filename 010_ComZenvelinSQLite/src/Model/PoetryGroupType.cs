/*
 * Defines two codes, 0 and 1; Author, Poetry and PoetryContent alias the Chinese members and
 * compare equal to them.
 */
namespace Com.Zenvelin.SQLite.Model
{
    public enum PoetryGroupType
    {
        诗人 = 0,
        诗词 = 1,
        Author = 诗人,
        Poetry = 诗词,
        PoetryContent = 诗词
    }
}
