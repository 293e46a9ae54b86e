/*
 * Closes the generic start-up base over App and adds a public parameterless constructor.
 */
using log4net;


using System.Windows;

using System.Windows.Threading;

using Com.Zenvelin.Utils;
using Com.Zenvelin.DataModel;

namespace Com.Zenvelin.AppInteraction
{
    public class StartUp : SingletonStartUp<App>
    {
        public StartUp() { }
    }
}
