/*
 * Startup entry built on the generic singleton startup for App.
 */
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Login
{
    public class StartUp : SingletonStartUp<App>
    {
        public StartUp()
        {
        }
    }
}
