using System.Windows;

namespace Com.Zenvelin.MateFiles.Pages
{
    public static class AtomExtension
    {
        /// <summary>
        /// 基元是否显示
        /// </summary>
        public static bool Visible(this IAtom atom)
        {
            return atom.Visibility == Visibility.Visible;
        }
    }
}
