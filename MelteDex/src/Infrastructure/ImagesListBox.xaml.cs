/*
 * A user control that shows a list of users (an ICollectionView) in a list named list, inside a
 * horizontal scroll viewer with RepeatButtons named left and right. When SelectionNotAvailable is
 * true, the selection is cleared as the mouse leaves, unless a context menu was opened over an
 * image. When it is false, the code puts the first item back whenever the selection is emptied or
 * the collection changes. The control raises PropertyChanged for IsEmpty when the collection is
 * replaced or changes, and UserDoubleClicked when an image is double-clicked.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SelvaZo;

namespace MelteDex.Infrastructure
{
    /// <summary>
    /// Interaction logic for ImagesListBox.xaml
    /// </summary>
    public partial class ImagesListBox : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to true. When true, the selection is
        /// temporary and cleared when the mouse leaves. When false, the list always keeps an item
        /// selected.
        /// </summary>
        public static readonly DependencyProperty SelectionNotAvailableProperty =
            DependencyProperty.Register("SelectionNotAvailable", typeof(bool), typeof(ImagesListBox),
            new UIPropertyMetadata(true));

        public static readonly DependencyProperty ContainerStyleProperty =
            DependencyProperty.Register("ContainerStyle", typeof(Style), typeof(ImagesListBox),
            new UIPropertyMetadata(null, new PropertyChangedCallback(ContainerStyleChange)));

        public static readonly DependencyProperty DisplayScrollBarProperty =
            DependencyProperty.Register("DisplayScrollBar", typeof(bool), typeof(ImagesListBox),
            new UIPropertyMetadata(true));

        public static readonly DependencyProperty UsersProperty =
            DependencyProperty.Register("Users", typeof(ICollectionView), typeof(ImagesListBox),
            new UIPropertyMetadata(null, new PropertyChangedCallback(OnUsersListChanged)));

        public static readonly DependencyProperty SelectedUserProperty =
            DependencyProperty.Register("SelectedUser", typeof(UIUser), typeof(ImagesListBox),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Set when a context menu opens over an Image. It stops OnMouseLeave from clearing the
        /// selection, and it is reset only in OnLostMouseCapture.
        /// </summary>
        private bool openedContextMenu;

        public ImagesListBox()
        {
            InitializeComponent();
        }


        /// <summary>
        /// The selection is cleared here only if the pointer is no longer over the control, so the
        /// selection made for the context menu's item is not lost.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            if (SelectionNotAvailable)
            {
                if (!IsMouseOver)
                {
                    list.SelectedIndex = -1;
                }
                openedContextMenu = false;
            }
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);
            if (SelectionNotAvailable)
            {
                if (e.OriginalSource is Image)
                {
                    openedContextMenu = true;
                }
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (SelectionNotAvailable && !openedContextMenu)
            {
                list.SelectedIndex = -1;
            }
        }

        public bool SelectionNotAvailable
        {
            get
            {
                return (bool)GetValue(SelectionNotAvailableProperty);
            }
            set
            {
                SetValue(SelectionNotAvailableProperty, value);
            }
        }

        public Style ContainerStyle
        {
            get
            {
                return (Style)GetValue(ContainerStyleProperty);
            }
            set
            {
                SetValue(ContainerStyleProperty, value);
            }
        }

        /// <summary>
        /// A null new value is ignored, so the inner list keeps the last non-null style it was
        /// given.
        /// </summary>
        private static void ContainerStyleChange(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ImagesListBox listBox = (ImagesListBox)sender;
            if (e.NewValue != null)
            {
                listBox.list.ItemContainerStyle = (Style)e.NewValue;
            }
        }

        [Category("Specific Properties")]
        public bool DisplayScrollBar
        {
            get
            {
                return (bool)GetValue(DisplayScrollBarProperty);
            }
            set
            {
                SetValue(DisplayScrollBarProperty, value);
            }
        }

        [Category("Specific Properties")]
        public ICollectionView Users
        {
            get
            {
                return (ICollectionView)GetValue(UsersProperty);
            }
            set
            {
                SetValue(UsersProperty, value);
            }
        }

        [Category("Specific Properties")]
        public UIUser SelectedUser
        {
            get
            {
                return (UIUser)GetValue(SelectedUserProperty);
            }
            set
            {
                SetValue(SelectedUserProperty, value);
            }
        }

        /// <summary>
        /// Reports true when no collection is bound. Listeners learn of changes only through the
        /// PropertyChanged calls in OnUsersListChanged and Users_CollectionChanged.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                bool result = true;
                if (this.Users != null)
                {
                    result = this.Users.IsEmpty;
                }
                return result;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event UserEventHandler UserDoubleClicked;

        void InvokePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #region Event handlers
        /// <summary>
        /// Fires only when the double-click started on an Image and a user is selected.
        /// Double-clicks on item padding or on empty space raise nothing.
        /// </summary>
        private void list_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (UserDoubleClicked != null && SelectedUser != null)
            {
                if (e.OriginalSource is Image)
                {
                    UserDoubleClicked(SelectedUser);
                }
            }
        }

        /// <summary>
        /// In keep-a-selection mode, any change that adds no item (a pure deselection) forces the
        /// selection back to index 0.
        /// </summary>
        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!SelectionNotAvailable && e.AddedItems.Count == 0)
            {
                ((ListView)sender).SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Moves the CollectionChanged handler from the old view to the new one, so the control
        /// never listens to a collection it no longer shows. It then raises IsEmpty, since the new
        /// value may differ.
        /// </summary>
        private static void OnUsersListChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ImagesListBox listBox = sender as ImagesListBox;
            // The collection bound before no longer reaches this control.
            if (e.OldValue != null)
                ((ICollectionView)e.OldValue).CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(listBox.Users_CollectionChanged);
            if (listBox.Users != null)
            {
                listBox.Users.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(listBox.Users_CollectionChanged);
            }
            listBox.InvokePropertyChanged("IsEmpty");
        }

        /// <summary>
        /// In keep-a-selection mode, this selects the first item once items arrive and nothing is
        /// selected yet.
        /// </summary>
        private void Users_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (!SelectionNotAvailable && list.SelectedIndex == -1)
            {
                this.list.SelectedIndex = 0;
            }
            InvokePropertyChanged("IsEmpty");
        }

        /// <summary>
        /// The wheel delta is rounded toward zero to a whole multiple of itemWidth, so scrolling
        /// moves by whole items. For example, with a left margin of 5, itemWidth is 62. A delta of
        /// 120 becomes 120 - 58 = 62, which scrolls left by 62. A delta of -120 scrolls right by
        /// 62. The event is marked handled even when the UIUserMargin resource is missing, and in
        /// that case the wheel does nothing.
        /// </summary>
        private void scrollviewer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            Thickness? iconMargin = this.TryFindResource("UIUserMargin") as Thickness?;
            if (iconMargin.HasValue)
            {
                double itemWidth = iconMargin.Value.Left * 2 + 52;
                ScrollViewer scroll = (ScrollViewer)sender;

                scroll.ScrollToHorizontalOffset(scroll.ContentHorizontalOffset - (e.Delta - e.Delta % itemWidth));
            }
            e.Handled = true;
        }

        /// <summary>
        /// Enables or disables the two RepeatButtons, found by name, to match the current scroll
        /// offset.
        /// </summary>
        private void scrollviewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scrollViewer = (ScrollViewer)sender;
            var buttons = WPFHelper.FindVisualChildrenOfType<RepeatButton>(scrollViewer).ToList();

            // At offset zero there is nothing further left, so the left button is disabled.
            if (scrollViewer.ContentHorizontalOffset == 0.0)
            {
                buttons.Find(delegate(RepeatButton p) { return p.Name == "left"; }).IsEnabled = false;
            }
            else
            {
                buttons.Find(delegate(RepeatButton p) { return p.Name == "left"; }).IsEnabled = true;
            }

            // The right button is disabled once the visible width, less the left button's width
            // and plus the offset, reaches the content width. For example, with width 400, left
            // button 20, offset 0 and content 380: 380 >= 380, so it is disabled.
            if (scrollViewer.ActualWidth -
                    buttons.Find(delegate(RepeatButton p) { return p.Name == "left"; }).ActualWidth +
                    scrollViewer.ContentHorizontalOffset >= ((ItemsPresenter)scrollViewer.Content).ActualWidth)
            {
                buttons.Find(delegate(RepeatButton p) { return p.Name == "right"; }).IsEnabled = false;
            }
            else
            {
                buttons.Find(delegate(RepeatButton p) { return p.Name == "right"; }).IsEnabled = true;
            }
        }

        #endregion
    }
}
