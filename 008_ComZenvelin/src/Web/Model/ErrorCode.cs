namespace Com.Zenvelin.Web.Model 
{
    /// <summary>
    /// Holds two kinds of constants: user-facing message strings and numeric business codes
    /// compared against ResultBase.Code. Several codes share a value under two names, such as 1501,
    /// 1502 and 1504, so a switch over these constants cannot list both names of one value.
    /// </summary>
    public class ErrorCode
    {
        public const string WebException = "服务器异常";

        /// <summary>
        /// Unlike the other strings this is a key, not display text, so showing it to the user
        /// would print the raw name.
        /// </summary>
        public const string EmptyRespon = "EmptyRespon";

        //无网络
        public const string NetworkException = "网络异常，请检查网络设置";
        
        /// <summary>
        /// A shorter variant of NetworkException, without the hint to check network settings.
        /// </summary>
        public const string LoginNetworkException = "网络异常";

        public const string SystemException = "系统异常，请稍后重试";
        //超时
        public const string SystemTimeOut = "请求超时";

        /// <summary>
        /// The message ends with an exclamation mark, unlike the other messages.
        /// </summary>
        public const string SaveError = "保存失败，请稍后再试!";

        /// <summary>
        /// 请求成功
        /// </summary>
        public const long Success = 1000;

        /// <summary>
        /// 未经授权的访问，提示：请求头中没有 accessToken 或校验不通过等
        /// </summary>
        public const long Unauthorized = 2401;

        /// <summary>
        /// 权限不足
        /// </summary>
        public const long PermissionDenied = 2403;

        /// <summary>
        /// 系统错误
        /// </summary>
        public const long SystemError = 2000;

        /// <summary>
        /// 文件夹不存在
        /// </summary>
        public const long FolderNoExist = 1504;

        /// <summary>
        /// 文件夹重复
        /// </summary>
        public const long FolderRepeat = 1505;

        /// <summary>
        /// 空间不足
        /// </summary>
        public const long SystemSpaceNoEnough = 1502;

        /// <summary>
        /// 个人空间不足
        /// </summary>
        public const long UserSpaceNoEnough = 1501;


        /// <summary>
        /// 没有升级数据
        /// </summary>
        public const long NoUpateData = 1601;

        /// <summary>
        /// 白板数据超大
        /// </summary>
        public const long WhiteBoardTooBigError = 17419;

        /// <summary>
        /// 成功
        /// </summary>
        public const string OK = "1000";

        /// <summary>
        /// 用户空间不足
        /// </summary>
        public const long USER_SPACE_NOTENOUGH = 1501;
        /// <summary>
        /// 系统空间不足
        /// </summary>
        public const long SYSTEM_SPACE_NOTENOUGH = 1502;
        /// <summary>
        /// 用户文件不存在
        /// </summary>
        public const long USER_FILE_NOT_FOUND = 1503;
        /// <summary>
        /// 用户文件目录不存在
        /// </summary>
        public const long USER_DIR_NOT_FOUND = 1504;
        /// <summary>
        /// 分块上传接口有误
        /// </summary>
        public const long CHUNK_UPLOAD_UNAUTHORIZED = 1511;
        /// <summary>
        /// 分块大小不一致
        /// </summary>
        public const long CHUNK_SIZE_NO_EQUAL = 1512;
        /// <summary>
        /// CHUNK MD5不一致
        /// </summary>
        public const long CHUNK_MD5_MISMATCHING = 1513;
        /// <summary>
        /// CHUNK 列表出现异常
        /// </summary>
        public const long CHUNK_INVALID = 1514;

        /// <summary>
        /// 文件列表没有新数据(云盘 024 的叫法，同 NoUpateData)
        /// </summary>
        public const long Empty_CloundModel_Return = NoUpateData;
        /// <summary>
        /// 令牌失效，停止定时获取(云盘 024 的叫法，同 Unauthorized)
        /// </summary>
        public const long Get_UploadId_Fail = Unauthorized;
        /// <summary>
        /// 目录不存在(云盘 024 的叫法，同 USER_DIR_NOT_FOUND)
        /// </summary>
        public const long LocationNotExist = USER_DIR_NOT_FOUND;

    }
}
