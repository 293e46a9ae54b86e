/*
 * Holds a string body, keeping the base class's byte array and a lazily decoded copy of the text
 * in step through the Text property and LoadFrom.
 */
using System.IO;
using System.Text;

namespace Com.Zenvelin.SC.Network.RDEP.Packet.Body
{
    /// <summary>
    /// 字符串正文
    /// </summary>
    public class TextBody : PacketBody
    {
        /// <summary>
        /// 编码方式
        /// </summary>
        protected Encoding Encoding = Settings.DefaultEncoding;

        private string  text;

        /// <summary>
        /// 默认构造
        /// </summary>
        public TextBody() : base() { }

        /// <summary>
        /// 正文的字符串
        /// </summary>
        public string Text
        {
            get
            {
                // Decoded only on the first read after the bytes change; the result is then
                // cached.
                if (text == null && bytes != null)
                {
                    text = Encoding.GetString(bytes);
                }
                return text;
            }
            set
            {
                if (text != value)
                {
                    text = value;
                    // Null and empty text both store an empty byte array.
                    if (string.IsNullOrEmpty(text))
                    {
                        bytes = new byte[0];
                    }
                    else
                    {
                        bytes = Encoding.GetBytes(text);
                    }
                }
            }
        }

        public override void LoadFrom(Stream stream, int count)
        {
            base.LoadFrom(stream, count);
            // Clears the cached text so the next Text read decodes the newly loaded bytes.
            text = null;
        }

        public override string ToString()
        {
            return string.Format("[TextBody Text={0}]"
                , Text
                );
        }
    }
}
