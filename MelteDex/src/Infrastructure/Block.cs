using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelteDex.Infrastructure
{
    /// <summary>
    /// One spoke of the LoadingAnimation spinner.
    /// </summary>
    public class Block : Border
    {
        public Block()
        {
            Width = 4;
            Height = 12;
            CornerRadius = new CornerRadius(2);
            Background = Brushes.Gray;
        }
    }
}
