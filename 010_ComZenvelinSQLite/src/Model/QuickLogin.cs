namespace Com.Zenvelin.SQLite.Model
{
    /// <summary>
    /// Both expiration times are longs, while LoginTime is kept as a string.
    /// </summary>
    public class QuickLogin : ModelBase
    {
        public string Phone { get; set; }
        /// <summary>
        /// Token
        /// </summary>
        public string Token { get; set; }
        /// <summary>
        /// 刷新Token
        /// </summary>
        public string RefreshToken { get; set; }

        public string LoginTime { get; set; }

        /// <summary>
        /// Token过期时间
        /// </summary>
        public long TokenExpirationTime { get; set; }
        /// <summary>
        /// RefreshToken过期时间
        /// </summary>
        public long RefreshTokenExpirationTime { get; set; }
    }
}
