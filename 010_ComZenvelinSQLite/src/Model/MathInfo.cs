/*
 * A plain record of a code, a name, a file id and a placement rectangle. It does not derive from
 * ModelBase, so BLLBase can't use it, and ToString returns its JSON.
 */
namespace Com.Zenvelin.SQLite.Model
{
    public class MathInfo
    {
        public string Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int FileID { get; set; }
        public double LocationX { get; set; }
        public double LocationY { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
}
