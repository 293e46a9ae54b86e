using System;
using System.Windows;

namespace RG.WPF.SolidGeometry.Utils
{
    public static class DependencyPropertyEx
    {
        /// <summary>
        /// 注册类型为T、所有者为TOwner的依赖属性，变化回调直接拿到TOwner
        /// </summary>
        public static DependencyProperty Register<T, TOwner>(string name, T defaultValue, Action<TOwner, DependencyPropertyChangedEventArgs> changed = null)
            where TOwner : DependencyObject
        {
            PropertyChangedCallback callback = null;
            if (changed != null)
            {
                callback = (d, e) => changed((TOwner)d, e);
            }
            return DependencyProperty.Register(name, typeof(T), typeof(TOwner), new PropertyMetadata(defaultValue, callback));
        }
    }
}
