/*
 * Carries a classroom type as a single free-form string.
 */
namespace MateLuncher.Data.Plugin
{
    public class ClassroomTypeModel
    {
        public string ClassroomType { get; set; }
    }
}
