/*
 * Implements the text tool. One TextEditControl, created once, is reused both to type new text and
 * to edit an existing Text atom on the current page. A single click on empty space creates a Text
 * atom and opens the editor there, a single click on an atom selects it, and a double click on a
 * text atom opens it for editing. While the editor is open, the next click finishes the edit.
 * CompleteText turns the editor content into the atom's line array and sends an add, update or
 * delete to the canvas, then hides and clears the editor. The editor is placed in screen space,
 * while atoms keep page coordinates mapped through the page matrix.
 */
using log4net;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Texts;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.WhiteBoard.UIControls;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Extensions;
using System.Windows.Documents;
using System.Speech;

namespace Com.Zenvelin.WhiteBoard.Tools
{
    class TxtTool : IDrawTool
    {
        readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.ToString());

        #region member
        /// <summary>
        /// Set by Start and cleared by Stop. Matrix and MatrixInvert read through it, so they need
        /// a started tool whose canvas has a current page.
        /// </summary>
        private WhiteBoardCanvas ownerCanvas;
        /// <summary>
        /// 输入状态
        /// </summary>
        bool isWriting = false;
        /// <summary>
        /// 正在编辑的文本
        /// </summary>
        TextEditControl textEdit = null;

        /// <summary>
        /// True only inside Stop. CompleteText then passes false as the second argument of
        /// UpdateEnd.
        /// </summary>
        bool isStoping = false;
        /// <summary>
        /// 是否已完成编辑
        /// </summary>
        bool isComplete = false;
        /// <summary>
        /// The atom being created, selected or edited. ResetTool sets it back to null.
        /// </summary>
        IAtom data = null;
        /// <summary>
        /// Set by CompleteText: true after non-empty new text is added, false when new text was
        /// left empty. Editing an existing text leaves it unchanged.
        /// </summary>
        public bool IsAddNew = true;
        IAtomAttribute optionSettings = null;
        #endregion

        #region constructor
        public TxtTool()
        {
            // The editor is built once here and reused for every edit.
            this.CreateEditBorder();
        }
        #endregion

        #region public
        /// <summary>
        /// 编辑文字时选择全部文本
        /// </summary>
        public void SelAllText()
        {
            if (isWriting)
            {
                textEdit.SelectAll();
                textEdit.Focus();
            }
        }

        /// <summary>
        /// 编辑文字时粘贴
        /// </summary>
        public void Paste()
        {
            if (isWriting)
            {
                textEdit.Paste();
            }
        }

        /// <summary>
        /// Starts new text when the editor is detached or hidden, and returns true. Otherwise it
        /// finishes the current text and returns false.
        /// </summary>
        public bool AddNewText(Point point, Point lastPoint = default(Point))
        {
            Matrix invertDM = Matrix;
            // The inverted page matrix maps the screen click into page coordinates for the new
            // atom.
            invertDM.Invert();
            if (textEdit.Parent == null || textEdit.Visibility == Visibility.Hidden)
            {
                this.CreateNewAtom(ref point, invertDM, lastPoint);
                // One translucent editor background is used outside deep color mode. The other is
                // used in deep color mode or when there is no canvas.
                if (OwnerCanvas != null && OwnerCanvas.IsDeepColorMode == false)
                {
                    object color;
                    color = System.Windows.Media.ColorConverter.ConvertFromString("#75DBDBDB");
                    if (color != null)
                    {
                        textEdit.editBorder.Background = new SolidColorBrush((Color)color);
                    }
                }
                else
                {
                    object color;
                    color = System.Windows.Media.ColorConverter.ConvertFromString("#99FFFFFF");
                    if (color != null)
                    {
                        textEdit.editBorder.Background = new SolidColorBrush((Color)color);
                    }
                }
                if (textEdit.Parent == null && OwnerCanvas != null)
                {
                    OwnerCanvas.AddToolControl(textEdit);
                }
                textEdit.Visibility = System.Windows.Visibility.Visible;
                // If the shape is not Text, the cast yields null and UpdateTextBox does nothing.
                this.UpdateTextBox(Data.Shape as Text);
                isWriting = true;
                return true;
            }
            else
            {
                this.CompleteText();
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Inserts value after every interval characters of the original text, stepping past each
        /// inserted copy; no copy is added at the very end. Example: "abcdef", 2, "-" inserts at 2
        /// to give "ab-cdef", then at 5 to give "ab-cd-ef", and stops at 8 because the length is
        /// now 8. interval plus value.Length must be positive for the loop to advance.
        /// </summary>
        public string InsertFormat(string input, int interval, string value)
        {
            for(int i = interval;i< input.Length;input = input.Insert(i, value) , i+=(interval + value.Length))
            {
            }
            return input;
        }

        #region update textedit
        /// <summary>
        /// 显示待编辑的文本框
        /// </summary>
        /// <param name="text"></param>
        void UpdateTextBox(Text text)
        {
            // A null text is ignored. Otherwise isComplete is cleared so that the next
            // CompleteText call does its work.
            if (text == null) return;
            this.isComplete = false;

            this.UpdateTextBoxAttribute(text);

            textEdit.Text = text.StrText;
            if (string.IsNullOrEmpty(textEdit.Text) == false)
            {
                // Puts the caret after the existing text.
                textEdit.SelectionStart = textEdit.Text.Length;
            }

            Point p = text.Location;
            // Under a non-identity page matrix, the location moves into screen space and the font
            // size and padding are multiplied by SlideScal. UpdateTextBoxAttribute has just reset
            // the font size, so the scaling does not compound.
            if (Matrix.IsIdentity == false)
            {
                p = Matrix.Transform(p);
                textEdit.FontSize = OwnerCanvas.SlideScal * textEdit.FontSize;
                textEdit.TextMargin = new Thickness(text.Padding.Left * OwnerCanvas.SlideScal, text.Padding.Top * OwnerCanvas.SlideScal,
                    text.Padding.Right * OwnerCanvas.SlideScal, text.Padding.Bottom * OwnerCanvas.SlideScal);
            }
            else
                textEdit.TextMargin = new Thickness(text.Padding.Left, text.Padding.Top, text.Padding.Right, text.Padding.Bottom);

            // Text with a positive width may grow freely. Other text caps the editor at 20 times
            // the measured font width, plus the margins.
            if (text.Width > 0)
            {
                textEdit.MaxWidth = double.PositiveInfinity;
            }
            else
            {
                var explictwidth = ControlsTool.GetFontWidth(textEdit.FontSize, textEdit.FontFamily?.ToString() ?? "") * 20;
                textEdit.MaxWidth = Math.Round(explictwidth + textEdit.TextMargin.Left + textEdit.TextMargin.Right, 5);
            }
            // The text's scale matrix is included only for unrotated text.
            var bound = this.GetSelectedTextBound(text, text.Rotate == 0);
            if (text.HasSize)
            {
                // Rounding up at the sixth decimal keeps the editor from being a fraction narrower
                // than the text bound. NaN lets the editor size itself.
                textEdit.Width = Math.Ceiling(bound.Width * 1000000) / 1000000;
            }
            else
            {
                textEdit.Width = double.NaN;
            }
            // Rotates about the center of the bound: the matrix moves the center to the origin,
            // rotates, and moves it back.
            Matrix m = Matrix.Identity;
            m.Translate(-bound.Width / 2, -bound.Height / 2);
            m.Rotate(text.Rotate);
            m.Translate(bound.Width / 2, bound.Height / 2);

            textEdit.RenderTransform = new MatrixTransform(m);
            textEdit.SetValue(Canvas.LeftProperty, p.X);
            textEdit.SetValue(Canvas.TopProperty, p.Y);
            textEdit.Visibility = System.Windows.Visibility.Visible;
        }

        void UpdateTextBoxAttribute(Text text)
        {
            textEdit.FontFamily = new FontFamily(text.FontAttr.Font_family);
            textEdit.FontSize = text.FontAttr.Font_size;
            textEdit.Foreground = text.FontAttr.Color;
            textEdit.FontWeight = text.FontAttr.Font_weight;
            textEdit.FontStyle = text.FontAttr.Font_style;
            textEdit.TextDecorations = text.FontAttr.UnderLine ? TextDecorations.Underline : null;
            // Foreground is also set through the TextBlock attached property.
            textEdit.SetValue(TextBlock.ForegroundProperty, text.FontAttr.Color);

            textEdit.TextAlignment = text.FontAttr.Text_align;

            textEdit.Background = text.FontAttr.Fill;

            textEdit.VerticalContentAlignment = VerticalAlignment.Center;
        }
        #endregion
        #region complate text and Add or change atom

        /// <summary>
        /// Runs once per edit. Existing text takes the update path, which deletes the text when the
        /// editor is empty. New text is added only if the editor holds something. Afterwards
        /// z-order is reset, the canvas is told the edit ended, and the tool resets.
        /// </summary>
        void CompleteText(Atom atom = null)
        {
            if (isComplete == false)
            {
                isComplete = true;
                // The atom argument is used only when no atom is in progress.
                if (Data == null)
                {
                    Data = atom;
                }
                if (Data != null)
                {
                    // This cast throws if the shape is not a Text.
                    Text text = (Text)Data.Shape;
                    if (text.IsEditing)
                    {
                        this.UpdateOldText(text);
                        text.Geometry = null;
                        text.Dirty = true;
                    }
                    else if (textEdit.Text.Length > 0)
                    {
                        this.AddNewText(text);
                        IsAddNew = true;
                    }
                    else
                    {
                        IsAddNew = false;
                    }
                    // Returns the atom, and any LineShape atoms united with it, to z-index 0.
                    Panel.SetZIndex(Data as UIElement, 0);

                    foreach(var child in Data.Shape.UnionAtoms)
                    {
                        if(child.Shape is LineShape)
                        {
                            Panel.SetZIndex(child as UIElement, 0);
                        }
                    }
                }

                if (OwnerCanvas != null)
                {
                    OwnerCanvas.UpdateEnd(Data, !isStoping);
                }

                this.ResetTool();
            }
        }

        void AddNewText(Text text)
        {
            // Splits the editor text on CRLF and trims trailing spaces, with a Tbreak between
            // lines. Example: "ab \r\ncd" becomes "ab", Tbreak, "cd".
            string[] TextArray = textEdit.Text.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            text.StrArray.Clear();
            foreach (var item in TextArray)
            {
                if (text.StrArray.Count > 0)
                {
                    text.StrArray.Add(new Tbreak());
                }
                text.StrArray.Add(item.TrimEnd());
            }
            text.FontAttr.Font_family = textEdit.FontFamily.ToString();
            // Only texts of 20 or more characters get a fixed width. It is taken from the editor
            // and divided by SlideScal to get page units.
            if (textEdit.Text.Length >= 20)
            {
                text.ActualWidth = textEdit.TextWidth / OwnerCanvas.SlideScal;
            }

            // Clears the selection before the add is registered.
            OwnerCanvas.CleanSelect();
            if (Data != null)
            {
                OwnerCanvas.OperaAtom(Data, ActionType.add);
            }
            this.log.DebugFormat("AddNewText:{0}", textEdit.Text);
        }
        /// <summary>
        /// Writes the editor content back into an existing text and registers an update, or
        /// registers a delete when the editor is empty. It then corrects the location so the text
        /// keeps its rotation pivot.
        /// </summary>
        void UpdateOldText(Text text)
        {
            Data.Clone();
            if (textEdit.Text.Length > 0)
            {
                string[] TextArray = textEdit.Text.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                text.StrArray.Clear();
                foreach (var item in TextArray)
                {
                    if (text.StrArray.Count > 0)
                    {
                        text.StrArray.Add(new Tbreak());
                    }
                    text.StrArray.Add(item.TrimEnd());
                }
                //检查并修复文本框宽度
                if (text.Width < 0 || textEdit.Text.Length >= 20)
                {
                    text.ActualWidth = textEdit.TextWidth / OwnerCanvas.SlideScal;
                }

                text.IsEditing = false;
                Data.Dirty = true;
                OwnerCanvas.OperaAtom(Data, ActionType.update);
            }
            else
            {
                if (Data == null)
                {
                    OwnerCanvas.OperaAtom(OwnerCanvas.SelectAtom, ActionType.DeleteList);
                }
                else
                {
                    OwnerCanvas.OperaAtom(Data, ActionType.delete);
                }
            }

            //保存当前的边界范围
            var bound = new Rect(this.Matrix.Transform(text.Location), textEdit.RenderSize);
            bound = new MatrixTransform(this.Matrix).Inverse.TransformBounds(bound);

            // Shifts the location by how far the new center moves when rotated about the old
            // center, then rotates the shape about that shifted point. With Rotate 0 the shift is
            // zero and the transform is an identity.
            if (!text.Bound.IsEmpty)
            {
                var center = text.Bound.Center();
                var rotateMatrix = new Matrix();
                rotateMatrix.RotateAt(text.Rotate, center.X, center.Y);
                var ptTxt = rotateMatrix.Transform(bound.Center());
                var delta = ptTxt - bound.Center();
                text.Location += delta;
                rotateMatrix = new Matrix();
                rotateMatrix.RotateAt(text.Rotate, ptTxt.X, ptTxt.Y);
                text.AtomAttr.ShapeTransform.Matrix = rotateMatrix;
            }
        }

        /// <summary>
        /// Builds a Text atom at the click, or at lastPoint when one is given. The point moves 6
        /// right and up by 0.6 of the default font size before it is mapped into the page. Because
        /// point is passed by ref, the caller sees the adjusted value.
        /// </summary>
        void CreateNewAtom(ref Point point, Matrix tmatrix, Point lastPoint)
        {
            Text text = new Text();
            text.Owner = OwnerCanvas;
            Data = new Atom(text);
            text.FontAttr.Font_style = FontStyles.Normal;
            //修正文本框的位置
            if(lastPoint!=default(Point))
            {
                lastPoint.Offset(6, -text.FontAttr.Font_size * 0.6);
                point = lastPoint;
            }
            else
            {
                point.Offset(6, -text.FontAttr.Font_size * 0.6);
            }
            Data.Location = tmatrix.Transform(point);
            if (optionSettings != null)
            {
                text.FontAttr.Color = optionSettings.FontAttr.Color;
                text.FontAttr.Font_size = optionSettings.FontAttr.Font_size;
                text.FontAttr.Font_family = optionSettings.FontAttr.Font_family;
                text.FontAttr.Font_weight = optionSettings.FontAttr.Font_weight;
                text.FontAttr.Font_style = optionSettings.FontAttr.Font_style;
                text.FontAttr.UnderLine = optionSettings.FontAttr.UnderLine;
            }
            // Outside deep color mode the color is forced to black, overriding the option
            // settings.
            if(OwnerCanvas.IsDeepColorMode==false)
            {
                text.FontAttr.Color = new SolidColorBrush(Colors.Black);
            }
            // Divides by SlideScal to store the size in page units. At SlideScal 2, a size of 20
            // is passed as 10.
            text.UpdateFontSize(text.FontAttr.Font_size / OwnerCanvas.SlideScal);

        }
        #endregion
        #region  mouse event
        /// <summary>
        /// Opens the editor over an existing text. Marking the text as editing sends CompleteText
        /// down the update path, and the atom is deselected while it is edited.
        /// </summary>
        bool EditText(IAtom atom)
        {
            if (textEdit.Parent == null)
            {
                OwnerCanvas.AddToolControl(textEdit);
                textEdit.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                textEdit.Visibility = System.Windows.Visibility.Visible;
                // Makes TextEdit_SizeChanged skip the next two size changes, so they are not
                // copied into the selected text.
                this.sizeChangeCount = 2;
                textEdit.Focus();
            }
            Text text = (Text)atom.Shape;
            this.UpdateTextBox(text);
            text.IsEditing = true;
            isWriting = true;
            this.SelectText(atom, false);
            return true;
        }

        /// <summary>
        /// Always returns false, so when Down selects an atom it reports the click as unhandled.
        /// </summary>
        bool SelectText(IAtom atom, bool isSelect = true)
        {
            atom.IsSelected = isSelect;
            OwnerCanvas.RefleshSeletion();
            return false;
        }

        /// <summary>
        /// isComplete stays true until UpdateTextBox opens the next edit.
        /// </summary>
        void ResetTool()
        {
            textEdit.Visibility = System.Windows.Visibility.Hidden;
            textEdit.Clear();
            Data = null;
            isWriting = false;
        }

        /// <summary>
        /// Acts only when there is a current page and no edit in progress. A hit atom takes over
        /// the selection. A miss clears the previous selection and starts new text, and returns
        /// true only if that new text opened.
        /// </summary>
        bool Down(Point point)
        {
            if (OwnerCanvas != null && OwnerCanvas.CurPage != null)
            {
                if (isWriting == false)
                {
                    IAtom atom = OwnerCanvas.CurPage.Hit(point, ShapeType.none);

                    if (atom != null)
                    {
                        if (Data != null)
                        {
                            Data.IsSelected = false;
                        }
                        Data = atom;
                        return this.SelectText(Data, true);
                    }
                    else
                    {
                        if (Data != null)
                        {
                            this.SelectText(Data, false);
                            Data = null;
                        }
                        if (this.AddNewText(point))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            return false;
        }
        #endregion

        #region inputtype properties
        public InkType InkType
        {
            get { return InkType.text; }
        }
        #endregion
        #region matrix algorithm

        /// <summary>
        /// Page-to-screen matrix of the current page. Reading it requires OwnerCanvas and CurPage
        /// to be set.
        /// </summary>
        public Matrix Matrix
        {
            get
            {
                return this.OwnerCanvas.CurPage.PagePara.Matrix;
            }
        }

        public Matrix MatrixInvert
        {
            get
            {
                return this.OwnerCanvas.CurPage.PagePara.MatrixInvert;
            }
        }
        #endregion

        #region idraw interface
        public IAtom Data
        {
            get
            {
                return data;
            }

            set
            {
                data = value;
            }
        }

        public bool WindowMousePenetration
        {
            get { return false; }
        }

        public WhiteBoardCanvas OwnerCanvas
        {
            get
            {
                return ownerCanvas;
            }

            set
            {
                ownerCanvas = value;
            }
        }

        public IAtomAttribute OptionSettings
        {
            get
            {
                return this.optionSettings;
            }
            set
            {
                this.optionSettings = value;
            }
        }

        void IDrawTool.Start(WhiteBoardCanvas framework)
        {
            // A null canvas throws.
            if (framework == null)
                throw new ArgumentNullException();
            OwnerCanvas = framework;

            if (OwnerCanvas != null)
                OwnerCanvas.Cursor = Cursors.IBeam;

            // A WPF element can have only one logical parent, so the editor leaves its old panel
            // before joining this canvas, hidden.
            if (textEdit.Parent != null)
                (textEdit.Parent as Panel).Children.Remove(textEdit);

            OwnerCanvas.AddToolControl(textEdit);
            textEdit.Visibility = System.Windows.Visibility.Hidden;
        }

        void IDrawTool.Stop()
        {
            if (OwnerCanvas != null)
            {
                // Finishes any pending text with isStoping set, then hides the editor, restores
                // the cursor and detaches the canvas.
                this.isStoping = true;
                this.CompleteText();
                if (textEdit.Parent != null)
                    textEdit.Visibility = System.Windows.Visibility.Hidden;
                OwnerCanvas.Cursor = Cursors.Arrow;
                OwnerCanvas.Cursor = null;
                OwnerCanvas = null;
                this.isStoping = false;
            }
        }
        /// <summary>
        /// 若返回true则表示成功新建文本，无法再次处理事件
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public bool MouseDown(Point pt, bool isDouble = false)
        {
            try
            {
                // While writing, a click only finishes the current text and is reported as
                // unhandled.
                if (isWriting)
                {
                    this.CompleteText();
                    return false;
                }
                if (isDouble == false)
                {
                    if (this.Down(pt))
                    {
                        return true;
                    }
                }
                else
                {
                    // A double click looks only for text atoms.
                    this.Data = OwnerCanvas.CurPage.Hit(pt, ShapeType.text);
                    if (Data != null && Data.Shape is Text)
                    {
                        this.EditText(Data);
                        Data.InvalidateVisual();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and the method returns false.
                log.Error("IDrawTool.MouseDown", ex);
            }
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
            // Finishes the text only if an edit is open.
            if (isWriting)
            {
                isWriting = false;
                this.CompleteText();
            }
        }

        #endregion
        #region actual text size fix
        /// <summary>
        /// 创建控制文本尺寸的框
        /// </summary>
        private void CreateEditBorder()
        {
            textEdit = new TextEditControl();
            textEdit.SizeChanged += new SizeChangedEventHandler(TextEdit_SizeChanged);
            // The high z-index keeps the editor above the page's atoms.
            Panel.SetZIndex(textEdit, 99999);
        }

        private Rect GetSelectedTextBound(Text text, bool useTransform)
        {
            Rect rect = Rect.Empty;
            // Applies the text's scale matrix only when useTransform is set and that matrix is not
            // an identity, then maps the result through the page matrix into screen space.
            rect = !useTransform || text.ScaleMatrix.IsIdentity ? text.Bound : new MatrixTransform(text.ScaleMatrix).TransformBounds(text.Bound);
            return new MatrixTransform(Matrix).TransformBounds(rect);
        }

        /// <summary>
        /// Number of upcoming SizeChanged events to ignore. It starts at 2 and returns to 2 when an
        /// attached editor opens an existing text.
        /// </summary>
        int sizeChangeCount = 2;
        /// <summary>
        /// After the skips, copies the editor's actual size into the RenderSize of the canvas's
        /// selected text, undoing only the page matrix's scale. Example: with M11 and M22 at 2, a
        /// 200x40 editor gives 100x20. ShowAtomMenu is set to false and then true once the new size
        /// is stored.
        /// </summary>
        private void TextEdit_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sizeChangeCount > 0)
            {
                sizeChangeCount--;
                return;
            }

            var ownerCanvas = OwnerCanvas;
            if (OwnerCanvas == null)
                return;
            if (OwnerCanvas.SelectAtom != null)
            {
                var text = OwnerCanvas.SelectAtom.Shape as Text;
                if (text != null)
                {
                    if (text.RenderSize.Width != textEdit.ActualWidth ||
                        text.RenderSize.Height != textEdit.ActualHeight)
                    {
                        Point p = new Point(textEdit.ActualWidth, textEdit.ActualHeight);
                        if (text.PagePara.Matrix.M11 != 1 ||
                            text.PagePara.Matrix.M22 != 1)
                        {
                            var matrix = new Matrix(text.PagePara.Matrix.M11, 0, 0, text.PagePara.Matrix.M22, 0, 0);
                            matrix.Invert();
                            p = matrix.Transform(p);
                        }
                        text.RenderSize = new Rect(text.RenderSize.X, text.RenderSize.Y, p.X, p.Y);
                        ownerCanvas.ShowAtomMenu = false;
                        ownerCanvas.ShowAtomMenu = true;
                    }
                }
            }
        }
        #endregion
    }
}
