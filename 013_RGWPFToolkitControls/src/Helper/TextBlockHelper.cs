/*
 * Splits a TextBlock's text into runs so that the terms given in HighlightText are drawn with the
 * highlight brushes. HighlightText inherits, so setting it on a container reaches descendant
 * TextBlocks. Each change of it rebuilds the Inlines from the current Text. HighlightBackground
 * and HighlightForeground have no callback of their own and are read only during that rebuild.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace RG.WPF.Toolkit.Controls.Helper
{
    /// <summary>
    /// TextBlock文本块助手
    /// </summary>
    public class TextBlockHelper
    {
        /// <summary>
        /// 高亮文本的注册
        /// </summary>
        public static readonly DependencyProperty HighlightTextProperty = DependencyProperty.RegisterAttached(
            "HighlightText", typeof (string), typeof (TextBlockHelper),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.Inherits,
                OnTextBlockHelperChanged));

        public static string GetHighlightText(DependencyObject obj)
        {
            return (string) obj.GetValue(HighlightTextProperty);
        }

        public static void SetHighlightText(DependencyObject obj, string value)
        {
            obj.SetValue(HighlightTextProperty, value);
        }

        /// <summary>
        /// Text is read before Inlines are cleared, because clearing the inlines empties Text.
        /// Blank or whitespace text leaves the TextBlock empty.
        /// </summary>
        private static void OnTextBlockHelperChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = d as TextBlock;
            if (textBlock != null)
            {
                string originText = textBlock.Text;
                textBlock.Inlines.Clear();
                //原文本为空时，不进行高亮处理
                if (string.IsNullOrWhiteSpace(originText))
                    return;
                // The metadata default is an empty string; an explicit null value is treated as
                // empty.
                string highLightText = e.NewValue as string;
                //高亮文本为空的情况
                if (string.IsNullOrWhiteSpace(highLightText))
                {
                    textBlock.Inlines.Add(new Run {Text = originText});
                    return;
                }
                //高亮文本不为空的情况,按照换行符拆分为多个高亮段落
                string[] highLiteArrays = highLightText.Trim().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // Each pass emits one run and cuts it off the front of the text, so the loop ends
                // once all text has been emitted. Example: with text Hello World and the term
                // world, the first pass emits plain Hello with its trailing space, and the second
                // finds the term at 0 and emits World highlighted, keeping the text's own casing.
                while (originText.Length > 0)
                {
                    string str = string.Empty;
                    int index = -1;
                    //匹配高亮段落
                    foreach (var item in highLiteArrays)
                    {
                        // The term found earliest in the text wins; on a tie the first listed
                        // term wins. With terms "cd","ab" and text "abcd", "ab" is highlighted,
                        // then "cd".
                        int itemIndex = originText.IndexOf(item, System.StringComparison.InvariantCultureIgnoreCase);
                        // When no term matches, index stays -1 and the remaining text becomes
                        // one plain run.
                        if (itemIndex >= 0 && (index == -1 || itemIndex < index))
                        {
                            index = itemIndex;
                            highLightText = item;
                        }
                    }
                    // A match later in the text first emits the plain text before it; the match
                    // itself is handled on the next pass at index 0.
                    if (index > 0)
                    {
                        str = originText.Substring(0, index);
                        textBlock.Inlines.Add(new Run { Text = str, Foreground = textBlock.Foreground });
                    }
                    else if (index == 0)
                    {
                        // Compared by reference with the shared Brushes.Transparent, which is the
                        // default, so an unset highlight foreground falls back to the TextBlock's
                        // own foreground.
                        Brush forbrush = GetHighlightForeground(textBlock);
                        Brush backbrush = GetHighlightBackground(textBlock);
                        if (forbrush == Brushes.Transparent)
                            forbrush = textBlock.Foreground;
                        // The highlighted run takes the term's length of characters from the
                        // original text.
                        str = originText.Substring(0, highLightText.Length);
                        textBlock.Inlines.Add(new Run { Text = str, Foreground = forbrush, Background=backbrush });
                    }
                    else if (index == -1)
                    {
                        str = originText;
                        textBlock.Inlines.Add(new Run { Text = str, Foreground = textBlock.Foreground });
                    }
                    originText = originText.Substring(str.Length);
                }
            }
        }

        /// <summary>
        /// 被高亮的文本的背景色
        /// </summary>
        public static readonly DependencyProperty HighlightBackgroundProperty = DependencyProperty.RegisterAttached(
            "HighlightBackground", typeof (Brush), typeof (TextBlockHelper),
            new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.Inherits));

        public static Brush GetHighlightBackground(DependencyObject obj)
        {
            return (Brush) obj.GetValue(HighlightBackgroundProperty);
        }

        public static void SetHighlightBackground(DependencyObject obj, Brush value)
        {
            obj.SetValue(HighlightBackgroundProperty, value);
        }

        /// <summary>
        /// 被高亮的文本的前景色（为透明时使用文本块自身的前景色）
        /// </summary>
        public static readonly DependencyProperty HighlightForegroundProperty = DependencyProperty.RegisterAttached(
            "HighlightForeground", typeof (Brush), typeof (TextBlockHelper),
            new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.Inherits));

        public static Brush GetHighlightForeground(DependencyObject obj)
        {
            return (Brush) obj.GetValue(HighlightForegroundProperty);
        }

        public static void SetHighlightForeground(DependencyObject obj, Brush value)
        {
            obj.SetValue(HighlightForegroundProperty, value);
        }
    }
}
