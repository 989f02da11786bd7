/*
 * Checks the package's foreground interceptor in two ways. An interceptor that is never registered
 * must dispose without error. Moving the X input focus from the host's main window to another form
 * must leave a Visual Studio background event in the session log and no inactivity time-out entry.
 * Focus is set directly through Xlib, on the window that GetAncestor returns for each form's
 * handle. The tests share the host fixture with the rest of the Host collection.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Blaze.Tests
{
    /// <summary>
    /// The foreground interceptor's timer, on the X display the user32 stand-in answers from.
    /// </summary>
    [Collection("Host")]
    public class ForegroundTests
    {
        private readonly HostFixture host;

        public ForegroundTests(HostFixture host)
        {
            this.host = host;
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11.so.6")]
        private static extern int XSetInputFocus(IntPtr display, IntPtr window, int revertTo, IntPtr time);

        [DllImport("libX11.so.6")]
        private static extern int XSync(IntPtr display, bool discard);

        [DllImport("libuser32.so")]
        private static extern IntPtr GetAncestor(IntPtr window, int flags);

        /// <summary>
        /// Gives a form the X input focus, as a window manager would on a click.
        /// </summary>
        private static void Focus(Form form)
        {
            // A zero name makes Xlib open the display named by the DISPLAY environment variable.
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            XSetInputFocus(display, GetAncestor(form.Handle, 2), 2, IntPtr.Zero);
            // XSync waits until the server has handled the focus request, so the sleep that
            // follows starts with the new focus already in place.
            XSync(display, false);
        }

        [Fact]
        public void AForegroundInterceptorNeverRegisteredDisposes()
        {
            new InterceptorModel.ActiveApplicationEventInterceptor(new System.ComponentModel.Design.ServiceContainer(), new EventRecordModel.EventLogConfiguration()).Dispose();
        }

        [Fact]
        public void VisualStudioGoingToTheBackgroundIsLogged()
        {
            Form other = host.OnUi(() =>
            {
                var form = new Form { Text = "Terminal" };
                form.Show();
                return form;
            });
            try
            {
                // The timer looks every 30 seconds: once with Visual Studio in front, once behind.
                host.OnUi(() => Focus(host.Window));
                // Each wait is one second longer than the 30-second period, so the timer fires at
                // least once in each state.
                Thread.Sleep(31000);
                host.OnUi(() => Focus(other));
                Thread.Sleep(31000);

                var log = host.RotateAndRead();

                Assert.Contains(log, e => e.EventName == "View.VisualStudioBackground" && e.ArtifactReference == "VisualStudio:Background");
                Assert.DoesNotContain(log, e => e.ArtifactReference == "Inactivity Time Out");
            }
            finally
            {
                // The extra form is closed even when an assertion fails, so later tests in the
                // collection do not inherit it.
                host.OnUi(() => other.Close());
            }
        }
    }
}
