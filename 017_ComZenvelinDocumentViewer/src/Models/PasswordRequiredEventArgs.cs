using System;

namespace Com.Zenvelin.DocumentViewer.Models
{
    /// <summary>
    /// 文档需要密码：处理者填写 Password 后重新加载，或设置 Cancel 放弃
    /// </summary>
    public class PasswordRequiredEventArgs : EventArgs
    {
        public string Password { get; set; }

        public bool Cancel { get; set; }
    }
}
