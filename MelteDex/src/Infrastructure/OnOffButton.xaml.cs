using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System;
using System.ComponentModel;
using System.Windows.Threading;
using System.Threading;

namespace MelteDex.Infrastructure
{
    /// <summary>
    /// Логика взаимодействия для OnOffButton.xaml
    /// </summary>
    public partial class OnOffButton : UserControl
    {
        /// <summary>
        /// Setting through the CLR wrapper raises Checked on every assignment, even when the value
        /// is unchanged; SetValue through IsOnProperty bypasses Checked entirely.
        /// </summary>
        [Category("Specific Properties")]
        public bool IsOn
        {
            get
            {
                return (bool)GetValue(IsOnProperty);
            }
            set
            {
                SetValue(IsOnProperty, value);

                InvokeChecked(value);
            }
        }

        void InvokeChecked(bool value)
        {
            if (Checked != null)//есть ли подписка на событие
            {
                // Checked is queued at ApplicationIdle, so listeners run after the current drag
                // and animation work; the event is read again when the queued call runs, so a
                // handler detached before then is not called.
                Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() => { if (Checked != null) Checked(value); })
                    , DispatcherPriority.ApplicationIdle);
            }
        }

        public static readonly DependencyProperty IsOnProperty =
            DependencyProperty.Register("IsOn", typeof(bool), typeof(OnOffButton),
            new UIPropertyMetadata(true, SetThumb));


        private ThicknessAnimation animation;
        private double theOffset;
        private DateTime dragStartTime;

        /// <summary>
        /// Property-changed callback: animates the thumb margin over 200 ms to 0 for on or to -26
        /// for off. Before the template is loaded thumb is null and nothing moves; thumb_Loaded
        /// repeats the call.
        /// </summary>
        private static void SetThumb(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            OnOffButton onOffButton = sender as OnOffButton;

            if (onOffButton.thumb != null)
            {
                if ((bool)e.NewValue == true)
                {
                    onOffButton.animation = new
                    ThicknessAnimation(new Thickness(0, 0, 0, 0),
                    new Duration(new TimeSpan(0, 0, 0, 0, 200)));
                    onOffButton.animation.DecelerationRatio = 0.5;
                    onOffButton.thumb.BeginAnimation(MarginProperty, onOffButton.animation);
                }

                else
                {
                    onOffButton.animation = new
                    ThicknessAnimation(new Thickness(-26, 0, 0, 0),
                    new Duration(new TimeSpan(0, 0, 0, 0, 200)));
                    onOffButton.animation.DecelerationRatio = 0.5;
                    onOffButton.thumb.BeginAnimation(MarginProperty, onOffButton.animation);

                }
            }
        }


        public OnOffButton()
        {
            InitializeComponent();
        }


        private void Thumb_DragCompleted(object sender,
            System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {

            // A press lasting 200 ms or more is treated as a drag; a shorter one is treated as a
            // click and toggles.
            if (dragStartTime < DateTime.Now.AddMilliseconds(-200))
            {
                // -13 is the midpoint of the 0 to -26 travel, so the knob snaps to whichever end
                // is nearer.
                if ((theOffset + e.HorizontalChange) <= -13)
                {// switch from on to off.
                    // Setting the opposite value first forces a real change, so SetThumb runs and
                    // re-animates the thumb from where it was dropped even if IsOn already held
                    // the target. That first value is set without raising Checked, so listeners
                    // hear only the final one.
                    SetValue(IsOnProperty, true);
                    IsOn = false;
                }
                else
                {  //switch off to on.
                    SetValue(IsOnProperty, false);
                    IsOn = true;
                }

            }
            else // Assume that it is a button press. Turn it off because it is on...or visa versa
            {
                IsOn = !IsOn;
            }
        }


        private void Thumb_DragDelta(object sender,

            System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            if ((theOffset + e.HorizontalChange) <= 0 &&
            (theOffset + e.HorizontalChange) >= -26)
            {
                thumb.Margin = new Thickness(theOffset + e.HorizontalChange, 0, 0, 0);
            }
            else if ((theOffset + e.HorizontalChange) < -26)
            {
                thumb.Margin = new Thickness(-26, 0, 0, 0);
            }
            else
            {
                thumb.Margin = new Thickness(0, 0, 0, 0);
            }

            // theOffset keeps the unclamped drag position, so dragging back from beyond an end
            // takes the overshoot back first.
            theOffset += e.HorizontalChange;

        }

        private void thumb_DragStarted(object sender,
                     System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {

            // Clearing the animation releases its hold on Margin; otherwise the drag's Margin
            // writes would not show.
            thumb.BeginAnimation(MarginProperty, null);

            theOffset = thumb.Margin.Left;
            dragStartTime = DateTime.Now;
        }
        private void thumb_Loaded(object sender, RoutedEventArgs e)
        {
            SetThumb(this, new DependencyPropertyChangedEventArgs(IsOnProperty, IsOn, IsOn));
        }
        /// <summary>
        /// Checked event handler.
        /// </summary>
        public delegate void CheckedEvent(bool value);
        /// <summary>
        /// Checked event.
        /// </summary>
        public event CheckedEvent Checked;
    }
}
