/*
 * A pen-type IDrawTool that stores only a Matrix and option settings. It keeps no canvas and no
 * data: Data ignores assignments, OwnerCanvas is null, and the input handlers do nothing.
 */
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using System;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.WhiteBoard.Tools
{
    public class PenTool : IDrawTool
    {
        private IAtomAttribute optionSettings;

        public IAtom Data { get => null; set { } }
        public InkType InkType => InkType.pen;

        public Matrix Matrix { get => matrix; set => matrix = value; }
        public WhiteBoardCanvas OwnerCanvas => null;
        public bool WindowMousePenetration => false;
        public IAtomAttribute OptionSettings { get => optionSettings; set => optionSettings = value; }

        private Matrix matrix = Matrix.Identity;

        void IDrawTool.Start(WhiteBoardCanvas c)
        {
            // The canvas argument is only checked for null and is not stored.
            if (c == null)
                throw new ArgumentNullException();
        }

        void IDrawTool.Stop()
        {

        }

        /// <summary>
        /// Always reports the press as not handled.
        /// </summary>
        public bool MouseDown(Point pt, bool isDouble = false)
        {
            return false;
        }

        void IDrawTool.MouseMove(Point pt)
        {
        }

        void IDrawTool.MouseUp(Point pt)
        {
        }

        void IDrawTool.Release()
        {
        }
    }
}
