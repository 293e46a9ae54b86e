// Small working replacement for ThoughtWorks.QRCode.Codec.QRCodeEncoder (the library is not served):
// only the members the project calls, encoding through the QRCoder package.
using System.Drawing;
using System.IO;
using System.Text;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
    /// <summary>
    /// QR 编码器：Encode 返回二维码位图
    /// </summary>
    public class QRCodeEncoder
    {
        /// <summary>
        /// 版本(尺寸)，0 为按内容自动选择
        /// </summary>
        public int QRCodeVersion { get; set; } = 7;

        /// <summary>
        /// 每个模块的像素数
        /// </summary>
        public int QRCodeScale { get; set; } = 4;

        public Bitmap Encode(string content, Encoding encoding)
        {
            using (var generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(content, QRCodeGenerator.ECCLevel.M,
                forceUtf8: encoding is UTF8Encoding, requestedVersion: QRCodeVersion > 0 ? QRCodeVersion : -1))
            {
                byte[] png = new PngByteQRCode(data).GetGraphic(QRCodeScale);
                using (var stream = new MemoryStream(png))
                {
                    // Bitmap keeps reading its source stream, so the pixels are copied out first.
                    return new Bitmap(Image.FromStream(stream));
                }
            }
        }
    }
}
