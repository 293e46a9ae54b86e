using System.IO.Pipes;

namespace Com.Zenvelin.NamedPipe
{
    /// <summary>
    /// 业务处理程序
    /// </summary>
    /// <param name="type">类型</param>
    /// <param name="msgParams">string类型的信息</param>
    /// <returns></returns>
    public delegate string NamePipeHandler(object sender, int type, string msgParams);
}
