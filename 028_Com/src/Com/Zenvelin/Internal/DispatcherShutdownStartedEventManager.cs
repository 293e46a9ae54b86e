/*
 * Routes a Dispatcher's ShutdownStarted event to listeners through the WPF weak event pattern, so
 * the dispatcher does not keep a listener alive by holding its handler. AddListener checks its
 * arguments and passes them to one shared manager, which CurrentManager fetches or creates on
 * first use. The base class calls StartListening when a dispatcher gets its first listener and
 * StopListening once it has none left. OnShutdownStarted forwards each raised event to the
 * registered listeners.
 */
namespace Com.Zenvelin.Internal
{
    using System;
    using System.Windows;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using Com.Zenvelin.Internal.Ink;

    /// <summary>
    /// Event manager for the Dispatcher.ShutdownStarted event.
    /// </summary>
    internal sealed class DispatcherShutdownStartedEventManager : WeakEventManager
    {
        /// <summary>
        /// Private, so the only instance is the one CurrentManager creates and registers.
        /// </summary>
        private DispatcherShutdownStartedEventManager()
        {
        }

        [System.Security.SecurityCritical]
        public static void AddListener(
            System.Windows.Threading.Dispatcher source,
            IWeakEventListener listener)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (listener == null)
                throw new ArgumentNullException("listener");

            CurrentManager.ProtectedAddListener(source, listener);
        }

        protected override void StartListening(object source)
        {
            System.Windows.Threading.Dispatcher disp = (System.Windows.Threading.Dispatcher)source;
            disp.ShutdownStarted += new EventHandler(OnShutdownStarted);
        }

        protected override void StopListening(object source)
        {
            System.Windows.Threading.Dispatcher disp = (System.Windows.Threading.Dispatcher)source;
            // A new delegate still unsubscribes the earlier one, because delegates compare equal
            // by target and method.
            disp.ShutdownStarted -= new EventHandler(OnShutdownStarted);
        }

        private static DispatcherShutdownStartedEventManager CurrentManager
        {
            [System.Security.SecurityCritical]
            get
            {
                Type managerType = typeof(DispatcherShutdownStartedEventManager);
                // GetCurrentManager returns null until SetCurrentManager has registered an
                // instance for this type.
                DispatcherShutdownStartedEventManager manager = (DispatcherShutdownStartedEventManager)GetCurrentManager(managerType);

                // at first use, create and register a new manager
                if (manager == null)
                {
                    manager = new DispatcherShutdownStartedEventManager();
                    SetCurrentManager(managerType, manager);
                }
                return manager;
            }
        }

        private void OnShutdownStarted(object sender, EventArgs args)
        {
            DeliverEvent(sender, args);
        }
    }
}
