/*
 * Subscribes to the WPF dispatcher's unhandled-exception event in its constructor, so
 * Application.Current must exist by then. COM exceptions carrying either clipboard error code are
 * marked handled and dropped, and all other exceptions go to Handling subscribers.
 */
using System;
using Bravevia.Phoenix.Framework;
using System.Runtime.InteropServices;
using Bravevia.Phoenix.LogService;
using System.Windows.Threading;

namespace Startup
{
    public class WPFExceptionHandler : IExceptionHandler
    {
        private const int CLIPBOARD_COPY_CODE = unchecked((int)0x80004005);
        private const int CLIPBOARD_PASTE_CODE = unchecked((int)0x800401D0);
        public string Tag { get; private set; }
        public WPFExceptionHandler()
        {
            this.Tag = "WPF UnhandledException";
            System.Windows.Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
        }

        public event EventHandler<ExceptionInfo> Handling;
        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (e.Exception is COMException co)
            {
                if (co.ErrorCode == CLIPBOARD_PASTE_CODE || co.ErrorCode == CLIPBOARD_COPY_CODE)
                {
                    e.Handled = true;
                    return;
                }
            }
            // Each other exception is wrapped in an ExceptionInfo with Tag, and e.Handled is left
            // unchanged. With no subscribers nothing is raised.
            this.Handling?.Invoke(this, new ExceptionInfo(e.Exception, this.Tag, true));
        }
    }
}
