using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Matrox.PowerDesk.Win32Wrapper
{
    /// <summary>
    /// Contains wrappers to the HTML Help API.
    /// </summary>
    public class Win32Help
    {
        private const int HH_DISPLAY_TOPIC = 0x0000;

        [DllImport("hhctrl.ocx", CharSet=CharSet.Auto)]
        private static extern IntPtr HtmlHelp(IntPtr hwndCaller, string file, int command, string data);

        /// <summary>
        /// Opens the help file at the topic, owned by the window (which may be null). False when
        /// the help viewer did not open, for example when the file does not exist.
        /// </summary>
        public static bool ShowTopic(IWin32Window window, string helpFile, string topic)
        {
            IntPtr owner = (window == null) ? IntPtr.Zero : window.Handle;
            return HtmlHelp(owner, helpFile, HH_DISPLAY_TOPIC, topic) != IntPtr.Zero;
        }
    }
}
