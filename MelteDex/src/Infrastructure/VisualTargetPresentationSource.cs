using System.Windows;
using System.Windows.Media;

namespace MelteDex.Infrastructure
{
    /// <summary>
    /// Presents a visual tree built on another thread inside a HostVisual of the UI thread.
    /// </summary>
    public class VisualTargetPresentationSource : PresentationSource
    {
        private readonly VisualTarget m_VisualTarget;

        public VisualTargetPresentationSource(HostVisual hostVisual)
        {
            m_VisualTarget = new VisualTarget(hostVisual);
        }

        /// <summary>
        /// Setting the root lays it out at its desired size, since nothing else measures it.
        /// </summary>
        public override Visual RootVisual
        {
            get { return m_VisualTarget.RootVisual; }
            set
            {
                Visual oldRoot = m_VisualTarget.RootVisual;
                m_VisualTarget.RootVisual = value;
                RootChanged(oldRoot, value);

                UIElement rootElement = value as UIElement;
                if (rootElement != null)
                {
                    rootElement.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    rootElement.Arrange(new Rect(rootElement.DesiredSize));
                }
            }
        }

        protected override CompositionTarget GetCompositionTargetCore()
        {
            return m_VisualTarget;
        }

        public override bool IsDisposed
        {
            get { return false; }
        }
    }
}
