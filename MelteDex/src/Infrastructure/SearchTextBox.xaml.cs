/*
 * A search box control that filters a bound collection view and raises events for typing and for
 * search requests. Each text change stores the trimmed-free text that FilterTextPredicate matches
 * against, and refreshes the view when one is attached and FilterMode is on. The Enter key, the
 * search button and the border click all raise SearchClicked.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace MelteDex.Infrastructure
{
    /// <summary>
    /// Interaction logic for SearchTextBox.xaml
    /// </summary>
    public partial class SearchTextBox : UserControl
    {
        /// <summary>
        /// Never null: an empty box stores string.Empty, and FilterTextPredicate then lets every
        /// item through.
        /// </summary>
        private string m_FilterText = string.Empty;
        /// <summary>
        /// Write-only. The caller sets it and is expected to install FilterTextPredicate as the
        /// view's filter, since Refresh re-runs that filter.
        /// </summary>
        private ICollectionView m_CollectionView;

        /// <summary>
        /// Defaults to true, so typing refreshes the view unless a caller turns this off.
        /// </summary>
        public static readonly DependencyProperty FilterModeProperty = DependencyProperty.Register(
            "FilterMode", typeof(bool), typeof(SearchTextBox), new UIPropertyMetadata(true));

        public SearchTextBox()
        {
            InitializeComponent();
        }

        public ICollectionView CollectionView
        {
            set { m_CollectionView = value; }
        }

        /// <summary>
        /// Matches case-insensitively on a substring of the item's ToString, with the filter text
        /// trimmed. For example, a filter of " ann " matches "Joanna". A null item passes only when
        /// the filter is empty.
        /// </summary>
        public bool FilterTextPredicate(object obj)
        {
            bool returnValue = false;
            if (string.IsNullOrEmpty(m_FilterText))
            {
                returnValue = true;
            }
            else if (obj != null)
            {

                returnValue = (obj.ToString().IndexOf(m_FilterText.Trim(), 0, StringComparison.InvariantCultureIgnoreCase) != -1) ? true : false;
            }
            return returnValue;
        }

        public string Text
        {
            get
            {
                return searchTxt.Text;
            }
            set
            {
                searchTxt.Text = value;
            }
        }

        public event EventHandler TextChanged;

        public event EventHandler SearchClicked;

        [Category("Specific Properties")]
        public bool FilterMode
        {
            get { return (bool)GetValue(FilterModeProperty); }
            set { SetValue(FilterModeProperty, value); }
        }

        private void searchTxt_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(searchTxt.Text))
            {
                m_FilterText = string.Empty;
            }
            else
            {
                m_FilterText = searchTxt.Text;
            }

            if ((m_CollectionView != null) && FilterMode)
            {
                // Shows the wait cursor before Refresh, which re-applies the filter to every item
                // and can take a while on large lists.
                WPFHelper.BeginWaitCursor(m_CollectionView, Cursor);
                m_CollectionView.Refresh();
            }

            // The event fires even when no view is attached or FilterMode is off.
            if (this.TextChanged != null)
            {
                TextChanged(this, EventArgs.Empty);
            }
        }

        private void searchButton_Click(object sender, EventArgs e)
        {
            if (SearchClicked != null)
            {
                SearchClicked(this, EventArgs.Empty);
            }
        }

        private void searchTxt_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter behaves exactly like clicking the search button.
                searchButton_Click(sender, e);
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            searchButton_Click(sender, e);
        }
    }
}
