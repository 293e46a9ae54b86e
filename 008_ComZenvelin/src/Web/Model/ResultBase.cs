namespace Com.Zenvelin.Web.Model {
    /// <summary>
    /// Code holds the business code, not the HTTP status, so a Success of 1000 is outside the 200
    /// to 299 range this class tests.
    /// </summary>
    public class ResultBase {
        /// <summary>
        /// 请求状态
        /// 后台请求成功（http code=200），有返回数据后判断此字段：Success=true才表示真的成功。其他错误可以用Code判断。
        /// </summary> 
        public virtual bool Success { get; set; }
        /// <summary>
        /// UTC 时间戳
        /// </summary>
        public virtual long Timestamp { get; set; }

        /// <summary>
        /// 业务返回码。互动接口应用需要理解每个code代表的含义，才知道如何处理等,参照接口文档
        /// </summary>
        public virtual int Code { get; set; }

        /// <summary>
        /// 请求发生错误时的 message,后台是为了定位 方便调试信息
        /// </summary>
        public virtual string Message { get; set; }
        /// <summary>
        /// 返回状态代码是否为成功状态，即code>=200小于300
        /// </summary>
        /// <value><c>true</c> if this instance is success status code; otherwise, <c>false</c>.</value>
        public bool IsSuccessStatusCode
        {
            get
            {
                // Both bounds are exclusive, so only 200 through 299 pass; for example 1000 or
                // 2401 give false.
                return this.Code > 199 && this.Code < 300;
            }
        }

        //当前服务端最后修改时间
        public long? LastModifiedTime { get; set; }

    }

    /// <summary>
    /// 带返回内容的结果
    /// </summary>
    public class ResultBase<T> : ResultBase {
        /// <summary>
        /// 返回内容
        /// </summary>
        public virtual T Content { get; set; }
    }
}
