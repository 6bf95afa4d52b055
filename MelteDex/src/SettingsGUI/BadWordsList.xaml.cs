/*
 * A WPF control edits the user's warn-word list, kept as one list of Word rows that is bound to
 * WordsList. LoadWords fills the rows from the saved bad and good words plus built-in detected
 * words, and the BadWords and GoodWords getters rebuild both sets from those rows on every read.
 * Adding, removing or toggling a row raises BadWordChanged. With AutoSave on, AddWord saves at
 * once and hooks the row so later toggles save too. Clicking a column header sorts the rows by
 * that column, alternating direction on each click.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SelvaZo;
using MelteDex.Properties;

namespace MelteDex.SettingsGUI
{
    public partial class BadWordsList : UserControl
    {
        /// <summary>
        /// isBad notifies only on a real change, so setting the current value again raises nothing.
        /// </summary>
        private class Word : INotifyPropertyChanged
        {
            public String word       { get; set; }
            private Boolean _isBad;
            public Boolean isBad     {
                get { return _isBad; }
                set { if (value != _isBad) { _isBad = value; InvokePropertyChanged("isBad"); } }
            }
            /// <summary>
            /// Plain auto-property with no notification, so a change shows only after the list is
            /// rebound.
            /// </summary>
            public Boolean isReadOnly{ get; set; }

            private void InvokePropertyChanged(String str)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(str));
            }
            public event PropertyChangedEventHandler PropertyChanged;
        }

        /// <summary>
        /// Single source for both the list view and the BadWords and GoodWords sets.
        /// </summary>
        private List<Word> AllWords;
        public event EventHandler BadWordChanged;

        public static readonly DependencyProperty AutoSaveProperty = DependencyProperty.Register("AutoSave", typeof(Boolean), typeof(BadWordsList), new UIPropertyMetadata(false));
        public Boolean AutoSave       { get { return (Boolean)GetValue(AutoSaveProperty); } 
                                        set { SetValue(AutoSaveProperty, value); } }

        private List<String> DetectedBuiltInWords;
        /// <summary>
        /// Read directly, these fields hold whatever was last computed and can lag behind the rows
        /// until a property getter runs UpdateGoodBad.
        /// </summary>
        public HashSet<String> m_BadWords, m_GoodWords;
        /// <summary>
        /// Each read replaces the set with a new one built from the current rows.
        /// </summary>
        public HashSet<String> BadWords { get { UpdateGoodBad(); return m_BadWords; } private set { m_BadWords = value; } }
        public HashSet<String> GoodWords{ get { UpdateGoodBad(); return m_GoodWords; } private set { m_GoodWords = value; } }

        public BadWordsList()
        {
            InitializeComponent();
            LoadWords();
        }

        public void AddWord(String word, Boolean isBad)
        {
            // Empty or whitespace-only words are ignored, and the stored form is always trimmed.
            if (!String.IsNullOrEmpty(word.Trim()))
            {
                // For example, AddWord(" spam ", false) with an existing "spam" row just clears
                // that row's isBad rather than adding a duplicate.
                var item = (AllWords.FirstOrDefault(p => p.word == word.Trim()));
                if (item != null)
                    item.isBad = isBad;
                else
                {
                    item = new Word { word = word.Trim(), isBad = isBad, isReadOnly = false };
                    AllWords.Add(item);
                    // A new row reports its warn checkbox as the loaded rows do.
                    item.PropertyChanged += new PropertyChangedEventHandler(BadWordsList_PropertyChanged);
                }

                // List<T> sends no change notices, so clearing and resetting DataContext forces
                // the view to re-read the rows.
                WordsList.DataContext = null;
                WordsList.DataContext = AllWords;

                if (AutoSave)
                {
                    // Each call for the same word adds one more Save subscription to that row.
                    item.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
                    Save();
                }
                InvokeBadWordChanged();
            }
        }

        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Checked rows count as bad unless the word is still in DetectedBuiltInWords, and
        /// unchecked rows count as good. For example, with detected words {x} and saved bad {y},
        /// the rows are y and a read-only x, both checked, giving BadWords {y}.
        /// </summary>
        private void UpdateGoodBad()
        {
            // Need to remove built-in bad words that the user has unwarned
            m_BadWords = new HashSet<string>();
            m_GoodWords = new HashSet<string>();
            foreach (Word item in AllWords)
            {
                if (item.isBad)
                {
                    if (!DetectedBuiltInWords.Exists(p => p == item.word))
                        m_BadWords.Add(item.word);
                }
                else
                    m_GoodWords.Add(item.word);
            }
        }

        public void LoadWords()
        {
            AllWords = new List<Word>();
            // A new list is built here so the RemoveAll below changes only this control's copy.
            DetectedBuiltInWords = new List<String>(FacebookThread.policyManager.getDetectedBadWords());
            HashSet<String> badWords, goodWords;
            FacebookThread.policyManager.loadWords(out badWords, out goodWords);
            // Stored through the setters so the loops below can read m_BadWords and m_GoodWords
            // directly; the getters would rebuild the sets from the still-empty rows and return
            // empty sets.
            BadWords = badWords; GoodWords = goodWords;
            DetectedBuiltInWords.RemoveAll(p => badWords.Contains(p)); // dont allow users to release built in bad words
            foreach (String word in m_BadWords)
            {
                AllWords.Add(new Word { word = word, isBad = true, isReadOnly = false });
                AllWords.Last().PropertyChanged += new PropertyChangedEventHandler(BadWordsList_PropertyChanged);
            }

            foreach (String word in m_GoodWords)
            {
                AllWords.Add(new Word { word = word, isBad = false, isReadOnly = false });
                AllWords.Last().PropertyChanged += new PropertyChangedEventHandler(BadWordsList_PropertyChanged);
            }
            // Detected words with no row become checked read-only rows, while those already
            // present, which can only be saved good words here, are locked with their existing
            // unchecked state.
            foreach (var word in DetectedBuiltInWords)
                if (!AllWords.Exists(p => p.word == word))
                {
                    AllWords.Add(new Word { word = word, isBad = true, isReadOnly = true });
                    AllWords.Last().PropertyChanged += new PropertyChangedEventHandler(BadWordsList_PropertyChanged);
                }
                else AllWords.First(p => p.word == word).isReadOnly = true;

            WordsList.DataContext = null;
            WordsList.DataContext = AllWords;
        }

        private void BadWordsList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            InvokeBadWordChanged();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Climbs the visual tree from the clicked button to its ListViewItem to find the row's
            // Word.
            DependencyObject parent = ((Button)sender);
            while (!(parent is ListViewItem)) parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            // The removal raises BadWordChanged but does not call Save, even with AutoSave on.
            AllWords.Remove((parent as ListViewItem).Content as Word);
            WordsList.DataContext = null;
            WordsList.DataContext = AllWords;
            InvokeBadWordChanged();
        }

        private void Save()
        {
            // Reading BadWords and GoodWords rebuilds both sets from the current rows before they
            // are handed over.
            FacebookThread.policyManager.setWords(BadWords, GoodWords);
            FacebookThread.policyManager.SaveAsynch();
        }

        private void InvokeBadWordChanged()
        {
            if (BadWordChanged != null)
                BadWordChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Each flag being true means the next click on that header sorts ascending.
        /// </summary>
        private Boolean wordsToggle = true;
        private Boolean warnToggle = true;
        private Boolean readonlyToggle = true;
        private void WordsList_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is GridViewColumnHeader)
            {
                GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;
                // Headers are matched by their displayed text against the localized strings, and
                // any other header, including one with null Content, sorts by the read-only
                // column.
                if (header.Content != null && header.Content.ToString() == XamlLocalization.Words)
                {
                    if (wordsToggle) 
                            AllWords.Sort(delegate(Word p1, Word p2) { return String.Compare(p1.word, p2.word); });
                    else    AllWords.Sort(delegate(Word p1, Word p2) { return String.Compare(p2.word, p1.word); });
                    wordsToggle = !wordsToggle;
                }
                else if (header.Content != null && header.Content.ToString() == XamlLocalization.Warn)
                {
                    if (warnToggle)
                            AllWords.Sort(delegate(Word p1, Word p2) { return String.Compare(p1.isBad.ToString(), p2.isBad.ToString()); });
                    else    AllWords.Sort(delegate(Word p1, Word p2) { return String.Compare(p2.isBad.ToString(), p1.isBad.ToString()); });
                    warnToggle = !warnToggle;
                }
                else
                {
                    if (readonlyToggle)
                        AllWords.Sort(delegate(Word p1, Word p2) { return String.Compare(p1.isReadOnly.ToString(), p2.isReadOnly.ToString()); });
                    else    AllWords.Sort(delegate(Word p1, Word p2) { return String.Compare(p2.isReadOnly.ToString(), p1.isReadOnly.ToString()); });
                    readonlyToggle = !readonlyToggle;
                }
                WordsList.DataContext = null;
                WordsList.DataContext = AllWords;
            }
        }

        private void WordsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex to -1 raises this event again, and the -1 check then stops it.
            if ((sender as ListView).SelectedIndex != -1) // remove blue highlight of selections
                (sender as ListView).SelectedIndex = -1;
        }

    }
}
