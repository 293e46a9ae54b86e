/*
 * Static-only settings: UTF-8 as the shared text encoding and the Unix epoch in UTC as a base
 * date.
 */
using System;
using System.Text;

namespace Com.Zenvelin.SC.Network.RDEP
{
    public class Settings
    {
        #region 构造函数

        private Settings()
        {
        }

        #endregion

        public static readonly Encoding DefaultEncoding = Encoding.UTF8;

        public static readonly DateTime BaseDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }
}
