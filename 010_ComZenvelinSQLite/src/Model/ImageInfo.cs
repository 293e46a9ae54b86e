/*
 * A table model of four string fields; its explicit empty constructor meets BLLBase's new()
 * constraint.
 */
using System;

namespace Com.Zenvelin.SQLite.Model
{
    public class ImageInfo : ModelBase
    {
        public ImageInfo()
        {
        }

        public String Kind { get; set; }

        public String Category { get; set; }
        
        public String Image { get; set; }
        
        public String WorkID { get; set; }
    }
}
