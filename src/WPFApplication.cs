using System.Threading;
using Bravevia.Phoenix.Framework;

namespace Startup
{
    /// <summary>
    /// The WPF application as the runtime sees it.
    /// </summary>
    public class WPFApplication : IApplication
    {
        /// <summary>
        /// May be called from any thread; the callback runs later on the application's dispatcher.
        /// </summary>
        public void SendMajor(SendOrPostCallback callback, object state)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(callback, state);
        }
    }
}
