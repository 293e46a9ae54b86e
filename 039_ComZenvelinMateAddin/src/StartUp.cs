namespace Com.Zenvelin.MateAddin
{
    /// <summary>
    /// App 启动
    /// </summary>
    public class StartUp : Com.Zenvelin.Utils.SingletonStartUp<global::MateAddin.App>
    {
    }

}
