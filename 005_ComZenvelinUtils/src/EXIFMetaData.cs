using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// 读取图片的exif信息
    /// </summary>
    public class EXIFMetaData
    {
        /// <summary>
        /// 一项exif值：原始字节
        /// </summary>
        public struct MetadataDetail
        {
            public byte[] RawValue;
        }

        /// <summary>
        /// 用到的exif项
        /// </summary>
        public struct Metadata
        {
            /// <summary>
            /// 方向(0x0112)，首字节为1/3/6/8
            /// </summary>
            public MetadataDetail Orientation;
        }

        private const int OrientationId = 0x0112;

        public Metadata GetEXIFMetaData(string fileName)
        {
            Metadata metadata = new Metadata();
            // useEmbeddedColorManagement false, validateImageData false: only the header is read.
            using (var stream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            using (Image image = Image.FromStream(stream, false, false))
            {
                PropertyItem item = image.PropertyItems.FirstOrDefault(p => p.Id == OrientationId);
                if (item != null)
                {
                    metadata.Orientation.RawValue = item.Value;
                }
            }
            return metadata;
        }
    }
}
