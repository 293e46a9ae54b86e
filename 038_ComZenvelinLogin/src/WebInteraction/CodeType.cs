using Com.Zenvelin.Login.WebInteraction;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.Zenvelin.Login.WebInteraction
{
    /// <summary>
    /// 一个CodeType会对应一个账号
    /// </summary>
    public enum CodeType
    {
        /// <summary>
        /// 创建账号使用的验证码
        /// </summary>
        Registe = 0x01,
        /// <summary>
        /// 忘记密码用的验证码
        /// </summary>
        ForgetPwd = 0x02,
        /// <summary>
        /// 删除班级时使用
        /// </summary>
        DeleteClass = 0x03,
    }
}
