/*
 * Shows a pop-up card beside this control's content after the pointer rests on it, keeps the card
 * open while the pointer moves onto it, and closes it after a delay once the pointer has left
 * both. Showing and closing are scheduled on one-shot System.Threading.Timer callbacks, which
 * switch back to the UI thread through Dispatcher.Invoke; every new schedule replaces the single
 * ClickableTooltipTimer field. The pop-ups are built in OnApplyTemplate, while the card's child is
 * built on first show. An optional Arrow sits in a second pop-up centred on the content and is
 * mirrored when the card does not fit below. An inherited attached IsActivated flag lets any
 * ancestor switch all of this off.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System;

using System.Windows.Media;
using System.Linq;
using System.Windows.Controls.Primitives;

namespace MelteDex.Infrastructure
{
    public class ClickableTooltipWrapper : ContentControl
    {
        /// <summary>
        /// Subtracted from the card's horizontal offset and added to the arrow's vertical offset
        /// when the pop-ups are placed.
        /// </summary>
        public static readonly DependencyProperty ShadowOffsetProperty =
            DependencyProperty.Register("ShadowOffset", 
            typeof(double), 
            typeof(ClickableTooltipWrapper), 
            new UIPropertyMetadata(0.0));

        public double ShadowOffset
        {
            get { return (double)GetValue(ShadowOffsetProperty); }
            set { SetValue(ShadowOffsetProperty, value); }
        }


        /// <summary>
        /// When true, moving from the content onto the card, or from the card back onto the
        /// content, does not start the close timer. With TimeUntilDisappears 0 it also hooks the
        /// main window's MouseMove, so the card closes as soon as the pointer is over neither of
        /// them.
        /// </summary>
        public static readonly DependencyProperty KeepAliveWhenOnContentProperty = 
            DependencyProperty.Register("KeepAliveWhenOnContent",
            typeof(bool),
            typeof(ClickableTooltipWrapper),
            new UIPropertyMetadata(false));

        public bool KeepAliveWhenOnContent
        {
            get { return (bool)GetValue(KeepAliveWhenOnContentProperty); }
            set { SetValue(KeepAliveWhenOnContentProperty, value); }
        }


        /// <summary>
        /// Mirrors the card pop-up's state from its Opened and Closed events; only this class sets
        /// it.
        /// </summary>
        public static readonly DependencyProperty IsPopupOpenProperty =
            DependencyProperty.Register("IsPopupOpen",
            typeof(bool),
            typeof(ClickableTooltipWrapper),
            new UIPropertyMetadata(false));

        public bool IsPopupOpen { 
            get { return (bool)GetValue(IsPopupOpenProperty); }
            private set { SetValue(IsPopupOpenProperty, value); }
        }

        public static readonly DependencyProperty PopupAnimationProperty =
            DependencyProperty.Register("PopupAnimation",
            typeof(PopupAnimation),
            typeof(ClickableTooltipWrapper),
            new UIPropertyMetadata(PopupAnimation.Fade));

        public PopupAnimation PopupAnimation
        {
            get { return (PopupAnimation)GetValue(PopupAnimationProperty); }
            set { SetValue(PopupAnimationProperty, value); }
        }

        /// <summary>
        /// This value, HorizontalOffset, PlacementMode and PopupAnimation are copied into the
        /// pop-ups only when OnApplyTemplate creates them, and no change callback updates them.
        /// VerticalOffset is also read again on each show for the fit test and the arrow offset.
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetProperty = 
            DependencyProperty.Register("VerticalOffset", 
            typeof(double), 
            typeof(ClickableTooltipWrapper), 
            new UIPropertyMetadata(0.0));

        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.Register("HorizontalOffset",
            typeof(double),
            typeof(ClickableTooltipWrapper),
            new UIPropertyMetadata(0.0));

        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        /// <summary>
        /// Only the default Bottom can pass the fit test in InvokeClickableTooltip; any other
        /// placement takes the branch that mirrors the arrow upward.
        /// </summary>
        public static readonly DependencyProperty PlacementModeProperty =
            DependencyProperty.Register("PlacementMode",
            typeof(PlacementMode),
            typeof(ClickableTooltipWrapper),
            new UIPropertyMetadata(PlacementMode.Bottom));

        public PlacementMode PlacementMode
        {
            get { return (PlacementMode)GetValue(PlacementModeProperty); }
            set { SetValue(PlacementModeProperty, value); }
        }


        /// <summary>
        /// Attached flag; setting it false on any visual ancestor switches the pop-up off for
        /// everything below. The value is inherited, so the wrappers below hear the change and
        /// close an open pop-up.
        /// </summary>
        public static readonly DependencyProperty IsActivatedProperty =
            DependencyProperty.RegisterAttached("IsActivated",
            typeof(bool),
            typeof(ClickableTooltipWrapper),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits, TooltipDeactivated));

        public static bool GetIsActivated(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsActivatedProperty);
        }

        public static void SetIsActivated(DependencyObject obj, bool value)
        {
            obj.SetValue(IsActivatedProperty, value);
        }

        /// <summary>
        /// Walks the visual parents from this control up to the root and stops at the first one
        /// whose IsActivated is false. Example: with Window &gt; Grid(IsActivated=false) &gt;
        /// wrapper, the walk reaches the Grid and returns false.
        /// </summary>
        public bool IsThisActivated
        {
            get
            {
                for (DependencyObject obj = this; obj != null; obj = VisualTreeHelper.GetParent(obj))
                {
                    if (!GetIsActivated(obj))
                        return false;           
                }
                return true;
            }
        }

        /// <summary>
        /// Called for every element whose value changes, including through inheritance, but it acts
        /// only on wrappers whose card already exists. Only the card is closed here; its Closed
        /// event closes the arrow. Setting the flag true again reopens nothing.
        /// </summary>
        private static void TooltipDeactivated(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ClickableTooltipWrapper wrapper = sender as ClickableTooltipWrapper;

            if (!(bool)e.NewValue && wrapper != null && wrapper.ClickableTooltipPopup != null)
            {
                wrapper.ClickableTooltipPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Delay in milliseconds, used as the Timer due time for a close; 0 has a special meaning
        /// together with KeepAliveWhenOnContent.
        /// </summary>
        public static readonly DependencyProperty TimeUntilDisappearsProperty =
            DependencyProperty.Register("TimeUntilDisappears",
            typeof(int),
            typeof(ClickableTooltipWrapper),
            new UIPropertyMetadata(500));

        public int TimeUntilDisappears
        {
            get { return (int)GetValue(TimeUntilDisappearsProperty); }
            set { SetValue(TimeUntilDisappearsProperty, value); }
        }

        /// <summary>
        /// Delay in milliseconds between the pointer resting on the content (or a context menu
        /// closing over it) and the card opening.
        /// </summary>
        public static readonly DependencyProperty TimeUntilShownProperty =
            DependencyProperty.Register("TimeUntilShown",
            typeof(int),
            typeof(ClickableTooltipWrapper),
            new UIPropertyMetadata(500));

        public int TimeUntilShown
        {
            get { return (int)GetValue(TimeUntilShownProperty); }
            set { SetValue(TimeUntilShownProperty, value); }
        }

        public static readonly DependencyProperty ClickableTooltipProperty =
            DependencyProperty.Register("ClickableTooltip",
            typeof(UIElement), typeof(ClickableTooltipWrapper),
            new UIPropertyMetadata(null));


        /// <summary>
        /// Card content; when set, it takes precedence over ClickableTooltipType.
        /// </summary>
        public UIElement ClickableTooltip
        {
            get { return (UIElement)GetValue(ClickableTooltipProperty); }
            set { SetValue(ClickableTooltipProperty, value); }
        }


        public static readonly DependencyProperty ArrowProperty =
            DependencyProperty.Register("Arrow",
            typeof(UIElement), typeof(ClickableTooltipWrapper),
            new UIPropertyMetadata(null));


        /// <summary>
        /// Its Width, Height and LayoutTransform are read as a FrameworkElement's, so it is
        /// expected to be one with Width and Height set. A ScaleTransform is needed for the arrow
        /// to be mirrored.
        /// </summary>
        public UIElement Arrow
        {
            get { return (UIElement)GetValue(ArrowProperty); }
            set { SetValue(ArrowProperty, value); }
        }

        public static readonly DependencyProperty ClickableTooltipTypeProperty =
            DependencyProperty.Register("ClickableTooltipType",
            typeof(System.Type), typeof(ClickableTooltipWrapper),
            new UIPropertyMetadata());

        /// <summary>
        /// Used only when ClickableTooltip is null; the type needs a public parameterless
        /// constructor whose instance is a UIElement, created once on first show.
        /// </summary>
        public System.Type ClickableTooltipType
        {
            get { return (System.Type)GetValue(ClickableTooltipTypeProperty); }
            set { SetValue(ClickableTooltipTypeProperty, value); }
        }

        /// <summary>
        /// Makes the default style be looked up under this type's key instead of ContentControl's.
        /// </summary>
        static ClickableTooltipWrapper()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
              typeof(ClickableTooltipWrapper),
              new FrameworkPropertyMetadata(typeof(ClickableTooltipWrapper)));
        }

        /// <summary>
        /// Opens nothing directly: the callback fires once, after TimeUntilShown, because the
        /// period is Timeout.Infinite.
        /// </summary>
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            if (IsThisActivated)
            {
                if (ClickableTooltipPopup == null || !ClickableTooltipPopup.IsOpen)
                {
                    ClickableTooltipTimer = new Timer(
                        new TimerCallback(InvokeClickableTooltip),
                        ClickableTooltipPopup, TimeUntilShown, Timeout.Infinite);
                }
                else if (KeepAliveWhenOnContent && ClickableTooltipPopup != null)
                {
                    ClickableTooltipTimer.Dispose();
                }
            }
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // A close is scheduled unless KeepAliveWhenOnContent holds and the pointer has moved
            // onto the card.
            if (IsThisActivated && ((!KeepAliveWhenOnContent) || (!IsMouseOverElement(ClickableTooltipPopup))))
            {
                if (ClickableTooltipPopup != null && ClickableTooltipPopup.IsOpen)
                    ClickableTooltipTimer = new Timer(new TimerCallback(InvokeCloseClickableTooltip),
                        ClickableTooltipPopup, TimeUntilDisappears, Timeout.Infinite);
                else
                    ClickableTooltipTimer.Dispose();
            }
        }

        /// <summary>
        /// Cancels any pending show or close while a context menu is up, so the card does not
        /// appear over the menu.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            if (IsThisActivated && ClickableTooltipTimer != null)
                ClickableTooltipTimer.Dispose();
        }

        protected override void OnContextMenuClosing(ContextMenuEventArgs e)
        {
            base.OnContextMenuClosing(e);

            // Restarts the show delay if the pointer is still on the control when the menu goes
            // away.
            if (IsThisActivated && IsMouseOver)
            {
                ClickableTooltipTimer = new Timer(
                    new TimerCallback(InvokeClickableTooltip),
                    ClickableTooltipPopup, TimeUntilShown, Timeout.Infinite);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Runs once per control, even if the template is applied again. The card targets
            // Content, so Content is expected to be a UIElement.
            if (ClickableTooltipPopup == null)
            {
                // Example: HorizontalOffset 0 and ShadowOffset 6 give the card an offset of -6.
                // StaysOpen true means outside clicks do not close it, so only this class does.
                // AllowsTransparency is needed for PopupAnimation to take effect.
                ClickableTooltipPopup = new Popup()
                {
                    PlacementTarget = Content as UIElement,
                    VerticalOffset = VerticalOffset,
                    HorizontalOffset = HorizontalOffset - ShadowOffset,
                    Placement = PlacementMode,
                    StaysOpen = true,
                    AllowsTransparency = true,
                    PopupAnimation = PopupAnimation,
                };

                ClickableTooltipPopup.MouseLeave += new MouseEventHandler(ClickableTooltipPopup_MouseLeave);
                ClickableTooltipPopup.MouseEnter += new MouseEventHandler(ClickableTooltipPopup_MouseEnter);
                ClickableTooltipPopup.Opened += new EventHandler(ClickableTooltipPopup_OpenedOrClosed);
                ClickableTooltipPopup.Closed += new EventHandler(ClickableTooltipPopup_OpenedOrClosed);
                // A wrapper taken off screen (its list refilled, its tab left) drops a pending show
                // and closes its pop-ups.
                Unloaded += (sender, e) =>
                {
                    if (ClickableTooltipTimer != null)
                        ClickableTooltipTimer.Dispose();
                    ClickableTooltipPopup.IsOpen = false;
                };
            }

            // Example of the offsets: VerticalOffset 10, arrow Height 8 and ShadowOffset 2 give 4,
            // and content ActualWidth 100 with arrow Width 12 gives 44, which centres the arrow.
            if (Arrow != null && ArrowPopup == null)
            {
                ArrowPopup = new Popup()
                {
                    PlacementTarget = Content as UIElement,
                    VerticalOffset = VerticalOffset - (Arrow as FrameworkElement).Height + ShadowOffset,
                    HorizontalOffset = ((Content as FrameworkElement).ActualWidth - (Arrow as FrameworkElement).Width) / 2,
                    Child = Arrow,
                    Placement = PlacementMode,
                    StaysOpen = true,
                    AllowsTransparency = true,
                    PopupAnimation = PopupAnimation,
                };

                // The arrow shares the card's handlers, so being over the arrow counts as being
                // over the card.
                ArrowPopup.MouseLeave += new MouseEventHandler(ClickableTooltipPopup_MouseLeave);
                ArrowPopup.MouseEnter += new MouseEventHandler(ClickableTooltipPopup_MouseEnter);
            }
        }

        /// <summary>
        /// Runs once, on the first show, from InvokeClickableTooltip on the UI thread.
        /// </summary>
        private void InitializeChild()
        {
            if (ClickableTooltip != null)
            {
                ClickableTooltipPopup.Child = ClickableTooltip;
            }
            else
            {
                // Reflection call for the public parameterless constructor of
                // ClickableTooltipType; the new object becomes the card's child.
                ClickableTooltipPopup.Child = ClickableTooltipType.GetConstructor(
                    new System.Type[] { }).Invoke(null) as UIElement;
            }

            // Also stores the centring value in HorizontalOffset; without an Arrow both stay as set.
            if (ArrowPopup != null)
                ArrowPopup.HorizontalOffset = HorizontalOffset = ((Content as FrameworkElement).ActualWidth - (Arrow as FrameworkElement).Width) / 2;
            m_IsChildInitialized = true;
        }

        /// <summary>
        /// Hooked only while KeepAliveWhenOnContent is set and TimeUntilDisappears is 0; it closes
        /// at once, with no timer, when the pointer is over neither the content nor the card,
        /// including any open pop-ups nested in them.
        /// </summary>
        void MainWindow_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (ClickableTooltipPopup.IsOpen && !IsMouseOverElement(Content as FrameworkElement) && !IsMouseOverElement( ClickableTooltipPopup ))
                InvokeCloseClickableTooltip(ClickableTooltipPopup);
        }

        void ClickableTooltipPopup_OpenedOrClosed(object sender, EventArgs e)
        {
            // Opened is raised after IsOpen turns true and Closed after it turns false, so reading
            // IsOpen here gives the new state.
            IsPopupOpen = (sender as Popup).IsOpen;
            // The arrow closes with the card, also when the card closes itself (UserTooltip's jump).
            if (!IsPopupOpen && ArrowPopup != null)
                ArrowPopup.IsOpen = false;
        }

        /// <summary>
        /// Cancels a pending close scheduled when the pointer left the content.
        /// </summary>
        void ClickableTooltipPopup_MouseEnter(object sender, MouseEventArgs e)
        {
            if (IsThisActivated)
            {
                ClickableTooltipTimer.Dispose();
            }
        }

        /// <summary>
        /// Schedules a close on leaving the card or arrow unless KeepAliveWhenOnContent holds and
        /// the pointer is back on the content.
        /// </summary>
        void ClickableTooltipPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            if (IsThisActivated)
            {
                bool mouseIsOverFace = IsMouseOverElement(Content as FrameworkElement );

                if (!KeepAliveWhenOnContent || !mouseIsOverFace)
                {
                    ClickableTooltipTimer = new Timer(new TimerCallback(InvokeCloseClickableTooltip),
                        ClickableTooltipPopup, TimeUntilDisappears, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Hit-tests in screen coordinates rather than using IsMouseOver, so it works across the
        /// separate pop-up windows. It returns true if the pointer is in any open pop-up among the
        /// element's descendants, or strictly inside the element's own bounds. Example: an element
        /// at screen (200,100) sized 50x20 with the cursor at (225,110) gives (25,10), which is
        /// inside; X exactly 0 counts as outside.
        /// </summary>
        private bool IsMouseOverElement(FrameworkElement element)
        {
            var children = WPFHelper.FindChildrenOfType<Popup>(element);
            bool anyOpenedMouseIsOverPopup = false;
            
            if (children != null && children.Count() > 0)
            {
                foreach (var child in children)
                {
                    anyOpenedMouseIsOverPopup = anyOpenedMouseIsOverPopup || IsMouseOverElement(child);
                }
            }

            // A closed pop-up is never hit, and an open one is measured through its Child.
            if(element is Popup)
            {
                if ((element as Popup).IsOpen)
                    element = (element as Popup).Child as FrameworkElement;
                else
                    return false;
            }

            // The pointer is read relative to the main window and then converted to screen
            // coordinates, so it can be compared with any element's screen origin.
            Point cursorPoint = System.Windows.Application.Current.MainWindow.PointToScreen(Mouse.GetPosition(System.Windows.Application.Current.MainWindow));

            Point elementPoint;
            // Any exception here gives false, for example a null element or child reaching
            // PointToScreen, or an element not shown in any window.
            try
            {
                elementPoint = element.PointToScreen(new Point());
                cursorPoint.X -= elementPoint.X;
                cursorPoint.Y -= elementPoint.Y;

                if (!anyOpenedMouseIsOverPopup)
                    return cursorPoint.X > 0 && cursorPoint.X < element.ActualWidth && cursorPoint.Y > 0 && cursorPoint.Y < element.ActualHeight;

                // A nested open pop-up under the pointer counts as a hit, once the element's own
                // PointToScreen has succeeded.
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs on a timer thread; Dispatcher.Invoke blocks that thread until the UI work below is
        /// done. The timer's state argument arrives only as the handler's sender.
        /// </summary>
        private void InvokeClickableTooltip(object arg)
        {
            this.Dispatcher.Invoke(
                new EventHandler((object sender, EventArgs e) =>
                {
                    if (!m_IsChildInitialized)
                        InitializeChild();

                    if (KeepAliveWhenOnContent && TimeUntilDisappears == 0)
                    {
                        // Added on each show and removed on each close in
                        // InvokeCloseClickableTooltip.
                        System.Windows.Application.Current.MainWindow.MouseMove += new MouseEventHandler(MainWindow_MouseMove);
                    }

                    if (IsThisActivated)
                    {
                        // The pop-up is not placed in this control's tree, so the card's bindings
                        // get the wrapper's DataContext by this copy, made again at every show.
                        ClickableTooltipPopup.DataContext = this.DataContext;

                        bool fitsBelow = true;

                        try
                        {
                            // The space below is the Y of the screen's bottom edge in target
                            // coordinates, minus the target's height and VerticalOffset. Example:
                            // a target whose top is 180 units above the screen bottom, with height
                            // 30 and VerticalOffset 10, leaves 140, so a card with Height 200 does
                            // not fit. A child without an explicit Height compares as NaN and
                            // fails the test.
                            fitsBelow = ClickableTooltipPopup.Placement == PlacementMode.Bottom &&
                            (ClickableTooltipPopup.Child as FrameworkElement).Height - 0.1 <=
                            (ClickableTooltipPopup.PlacementTarget.PointFromScreen(new Point(0,
                            WpfScreen.GetScreenFrom(System.Windows.Application.Current.MainWindow).DeviceBounds.Height))).Y - 
                            (ClickableTooltipPopup.PlacementTarget as FrameworkElement).ActualHeight -
                            VerticalOffset;
                        }
                        catch (System.Exception ex)
                        {
                            // If measuring fails, fitsBelow keeps its initial true and the card
                            // opens in the normal orientation.
                            SelvaZo.Tracer.Debug(ex);
                        }

                        // The card opens in both branches; only the arrow's orientation and
                        // placement differ between them.
                        if (fitsBelow)
                        {
                            // An arrow without a ScaleTransform of its own (the default is the
                            // identity transform) is never flipped.
                            if (ArrowPopup != null && (ArrowPopup.Child as FrameworkElement).LayoutTransform is ScaleTransform &&
                                ((ArrowPopup.Child as FrameworkElement).LayoutTransform as ScaleTransform).ScaleY == -1)
                            {
                                ((ArrowPopup.Child as FrameworkElement).LayoutTransform as ScaleTransform).ScaleY = 1;
                                // Restores the orientation and offset that OnApplyTemplate gave
                                // the arrow, undoing an earlier flip.
                                ArrowPopup.Placement = PlacementMode.Bottom;
                                ArrowPopup.VerticalOffset = VerticalOffset - (Arrow as FrameworkElement).Height + ShadowOffset;
                            }
                            ClickableTooltipPopup.IsOpen = true;
                            if (ArrowPopup != null)
                                ArrowPopup.IsOpen = true;
                        }
                        else
                        {
                            if (ArrowPopup != null && (ArrowPopup.Child as FrameworkElement).LayoutTransform is ScaleTransform && 
                                ((ArrowPopup.Child as FrameworkElement).LayoutTransform as ScaleTransform).ScaleY != -1)
                            {
                                ((ArrowPopup.Child as FrameworkElement).LayoutTransform as ScaleTransform).ScaleY = -1;
                                // The arrow is mirrored by ScaleY -1 and placed above the content;
                                // the ScaleY check skips this work when it is already flipped.
                                ArrowPopup.Placement = PlacementMode.Top;
                                ArrowPopup.VerticalOffset = VerticalOffset - ShadowOffset;
                            }

                            ClickableTooltipPopup.IsOpen = true;
                            if (ArrowPopup != null)
                                ArrowPopup.IsOpen = true;
                        }

                        
                    }
                }), arg, new EventArgs());
        }

        /// <summary>
        /// Runs on a timer thread or, when called from MainWindow_MouseMove, already on the UI
        /// thread. If the control has been deactivated, nothing is closed here, since
        /// TooltipDeactivated has already closed the card.
        /// </summary>
        private void InvokeCloseClickableTooltip(object popup)
        {
            this.Dispatcher.Invoke(new EventHandler((object sender, EventArgs e) =>
            {
                if (KeepAliveWhenOnContent && TimeUntilDisappears == 0)
                {
                    System.Windows.Application.Current.MainWindow.MouseMove -= new MouseEventHandler(MainWindow_MouseMove);
                }

                if (IsThisActivated)
                {
                    if (ArrowPopup != null)
                        ArrowPopup.IsOpen = false;
                    ClickableTooltipPopup.IsOpen = false;
                }
            }), popup, new EventArgs());
        }

        /// <summary>
        /// One timer per control, for either a show or a close; each new schedule overwrites the
        /// reference.
        /// </summary>
        Timer ClickableTooltipTimer;
        Popup ClickableTooltipPopup;

        Popup ArrowPopup;

        /// <summary>
        /// Set once by InitializeChild, so the card's child is built only on the first show.
        /// </summary>
        bool m_IsChildInitialized = false;
    }
}
