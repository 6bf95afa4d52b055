/*
 * A WPF control that turns a range slider's two thumb positions into integer age bounds, and
 * offers a predicate that keeps SelvaZo.UIUser items whose age lies in that range. The constructor
 * reads the slider once, then rereads it each time the slider loses mouse capture. When the bounds
 * change, it raises BoundsUpdated so listeners can reapply the filter. Items of any other type
 * always pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelteDex.Panels
{
    /// <summary>
    /// Interaction logic for AgeFilterPanel.xaml
    /// </summary>
    public partial class AgeFilterPanel : UserControl
    {
        public static readonly DependencyProperty LowBoundProperty = DependencyProperty.Register("LowBound",
                                                    typeof(int), typeof(AgeFilterPanel),new UIPropertyMetadata(0));
        public event EventHandler BoundsUpdated;

        public int LowBound
        {
            get{return (int)GetValue(LowBoundProperty);}
            set{SetValue(LowBoundProperty, value);}
        }

        public static readonly DependencyProperty UpBoundProperty = DependencyProperty.Register("UpBound",
                                                    typeof(int), typeof(AgeFilterPanel), new UIPropertyMetadata(0));

        public int UpBound
        {
            get{return (int)GetValue(UpBoundProperty);}
            set{SetValue(UpBoundProperty, value);}
        }

        /// <summary>
        /// The lower bound is inclusive and the upper is exclusive: with LowBound 20 and UpBound
        /// 30, age 29 passes and age 30 fails.
        /// </summary>
        public bool FilterPredicate(object obj)
        {
            if (obj is SelvaZo.UIUser)
            {
                var user = (SelvaZo.UIUser)obj;
                SelvaZo.ObreZoUser.eAgeType age;
                if(LowBound <= user.FzUser.getAge(-1,true,out age) && user.FzUser.getAge(-1,true,out age) < UpBound)
                    return true;
                else
                    return false;
            }else
                return true;
        }

        public AgeFilterPanel()
        {
            this.InitializeComponent();
            TryUpdateBounds();
            rangeSlider.LostMouseCapture += new System.Windows.Input.MouseEventHandler(rangeSlider_LostMouseCapture);
        }

        void rangeSlider_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TryUpdateBounds();
        }

        private void TryUpdateBounds()
        {
            // Thumb values are rounded by Convert.ToInt32, and nothing happens unless a rounded
            // value differs from the stored bound.
            if (LowBound != Convert.ToInt32(rangeSlider.LeftThumbValue) || UpBound != Convert.ToInt32(rangeSlider.RightThumbValue))
            {
                LowBound = Convert.ToInt32(rangeSlider.LeftThumbValue);
                UpBound = Convert.ToInt32(rangeSlider.RightThumbValue);

                // With both thumbs at the slider's ends, the lower bound drops to -2, below the
                // slider minimum.
                if (LowBound <= rangeSlider.MinValue && UpBound >= rangeSlider.MaxValue)
                    LowBound = -2;

                // The right thumb at the maximum removes the upper limit, so any larger age
                // passes.
                if (UpBound >= rangeSlider.MaxValue)
                    UpBound = int.MaxValue;

                // The event fires only after both bounds hold their final values.
                if (BoundsUpdated != null)
                    BoundsUpdated(this, new EventArgs());
            }
        }
    }
}
