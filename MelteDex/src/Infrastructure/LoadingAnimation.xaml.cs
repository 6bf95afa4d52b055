/*
 * Builds a LoadingAnimation at 0.2 scale on a new background STA thread that has its own
 * dispatcher, and attaches it to the returned HostVisual, which the caller places in its own
 * visual tree.
 */
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace MelteDex.Infrastructure
{
  public partial class LoadingAnimation : UserControl
  {
    private static ParameterizedThreadStart threadStart;

    public static HostVisual NewAsyncAnimationVisual()
    {
      var visualHost = new HostVisual();

      threadStart = delegate(object arg)
      {
        new VisualTargetPresentationSource(arg as HostVisual)
        .RootVisual = new LoadingAnimation
        {
          RenderTransform = new ScaleTransform(0.2, 0.2)
        };
        // Keeps this thread pumping messages so the animation renders. Because the thread is a
        // background thread, it does not hold the process open.
        Dispatcher.Run();
      };
      var thread = new Thread(threadStart);
      thread.Name = "loaderVis";
      thread.SetApartmentState(ApartmentState.STA);
      thread.IsBackground = true;
      thread.Start(visualHost);
      return visualHost;
    }


    public LoadingAnimation()
    {
      this.InitializeComponent();
    }
  }
}
