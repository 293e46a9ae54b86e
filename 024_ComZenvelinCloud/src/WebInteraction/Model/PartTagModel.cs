/*
 * Number, size and MD5 of one part; unlike the other models, its property names are lower-case.
 */
namespace Com.Zenvelin.Cloud.WebInteraction.Model
{
    public class PartTagModel
    {
        public int partNumber { get; set; }

        public long partSize { get; set; }

        public string md5 { get; set; }

        public PartTagModel()
        {
        }
    }
}
