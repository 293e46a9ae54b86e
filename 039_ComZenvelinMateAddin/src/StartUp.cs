namespace Com.Zenvelin.MateAddin
{
    /// <summary>
    /// App 启动
    /// </summary>
    public class StartUp : Utils.SingletonStartUp<global::MateAddin.App>
    {
    }

}
