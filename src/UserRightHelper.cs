/*
 * Shows the password window on a new STA thread and blocks the caller until it closes, returning
 * true only when the dialog ended with DialogResult true.
 */
using System.Threading;
using Bravevia.Phoenix.Framework;

namespace Startup
{
    public static class UserRightHelper
    {
        public static bool ShowPasswordDialog()
        {
            AutoResetEvent are = new AutoResetEvent(false);
            var result = false;
            var thread = new Thread(() =>
            {
                Password pwd = new Password();
                bool? r = pwd.ShowDialog();
                if(r == true)
                {
                    result = true;
                }
                are.Set();
            });
            // WPF windows require an STA thread. The event is set only after ShowDialog returns,
            // so result is final before WaitOne releases.
            thread.TrySetApartmentState(ApartmentState.STA);
            thread.Start();
            are.WaitOne();
            return result;
        }
    }
}
