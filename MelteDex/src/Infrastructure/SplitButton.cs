/*
 * A WPF button that either raises its normal Click or opens a popup of extra buttons, depending on
 * where the click lands. Template parts are fetched whenever the render size changes. OnClick then
 * compares the mouse position with the border's width to tell whether the right-hand border was
 * hit.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MelteDex.Infrastructure
{

    [DefaultEvent("Click")]
    [TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
    [TemplatePart(Name = "PART_Border", Type = typeof(Border))]
    class SplitButton : Button
    {
        public ObservableCollection<Button> ItemsSource
        {
            get { return (ObservableCollection<Button>) GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        /// <summary>
        /// Each SplitButton starts with a collection of its own (set in the constructor), so items
        /// added to one button never show in another.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource",
                typeof(ObservableCollection<Button>),
                typeof(SplitButton),
                new UIPropertyMetadata(null));

        public SplitButton()
        {
            this.ItemsSource = new ObservableCollection<Button>();
        }

        /// <summary>
        /// Stays false until GetAllParts first runs, so OnClick never reads popup or border while
        /// they are null.
        /// </summary>
        private bool arePartsInitialized;
        private Popup popup;
        private Border border;

        protected override void OnClick()
        {
            // Example: ActualWidth 100, border width 20, click at x 85 gives 100 - 85 - 20 = -5,
            // below 0, so the popup opens. A click at x 70 gives 10, so a normal click is raised.
            // An open popup also falls back to a normal click.
            bool popupClicked = this.arePartsInitialized &&
                                !this.popup.IsOpen &&
                                ((this.ActualWidth - Mouse.GetPosition(this).X - this.border.ActualWidth) < 0);
            if (popupClicked)
            {
                this.popup.IsOpen = true;
            }
            else
            {
                base.OnClick();
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Refetching here keeps the fields on the parts of whatever template is currently
            // applied.
            this.GetAllParts();
        }

        private void GetAllParts()
        {
            this.popup = this.EnforceInstance<Popup>("PART_Popup");
            this.border = this.EnforceInstance<Border>("PART_Border");
            this.arePartsInitialized = true;
        }

        /// <summary>
        /// Never returns null. A missing part becomes a new T that is not in the visual tree, and a
        /// detached Border has ActualWidth 0.
        /// </summary>
        private T EnforceInstance<T>(string partName) where T : FrameworkElement, new()
        {
            var element = this.GetTemplateChild(partName) as T;
            if (element == null)
            {
                element = new T();
            }
            return element;
        }
    }
}
