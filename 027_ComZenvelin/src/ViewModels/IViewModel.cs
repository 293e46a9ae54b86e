/*
 * Contract for view models with explicit init and teardown, plus disposal.
 */
using System;

namespace Com.Zenvelin.ViewModels
{
    public interface IViewModel : IDisposable
    {
        bool IsInit { get; }

        bool Init();

        bool UnInit();
    }
}
