/*
 * Shows text as a series of runs. Words to mark are drawn with the marking brushes, and any
 * "[...]" span is drawn bold without its brackets. The words come from the attached MarkWords
 * lists on this control and on every visual ancestor, split on spaces. A change to Text rebuilds
 * the runs at once. A change to MarkWords on an ancestor rebuilds each MarkTextBlock below it
 * later, at Background priority.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace MelteDex.Infrastructure
{
    class MarkTextBlock : TextBlock
    {
        /// <summary>
        /// Attached so it can be set on any ancestor element. Its change callback, Refresh,
        /// rebuilds the blocks it affects.
        /// </summary>
        public static readonly DependencyProperty MarkWordsProperty =
            DependencyProperty.RegisterAttached("MarkWords", typeof(List<string>), typeof(MarkTextBlock),
                                                new UIPropertyMetadata(null, Refresh));

        public static readonly DependencyProperty MarkWordsForegroundProperty =
            DependencyProperty.Register("MarkWordsForeground", typeof(Brush), typeof(MarkTextBlock), new UIPropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty MarkWordsBackgroundProperty =
            DependencyProperty.Register("MarkWordsBackground", typeof(Brush), typeof(MarkTextBlock), new UIPropertyMetadata(null));

        /// <summary>
        /// Separate from TextBlock.Text. What is displayed comes only from the Inlines that
        /// CreateDocument builds from this value.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(MarkTextBlock), new UIPropertyMetadata(string.Empty, CreateDocument));

        /// <summary>
        /// Walks from this control up the visual tree and gathers every word from each element's
        /// MarkWords, splitting entries on spaces. For example, a parent holding "red car" adds
        /// "red" and "car". Duplicates are kept.
        /// </summary>
        private List<string> MarkWords
        {
            get
            {
                DependencyObject element = this;
                var list = new List<string>();
                while (element != null)
                {
                    if (GetMarkWords(element) != null)
                        foreach (var words in GetMarkWords(element))
                        {
                            string[] multipleWords = words.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string word in multipleWords)
                                list.Add(word);
                        }
                    
                    element = VisualTreeHelper.GetParent(element);
                }
                return list;
            }
        }

        public static List<string> GetMarkWords(DependencyObject obj)
        {
            return (List<string>)obj.GetValue(MarkWordsProperty);
        }

        public static void SetMarkWords(DependencyObject obj, List<string> value)
        {
            obj.SetValue(MarkWordsProperty, value);
        }

        public Brush MarkWordsForeground
        {
            get
            {
                return (Brush)GetValue(MarkWordsForegroundProperty);
            }
            set
            {
                SetValue(MarkWordsForegroundProperty, value);
            }
        }

        public Brush MarkWordsBackground
        {
            get
            {
                return (Brush)GetValue(MarkWordsBackgroundProperty);
            }
            set
            {
                SetValue(MarkWordsBackgroundProperty, value);
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        private static void Refresh(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is MarkTextBlock)
            {
                (sender as MarkTextBlock).Refresh();
                return;
            }

            // When the owner is not a MarkTextBlock, this waits until Background priority and then
            // rebuilds each MarkTextBlock among the owner's visual descendants.
            sender.Dispatcher.BeginInvoke(new Action(delegate
            {
                var texts = WPFHelper.FindVisualChildrenOfType<MarkTextBlock>(sender);

                foreach (var text in texts)
                    text.Refresh();
            }), DispatcherPriority.Background);
        }
        
        /// <summary>
        /// Rebuilds Inlines from Text. It collects the marked words plus each "[...]" span, then
        /// repeatedly emits the plain text before the earliest match, emits the match as its own
        /// run and continues on the remainder.
        /// </summary>
        private static void CreateDocument(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var block = (sender as MarkTextBlock);
            var text = block.Text ?? string.Empty;

            block.Inlines.Clear();
            var words = new List<string>(block.MarkWords);
            // Each bracketed span is added with its brackets. An opening bracket with no closing
            // bracket after it ends the scan.
            int indexStart = text.IndexOf('[');
            if (indexStart != -1)
            {
                int indexEnd = text.IndexOf(']', indexStart);
                while (indexEnd != -1)
                {
                    words.Add(text.Substring(indexStart, indexEnd - indexStart + 1));
                    indexStart = text.IndexOf('[', indexEnd);
                    if (indexStart == -1)
                        break;
                    
                    indexEnd = text.IndexOf(']', indexStart);
                }
            }

            int indexFirst = text.Length;
            while (!string.IsNullOrEmpty(text))
            {
                var willWrite = string.Empty;
                // The earliest case-insensitive match in the remaining text wins. On a tie the
                // word listed first is kept, because the comparison is strict. Worked case: with
                // no marked words, "a [b] c" gives words ["[b]"] and a match at 2, so the runs are
                // "a ", bold "b", then " c".
                foreach (string word in words)
                {
                    int index = text.ToLower().IndexOf(word.ToLower());
                    if (index == -1)
                        index = text.Length;

                    if (index < indexFirst && index + word.Length <= indexFirst)
                    {
                        indexFirst = index;
                        willWrite = text.Substring(index, word.Length);
                    }
                }

                if (indexFirst == text.Length)
                {
                    block.Inlines.Add(new Run(text));
                    text = string.Empty;
                }
                else
                {
                    // willWrite is cut from text, so the marked run keeps the casing of the text,
                    // not of the word.
                    block.Inlines.Add(new Run(text.Remove(indexFirst)));
                    if (willWrite.StartsWith("["))
                        block.Inlines.Add(new Run(willWrite.Replace("[", "").Replace("]", "")) { FontWeight = FontWeights.Bold });
                    else
                        block.Inlines.Add(new Run(willWrite) { Foreground = block.MarkWordsForeground, Background = block.MarkWordsBackground });
                    // Drops the plain prefix and the match together. With indexFirst 2 and "[b]",
                    // five characters are removed.
                    text = text.Remove(0, indexFirst + willWrite.Length);
                }
                indexFirst = text.Length;
            }
            // Only a build that had words to match counts as done, so RefreshIfNotInitialized
            // still rebuilds after an earlier build that found no words.
            if (words.Count > 0)
                block.isInitialized = true;
        }

        private bool isInitialized;
        public void RefreshIfNotInitialized()
        {
            if (!isInitialized)
                CreateDocument(this, default(DependencyPropertyChangedEventArgs));
        }

        public void Refresh()
        {
            CreateDocument(this, default(DependencyPropertyChangedEventArgs));
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Queued at Background priority, so the rebuild runs after work of higher priority,
            // when the ancestors' MarkWords may be reachable.
            Dispatcher.BeginInvoke(new Action(RefreshIfNotInitialized),
                                            DispatcherPriority.Background);
        }
    }
}
