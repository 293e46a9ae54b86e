/*
 * Box with two text blocks stacked in one column: the upper one at the line's sub font size and
 * the lower one at its base font size, centred on each other. The lower block always exists. The
 * upper one stays null when restored from an RTop whose top height is zero. The Left and Top
 * setters shift the blocks by the change, while Update places each block directly and writes the
 * fields. IsSelectedTop decides which block a colour change reaches.
 */
using System;
using System.Windows.Media;
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Chemist.Models;
using RG.WPF.Chemist.Utils;

namespace RG.WPF.Chemist.Controls
{
    /// <summary>
    /// 上下标
    /// </summary>
    public sealed class TopBox : BaseBox
    {
        private double _left;

        private double _top;

        /// <summary>
        /// 左侧（X）
        /// </summary>
        public override double Left
        {
            get { return _left; }
            set
            {
                // Only the offset is applied: a move from 10 to 12 shifts both blocks 2 to the
                // right.
                var offsetLeft = value - _left;
                if (TopBlock != null) TopBlock.Left += offsetLeft;
                BtmBlock.Left += offsetLeft;

                _left = value;
            }
        }

        /// <summary>
        /// 顶部（Y）
        /// </summary>
        public override double Top
        {
            get { return _top; }
            set
            {
                var offsetTop = value - Top;
                if (TopBlock != null) TopBlock.Top += offsetTop;
                BtmBlock.Top += offsetTop;

                _top = value;
            }
        }

        /// <summary>
        /// 上标文字块
        /// </summary>
        public ITextBlock TopBlock { get; private set; }

        /// <summary>
        /// 下标文字块
        /// </summary>
        public ITextBlock BtmBlock { get; private set; }

        /// <summary>
        /// 方框顶部是否被选择
        /// </summary>
        public bool? IsSelectedTop { get; set; }

        public TopBox(IBoxLine line)
        {
            Line = line;
            TopBlock = ChemistFactory.Create(this);
            AddElement(TopBlock.Element);
            BtmBlock = ChemistFactory.Create(this);
            AddElement(BtmBlock.Element);
        }

        public TopBox(IBoxLine line, RTop top)
        {
            Line = line;

            // The upper block is restored only when its saved height is not zero, and it keeps its
            // saved position.
            if (top.TopHeight != 0d)
            {
                TopBlock = ChemistFactory.Create(this, top.TopColorChars);
                TopBlock.FontSize = top.SubFontSize;
                TopBlock.Element.UpdateLocation(top.TopLeft, top.TopTop);
                AddElement(TopBlock.Element);
            }

            BtmBlock = ChemistFactory.Create(this, top.BtmColorChars);
            BtmBlock.FontSize = top.BaseFontSize;
            BtmBlock.Element.UpdateLocation(top.BtmLeft, top.BtmTop);
            AddElement(BtmBlock.Element);

            // The fields are set directly, so the blocks, already at their saved locations, are
            // not shifted again.
            _left = top.Left;
            _top = top.Top;
            BoxWidth = top.BoxWidth;
            BoxHeight = top.BoxHeight;
        }

        public override void ChangeColor(Brush oldBrush, Brush newBrush, bool needReset = true, bool isSelectAll = false)
        {
            if (needReset)
            {
                TopBlock?.ColorChars.ForEach(ch => ch.IsChangedColor = false);
                BtmBlock?.ColorChars.ForEach(ch => ch.IsChangedColor = false);
            }
            // With no side selected, or with a select-all, both blocks take the colour and get
            // true. Otherwise only the selected block is recoloured, and it gets false.
            if (IsSelectedTop == null || isSelectAll)
            {
                TopBlock?.ChangeColor(oldBrush, newBrush, true);
                BtmBlock?.ChangeColor(oldBrush, newBrush, true);
            }
            else
            {
                if (IsSelectedTop == true)
                {
                    TopBlock?.ChangeColor(oldBrush, newBrush, false);
                }
                else
                {
                    BtmBlock?.ChangeColor(oldBrush, newBrush, false);
                }
            }
        }

        /// <summary>
        /// 更新方框位置大小
        /// </summary>
        public override void Update(double left, IBoxLine line)
        {
            // The upper block may be absent when it was not restored.
            if (TopBlock != null) TopBlock.FontSize = line.SubFontSize;
            BtmBlock.FontSize = line.BaseFontSize;

            double topBlockWidth = 0;
            double topBlockHeight = 0;
            var btmBlockWidth = BtmBlock.RenderWidth;
            var baseHeight = FontUtil.GetFontHeight(line.BaseFontSize);

            // The fields are written directly because each block is positioned explicitly below,
            // so the setters' shifting is not wanted.
            _left = left;

            //底部的top
            BtmBlock.Top = line.BaseLineTop;
            _top = line.BaseLineTop;

            if (TopBlock != null)
            {
                topBlockWidth = TopBlock.RenderWidth;
                topBlockHeight = FontUtil.GetFontHeight(line.SubFontSize);
                // The upper block ends 4 above the base line: BaseLineTop 10 and a sub font height
                // of 14 give Top −8, which also becomes the box top.
                TopBlock.Top = line.BaseLineTop - 4 - topBlockHeight;
                _top = TopBlock.Top;
                // The narrower block is centred on the wider one: widths 30 and 20 put the upper
                // block at left and the lower block at left + 5.
                if (topBlockWidth > btmBlockWidth)
                {
                    TopBlock.Left = left;
                    BtmBlock.Left = left + (topBlockWidth - btmBlockWidth) / 2.0;
                }
                else
                {
                    TopBlock.Left = left + (btmBlockWidth - topBlockWidth) / 2.0;
                    BtmBlock.Left = left;
                }

                BoxWidth = Math.Max(topBlockWidth, btmBlockWidth);
                // Height uses font heights, not rendered heights: 14 + base height + the gap of 4.
                BoxHeight = topBlockHeight + baseHeight + 4;
            }
            else
            {
                BtmBlock.Left = left;
                BoxWidth = btmBlockWidth;
                // Without an upper block, the box is just the lower block's width and the base
                // font height.
                BoxHeight = baseHeight;
            }
        }

        /// <summary>
        /// Only the two character sets are saved, each copied into a new ColorChars.
        /// </summary>
        public override RBox ToRBox()
        {
            // An absent upper block gives empty upper characters.
            return new RTop()
            {
                TopColorChars = TopBlock == null ? new ColorChars() : new ColorChars(TopBlock.ColorChars),
                BtmColorChars = new ColorChars(BtmBlock.ColorChars)
            };
        }
    }
}
