/*
 * Contract for disposable UI content with init and uninit steps, and handlers shaped for WPF
 * Loaded and Unloaded events.
 */
using System;
using System.Windows;

namespace Com.Zenvelin.Plugin
{
    public interface IUIContent : IDisposable
    {
       bool IsInit { get; }

        void Init();

        void UnInit();


        void UiControl_Loaded(object sender, RoutedEventArgs e);

        void UiControl_Unloaded(object sender, RoutedEventArgs e);

    }
}
