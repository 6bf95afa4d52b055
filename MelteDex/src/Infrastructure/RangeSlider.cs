using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MelteDex.Infrastructure
{
    /// <summary>
    /// Two sliders over one range, the left one choosing the low value and the right one the high
    /// value; each pushes the other so that left never passes right. Releasing a thumb ends its
    /// mouse capture, and that LostMouseCapture bubbles up to this control.
    /// </summary>
    public class RangeSlider : UniformGrid
    {
        private readonly Slider m_Left = new Slider();
        private readonly Slider m_Right = new Slider();

        public RangeSlider()
        {
            Columns = 2;
            Children.Add(m_Left);
            Children.Add(m_Right);
            m_Left.ValueChanged += (s, e) => { if (m_Right.Value < m_Left.Value) m_Right.Value = m_Left.Value; };
            m_Right.ValueChanged += (s, e) => { if (m_Left.Value > m_Right.Value) m_Left.Value = m_Right.Value; };
            MinValue = 0;
            MaxValue = 100;
        }

        public double MinValue
        {
            get { return m_Left.Minimum; }
            set { m_Left.Minimum = m_Right.Minimum = value; m_Left.Value = value; }
        }

        public double MaxValue
        {
            get { return m_Left.Maximum; }
            set { m_Left.Maximum = m_Right.Maximum = value; m_Right.Value = value; }
        }

        public double LeftThumbValue
        {
            get { return m_Left.Value; }
            set { m_Left.Value = value; }
        }

        public double RightThumbValue
        {
            get { return m_Right.Value; }
            set { m_Right.Value = value; }
        }
    }
}
