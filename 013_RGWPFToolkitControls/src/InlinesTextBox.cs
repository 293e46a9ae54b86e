/*
 * Renders the control's text into a templated TextBlock named "Text" as a sequence of Runs,
 * colouring matches of the comma-separated keywords in Word with the "Brushes.Brand.Main" brush.
 * TextChangd does the rebuild and runs when the template is applied, on every TextChanged and on
 * every change of Word. Each pass of its loop cuts one chunk off the front of the text and emits
 * it as a plain run, or as a coloured keyword run, until nothing is left.
 */
using RG.WPF.Toolkit.Controls.Helper;
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace RG.WPF.Toolkit.Controls
{
    public class InlinesTextBox : TextBox
    {
        public static readonly DependencyProperty WordProperty = DependencyProperty.Register("Word", typeof(string), typeof(InlinesTextBox), new PropertyMetadata(string.Empty, new PropertyChangedCallback(OnWordChanged)));

        public string Word
        {
            get { return (string)GetValue(WordProperty); }
            set { SetValue(WordProperty, value); }
        }

        /// <summary>
        /// Stays null until OnApplyTemplate finds the template part; TextChangd does nothing while
        /// it is null.
        /// </summary>
        private TextBlock textBlock = null;
        public InlinesTextBox()
        {


        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Init();
        }

        private void Init()
        {
            TextChanged += InlinesTextBox_TextChanged;
            // If the template has no TextBlock named "Text", this stays null and no runs are ever
            // produced.
            textBlock = GetTemplateChild("Text") as TextBlock;
            TextChangd();
        }


        private void InlinesTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextChangd();
        }

        /// <summary>
        /// Rebuilt from scratch on every text or Word change; does nothing until the template has
        /// supplied the TextBlock, and shows the text as one plain run when Word is blank.
        /// </summary>
        public void TextChangd()
        {
            string txt = Text;
            if (textBlock == null) return;
            textBlock.Inlines.Clear();
            // RemoveEmptyEntries drops blank entries between commas, so each keyword has at least
            // one character and every loop pass consumes text.
            string[] parns = (Word ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (string.IsNullOrWhiteSpace(Word))
            {
                textBlock.Inlines.Add(new Run() { Text = txt });
                return;
            }
            // Looked up through the resource tree on each rebuild; a missing key makes
            // FindResource throw rather than return null.
            Brush dvc2 = FindResource("Brushes.Brand.Main") as Brush;
            int idx = 0;
            while (txt.Length > 0)
            {
                string tmpString = string.Empty;
                int tmpIdx = -1;
                string szF = "";
                int tmpI = -1;
                // The earliest keyword found whose next character is not a letter or digit wins; a
                // keyword at index -1 still reaches the next-character check, which then reads
                // from the start of txt.
                foreach (string part in parns)
                {
                    // The match ignores case, so Word "cat" also matches "CAT" in the text.
                    int partIdx = txt.IndexOf(part, StringComparison.InvariantCultureIgnoreCase);
                    bool isOver = false;
                    // Looks at the character just after the match; a following letter or digit
                    // means the keyword is only the start of a longer word.
                    if (txt.Length > partIdx + part.Length)
                    {
                        isOver = Regex.IsMatch(txt.Substring(partIdx + part.Length, 1), @"^[A-Za-z0-9]+$");
                    }
                    if (partIdx >= 0 && !isOver)
                    {
                        if (tmpIdx == -1 || partIdx < tmpIdx)
                        {
                            tmpIdx = partIdx;
                            szF = part;
                        }
                    }
                    else if (partIdx >= 0 && tmpIdx == -1 && (tmpI == -1 || partIdx < tmpI))
                    {
                        tmpI = partIdx;
                        szF = part;
                    }
                }
                // The keyword starts later in the text, so this pass emits the plain text before
                // it. If the character before the keyword is a letter or digit, the run is
                // extended through the keyword and it is not coloured. Example: Word "at", text
                // "cat at": the first pass emits "cat", then " ", then a coloured "at".
                if (tmpIdx > 0)
                {
                    tmpString = txt.Substring(0, tmpIdx);
                    if (txt.Length > tmpIdx + szF.Length)
                    {
                        string prevC = txt.Substring(tmpIdx - 1, 1);
                        string nextC = txt.Substring(tmpIdx + szF.Length, 1);
                        if (Regex.IsMatch(prevC, @"^[A-Za-z0-9]+$") || Regex.IsMatch(nextC, @"^[A-Za-z0-9]+$"))
                        {
                            tmpString = txt.Substring(0, tmpIdx + szF.Length);
                        }
                    }
                    textBlock.Inlines.Add(new Run() { Text = tmpString, Foreground = textBlock.Foreground });
                }
                else if (tmpIdx == 0)
                {
                    // The text is advanced by the keyword's length, but the coloured run shows the
                    // keyword as written in Word. On the first chunk it is title-cased. Example:
                    // Word "cat", text "cat sat" gives a coloured "Cat" and then a plain " sat".
                    tmpString = txt.Substring(0, szF.Length);
                    if (idx == 0)
                    {
                        szF = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(szF);
                    }
                    textBlock.Inlines.Add(new Run(szF) { Foreground = dvc2 });
                }
                else if (tmpIdx == -1)
                {
                    // No keyword stands alone, so this emits either the rest of the text or
                    // everything through the earliest keyword that is followed by a letter or
                    // digit. Example: Word "cat", text "cats" gives a plain "cat" and then a plain
                    // "s".
                    tmpString = tmpI == -1 ? txt : txt.Substring(0, tmpI + szF.Length);
                    textBlock.Inlines.Add(new Run() { Text = tmpString, Foreground = textBlock.Foreground });
                }
                // Drops exactly the characters emitted this pass. idx counts passes, so only the
                // very first chunk is title-cased.
                txt = txt.Substring(tmpString.Length);
                idx++;
            }
        }

        /// <summary>
        /// A change to Word rebuilds the runs right away; a change to Text takes the TextChanged
        /// path.
        /// </summary>
        private static void OnWordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InlinesTextBox inlinesTextBox = d as InlinesTextBox;
            if (inlinesTextBox != null)
                inlinesTextBox.TextChangd();
        }



    }
}
