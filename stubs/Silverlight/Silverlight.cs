// Stand-in for the Silverlight runtime, a host program that does not run here: only the members that the view models call.
namespace System.Windows
{
    /// <summary>The running application.</summary>
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }
        public UIElement RootVisual { get; } = new UIElement();
        public SilverlightHost Host { get; } = new SilverlightHost();
    }

    /// <summary>The page's root element.</summary>
    public class UIElement
    {
        public Threading.Dispatcher Dispatcher { get; } = new Threading.Dispatcher();
    }

    /// <summary>The plug-in that loaded the application.</summary>
    public class SilverlightHost
    {
        public Uri Source { get; set; }
    }
}

namespace System.Windows.Threading
{
    /// <summary>Runs each call at once under a lock, one at a time, as the one UI thread would.</summary>
    public class Dispatcher
    {
        public void BeginInvoke(Action action)
        {
            lock (this)
                action();
        }
    }
}
