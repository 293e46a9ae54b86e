/*
 * Hosts a background-image card on the whiteboard canvas. BgImgHelper builds a page element for a
 * BgImgTypes value, and the card places it inside a viewbox; the viewbox size plus its margins
 * gives the card's real width and height. A card can be created directly, rebuilt from
 * BgImgCardInfo JSON plus a rectangle, cloned or pasted. That JSON carries the type and the page
 * element serialized as view info. On first load the card sizes and places itself, then after 200
 * ms saves its rendering and, when it is new on a whiteboard, pushes a cloud update.
 */
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Features;
using Com.Zenvelin.WhiteBoard.Msgs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using RG.WPF.BackgroundImages.Interfaces;
using RG.WPF.BackgroundImages.Models;
using RG.WPF.BackgroundImages.Utils;
using System.Diagnostics;
using System.Windows.Controls;
using MateShapeType = Com.Zenvelin.MateFiles.Shapes.ShapeType;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools.BackgroundImages
{
    /// <summary>
    /// 背景图卡片
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public partial class BgImgCard : ClassToolBase, ICloneFeature
    {
        private FrameworkElement bgElement;
        /// <summary>
        /// Bounds built from Location and the real size, which comes from the viewbox plus its
        /// margins.
        /// </summary>
        public override Rect Bound => new Rect(Location, new Size(RealWidth, RealHeight));
        public BgImgTypes BgImgType { get; set; }
        /// <summary>
        /// A null value is logged with the current stack trace and then stored anyway.
        /// </summary>
        private FrameworkElement BgElement
        {
            get { return bgElement; }
            set
            {
                if(value == null)
                {
                    LogUtil.Log.ErrorFormat(new StackTrace().ToString());
                    LogUtil.Log.ErrorFormat($"bgimgcard value is null");
                }
                bgElement = value;
            }
        }
        /// <summary>
        /// Set by the ICloneFeature overload so that the first load skips SetCenter;
        /// StaveCard_Loaded resets it to false.
        /// </summary>
        private bool _isClone = false;
        /// <summary>
        /// Lightweight constructor used by the parameterless Clone: it only sets SecondType,
        /// skipping InitializeComponent and Init, so no page element is built.
        /// </summary>
        public BgImgCard(bool isClone)
        {
            this.SecondType = MateShapeType.bgImageCard;
        }
        /// <summary>
        /// Builds the XAML, hooks the one-shot Loaded handler, then creates the page element for
        /// the type.
        /// </summary>
        public BgImgCard(BgImgTypes bgImgType)
        {
            InitializeComponent();
            this.Loaded += StaveCard_Loaded;

            Init(bgImgType);
        }
        /// <summary>
        /// Clears the canvas selection first so the new card ends up as the selected atom, then
        /// sends a dot record carrying the type name.
        /// </summary>
        public static void AddBgImageCard(WhiteBoardCanvas canvas, BgImgTypes bgImgType)
        {
            canvas.CleanSelect();
            BgImgCard staveCard = new BgImgCard(bgImgType);
            staveCard.Owner = canvas;
            canvas.AddClassTool(staveCard);
            staveCard.Select();
            GernerMethod.SendDotModel(DotOperaType.AddStaveBgImgCard, bgImgType.ToString());
        }
        /// <summary>
        /// Returns null for empty JSON or when deserialization yields null. The viewbox gets the
        /// rectangle size minus its margins, so RealWidth reads back the rectangle width: a
        /// 400-wide rect with 10 px side margins sets viewbox.Width to 380, and 380+10+10 gives
        /// 400. View info is applied only if the page element implements IBgImgPage.
        /// </summary>
        public static BgImgCard GetStaveBgImgCardByJson(string json, Rect rect)
        {
            if (string.IsNullOrEmpty(json)) return null;

            BgImgCardInfo info = JsonConvert.DeserializeObject<BgImgCardInfo>(json);
            if (info == null) return null;

            BgImgCard staveCard = new BgImgCard(info.BgImgType);
            staveCard.Location = rect.Location;
            staveCard.RealWidth = rect.Width;
            staveCard.RealHeight = rect.Height;
            if(staveCard.viewbox != null)
            {
                staveCard.viewbox.Width = rect.Width - staveCard.viewbox.Margin.Left - staveCard.viewbox.Margin.Right;
                staveCard.viewbox.Height = rect.Height - staveCard.viewbox.Margin.Top - staveCard.viewbox.Margin.Bottom;
            }  
            ((staveCard.BgElement) as IBgImgPage)?.UpdateUI(info.BgImgCardViewInfo);

            return staveCard;
        }
        /// <summary>
        /// Walks every BgImgCard on the current page and skips cards whose ChangeColor reports no
        /// change. Each changed card is marked by SetMustHref, gets a ChangeColor event with its
        /// page index and page id, has its Id added to files, and bumps changeNum, all through ref
        /// parameters the caller accumulates.
        /// </summary>
        public static void ChangeBgImgCardColor(WhiteBoardCanvas canvas, Color color, ref ShapesEventData shapes, ref List<string> files, ref int changeNum)
        {
            var atoms = (from x in canvas.CurPage.Atoms where x is BgImgCard select x).ToList();
            foreach (var item in atoms)
            {
                if (!item.ChangeColor(color))
                {
                    continue;
                }
                (item as ClassToolBase).SetMustHref();
                ShapeEventData shapeData = new ShapeEventData((int)ShapeEventType.ChangeColor, item, canvas) { ShapeIndex = canvas.CurPage.IndexOf(item), PageId = canvas.CurPage.Id };
                files.Add(item.Id);
                shapes.Add(shapeData);
                changeNum++;
            }
        }

        /// <summary>
        /// Returns true for any BgImgCard whether or not its thumbnail exists, and false for other
        /// atoms. If the href's .png exists in ImagesFolder, it is added or overwritten under the
        /// href key; otherwise only an error is logged.
        /// </summary>
        public static bool ChangeColorToUploadThumb(IAtom shape, Dictionary<string, string> files)
        {
            if (shape is BgImgCard)
            {             
                var href = ((ClassToolSyncShape)(shape as BgImgCard).Shape).Href ?? string.Empty;
                var existFile = Path.Combine(FileConstants.ImagesFolder, href) + ".png";
                if (File.Exists(existFile))
                {
                    if (files.ContainsKey(href))
                        files[href] = existFile;
                    else
                        files.Add(href, existFile);
                }
                else
                {
                    LogUtil.Log.ErrorFormat("BgImgCard 没生成缩略图 ");
                }
               
                return true;
            }
            return false;
        }
        /// <summary>
        /// Does nothing until an Owner is set.
        /// </summary>
        public void Select()
        {
            if (Owner != null)
            {
                Owner.SelectAtom = this;
                Owner.RefleshSeletion();
            }
        }
        /// <summary>
        /// Moves to the snapshot's bounds, reapplies colour, then records the current info as a
        /// local update, which syncs to the cloud outside PPT and document modes.
        /// </summary>
        public void ExcuteUndoRedo(IAtom undoAtom)
        {
            if (undoAtom is BgImgCard staveCard)
            {
                MoveTo(staveCard.Bound, 9);
                this.UpdateUI();
                this.UpdateData(GetCurrentBgImgCardInfo(), true, false);
            }
        }
        /// <summary>
        /// With isInit, a fresh card is centred unless it arrived by cloud sync or cloning. Every
        /// call reapplies the colour scheme and requests a redraw; Owner must already be set.
        /// </summary>
        public void UpdateUI(bool isInit = false)
        {
            if (isInit)
            {
                if (!this.IsCloudAsync && !_isClone)
                {
                    SetCenter();
                }
            }
			this.ChangeColor(this.Owner.BgColor);
            this.InvalidateVisual();
        }

        /// <summary>
        /// Ignored before the control is loaded or for an empty rect, and infinite coordinates keep
        /// the current location. Scale is the new width over the current width (600 over 300 gives
        /// 2). If neither side changes by more than 0.1, or a side is zero, the viewbox is left
        /// alone and scale becomes 1, so Translate only moves the card.
        /// </summary>
        public override void MoveTo(Rect newRect, int index = 0)
        {
            if (!IsLoaded || newRect == Rect.Empty)
            {
                return;
            }
            var newLocation = newRect.Location;
            if (double.IsInfinity(newRect.Location.X) || double.IsInfinity(newRect.Location.Y))
            {
                newLocation = this.Location;
            }
            var vector = newLocation - this.Location;
            var scale = newRect.Size.Width / this.Bound.Width;
            var newCenter = newRect.Center();
            var oldLocation = this.Location;
            this.Location = newLocation;
            var isSizeChange = Math.Abs(newRect.Size.Width - this.Bound.Size.Width) > 0.1;
            var isHeightSizeChange = Math.Abs(newRect.Size.Height - this.Bound.Size.Height) > 0.1;
            if ((isSizeChange || isHeightSizeChange) && newRect.Height != 0 && newRect.Width != 0)
            {
                this.viewbox.Height = newRect.Height - viewbox.Margin.Top - viewbox.Margin.Bottom;
                this.viewbox.Width = newRect.Width - viewbox.Margin.Left - viewbox.Margin.Right;
            }
            else
            {
                scale = 1;
            }
            this.Translate(vector, scale, oldLocation, newCenter, index);
        }

        /// <summary>
        /// Serialized info is the type plus the serialized page element.
        /// </summary>
        protected override object GetInfo()
        {
            return this.GetCurrentBgImgCardInfo();
        }

        /// <summary>
        /// Falls back in order: viewbox width plus horizontal margins, then ActualWidth, then a
        /// non-zero set Width, then _realWidth.
        /// </summary>
        protected override double GetRealWidth()
        {
            if (viewbox != null && !double.IsNaN(viewbox.Width))
            {
                return viewbox.Width + viewbox.Margin.Left + viewbox.Margin.Right;
            }
            if (this.ActualWidth != 0)
            {
                return this.ActualWidth;
            }
            if (this.Width != 0 && !double.IsNaN(Width))
            {
                return Width;
            }
            else
            {
                return _realWidth;
            }
        }

        protected override void SetRealWidth(double value)
        {
            ViewboxWidth = value;
        }

        /// <summary>
        /// Same fallback chain as GetRealWidth, using heights and vertical margins.
        /// </summary>
        protected override double GetRealHeight()
        {
            if (viewbox != null && !double.IsNaN(viewbox.Height))
            {
                return viewbox.Height + viewbox.Margin.Top + viewbox.Margin.Bottom;
            }
            if (this.ActualHeight != 0)
            {
                return this.ActualHeight;
            }
            if (this.Height != 0 && !double.IsNaN(Height))
            {
                return Height;
            }
            else
            {
                return _realHeight;
            }
        }

        protected override void SetRealHeight(double value)
        {
            ViewboxHeight = value;
        }

        /// <summary>
        /// For a local update, info is not read: the page element is synced to the cloud only on a
        /// canvas that is neither PPT nor document. For a remote update, the received view info is
        /// applied to the page element.
        /// </summary>
        public override void UpdateData(object info, bool isLocal = true, bool isRedoUndo = false)
        {
            if (isLocal)
            {
                if (Owner != null && !Owner.IsPPT && !Owner.IsDocument)
                {
                    this.CloudAsync(BgElement, true);
                }
            }
            else
            {
                if (info is BgImgCardInfo bgimgcardInfo)
                    ((BgElement) as IBgImgPage).UpdateUI(bgimgcardInfo.BgImgCardViewInfo);
            }

        }

        /// <summary>
        /// Built with the lightweight constructor, so geometry, page parameters, Info and type are
        /// set but no page element is created.
        /// </summary>
        public override IBaseAtom Clone()
        {
            var card = new BgImgCard(true)
            {
                Location = this.Location,
                PagePara = this.PagePara,
                RealWidth = this.RealWidth,
                RealHeight = this.RealHeight,
                Width = RealWidth,
                Height = RealHeight,
                Info = this.Info,
                BgImgType = this.BgImgType,
            };
            return card;
        }

        public override IAtom Paste(Point location, Vector vector, WhiteBoardCanvas owner)
        {
           // Round-trips Info through JSON, so the pasted card builds its own page element at the
           // target location.
           var card=  GetStaveBgImgCardByJson(JsonConvert.SerializeObject(this.Info), new Rect(location, new Size(RealWidth, RealHeight)));
            card.Id = Guid.NewGuid().ToString();
            // A cloud-async card skips centring on load and only saves its rendering.
            card.IsCloudAsync = true;

            card.RealWidth = this.RealWidth;           
            card.Rotate = this.Rotate;
            card.Location = location;
            card.RealHeight = this.RealHeight;

            return card;
        }

        /// <summary>
        /// The colour argument is not used: the page element picks its scheme from the owner's
        /// deep-colour mode and reports whether anything changed.
        /// </summary>
        public override bool ChangeColor(Color color)
        {
            return (this.BgElement as RG.WPF.BackgroundImages.Interfaces.IBgImgPage).ChangeColor(Owner.IsDeepColorMode);
        }

        /// <summary>
        /// Makes the page element the only child of grdBgImage and sizes the viewbox to the
        /// element's own size. If BgImgHelper returns null, nothing is placed.
        /// </summary>
        private void Init(BgImgTypes bgImgType)
        {
            this.BgImgType = bgImgType;
            SecondType = MateShapeType.bgImageCard;
            var bgImgPage = BgImgHelper.GetBgImgPage(bgImgType);

            if (bgImgPage != null)
            {
                BgElement = (bgImgPage as FrameworkElement);
                grdBgImage.Children.Clear();
                grdBgImage.Children.Add(BgElement);
                viewbox.Width = BgElement.Width;
                viewbox.Height = BgElement.Height;
            }
            this.ClassToolControl = this.BgElement;
        }

        /// <summary>
        /// Shrinks the card to fit the owner while keeping its aspect ratio, then picks a random
        /// spot and pulls it back inside the margins. For example, a 1000x800 card (ratio 0.8) on a
        /// 1200x700 owner is capped at height 700-152=548 and width 548/0.8=685. Since 685 is under
        /// 1200, the width cap is skipped. The point and size are then mapped through the inverse
        /// page transform.
        /// </summary>
        private void SetCenter()
        {
            double ratio = RealHeight / RealWidth;
            double targetHorizontalFreeSpace = 56d;
            double targetVerticalFreeSpace = 76d;

            double newRealWidth = RealWidth;
            double newRealHeight = RealHeight;
            if (RealHeight > Owner.ActualHeight - targetVerticalFreeSpace * 2)
            {
                newRealHeight = Owner.ActualHeight - targetVerticalFreeSpace * 2;
                newRealWidth = newRealHeight / ratio;
            }
            if (ratio < 1 && newRealWidth > Owner.ActualWidth)
            {
                newRealWidth = Owner.ActualWidth - targetHorizontalFreeSpace * 2;
                newRealHeight = ratio * newRealWidth;
            }
            Point size = Owner.GetRandomLocation(newRealWidth, newRealHeight, 0.05f);
            if (size.X + newRealWidth > Owner.ActualWidth)
            {
                size.X = Owner.ActualWidth - targetHorizontalFreeSpace - newRealWidth;
            }
            if (size.Y + newRealHeight > Owner.ActualHeight - targetVerticalFreeSpace)
            {
                size.Y = Owner.ActualHeight - targetVerticalFreeSpace - newRealHeight;
            }
            size = PagePara.MatrixInvert.Transform(size);
            Location = size;
            Rect rect = new Rect(Location, new Size(newRealWidth, newRealHeight));
            rect = this.PagePara.Transform.Inverse.TransformBounds(rect);
            viewbox.Width = rect.Width;
            viewbox.Height = rect.Height;
        }

        public override MenuType MenuType => CloneMenuType;

        /// <summary>
        /// Returns null before any page element exists. Off the UI thread, it marshals through
        /// Dispatcher.Invoke because the WPF page element is serialized directly.
        /// </summary>
        private BgImgCardInfo GetCurrentBgImgCardInfo()
        {
            if (BgElement == null) return null;
            if(this.Dispatcher.Thread != Thread.CurrentThread)
            {
                BgImgCardInfo bgImgCardInfo = null;
                this.Dispatcher.Invoke(() =>
                {
                    bgImgCardInfo = new BgImgCardInfo() { BgImgType = this.BgImgType, BgImgCardViewInfo = JsonConvert.SerializeObject(this.BgElement) };
                });
                return bgImgCardInfo;
            }
            return new BgImgCardInfo() { BgImgType = this.BgImgType, BgImgCardViewInfo = JsonConvert.SerializeObject(this.BgElement) };
        }

        public DotOperaType? DotType => null;

        /// <summary>
        /// Fresh id at the given location; _isClone keeps that location on first load instead of
        /// centring. The viewbox gets this card's real size minus the new card's margins, so both
        /// report the same real size.
        /// </summary>
        public IAtom Clone( IAtom srcAtom, Point location)
        {
            string id = Guid.NewGuid().ToString();
            var card = new BgImgCard(this.BgImgType)
            {
                Id = id,
                Location = location,
                SecondType = MateShapeType.bgImageCard,
                PagePara = this.PagePara,
                RealWidth = this.RealWidth,
                RealHeight = this.RealHeight,
                Owner = this.Owner,
                BgImgType = this.BgImgType,
                _isClone = true,
            };
            card.viewbox.Width = this.RealWidth - card.viewbox.Margin.Left - card.viewbox.Margin.Right;
            card.viewbox.Height = this.RealHeight - card.viewbox.Margin.Top - card.viewbox.Margin.Bottom;
            return card;
        }

        /// <summary>
        /// The handler detaches itself, so this runs once.
        /// </summary>
        private void StaveCard_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= StaveCard_Loaded;
            UpdateUI(true);
            // A new whiteboard card waits 200 ms, then on the UI thread saves its rendering, sends
            // a cloud update and records its info.
            if (this.Owner != null && this.Owner.IsWhiteBoard && !this.IsCloudAsync)
            {
                Task.Delay(200).ContinueWith(t =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.SaveFile(BgElement);
                        Owner.CloudUpdate(this);
                        this.UpdateData(GetCurrentBgImgCardInfo());
                    });
                });
            }
            // A cloud-synced card only saves its rendering after the same delay.
            if (this.IsCloudAsync)
            {
                Task.Delay(200).ContinueWith(t =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.SaveFile(BgElement);
                    });
                });
            }
            // Runs before the delayed work, and both flags are cleared right away; the delayed
            // lambdas do not read them.
            this.RaiseCopyAtomAdded(BgElement);
            this.IsCloudAsync = false;
            this._isClone = false;
            if (this.Owner != null && this.Owner.SelectAtom == this)
            {
                Owner.RefleshSeletion();
            }
        }
    }
}
