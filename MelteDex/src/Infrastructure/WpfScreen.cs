using System.Windows;
using System.Windows.Interop;

namespace MelteDex.Infrastructure
{
    /// <summary>
    /// The screen a WPF window is on, in device pixels.
    /// </summary>
    public class WpfScreen
    {
        private readonly System.Windows.Forms.Screen m_Screen;

        private WpfScreen(System.Windows.Forms.Screen screen)
        {
            m_Screen = screen;
        }

        public static WpfScreen GetScreenFrom(Window window)
        {
            return new WpfScreen(System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle));
        }

        public Rect DeviceBounds
        {
            get { return new Rect(m_Screen.Bounds.X, m_Screen.Bounds.Y, m_Screen.Bounds.Width, m_Screen.Bounds.Height); }
        }
    }
}
