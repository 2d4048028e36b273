/*
 * Searches the X server's top-level windows for an exact title. It opens the default display and
 * lists the root window's children with XQueryTree. It then fetches and compares each child's
 * name, and frees every Xlib allocation and closes the display on each way out.
 */
using System;
using System.Runtime.InteropServices;

namespace IAStorUtil
{
    /// <summary>
    /// Looks for open windows by asking the X server through libX11, since the process API
    /// gives no window titles under Mono.
    /// </summary>
    public static class WindowsHelpers
    {
        [DllImport("libX11")]
        private static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11")]
        private static extern int XCloseDisplay(IntPtr display);

        [DllImport("libX11")]
        private static extern IntPtr XDefaultRootWindow(IntPtr display);

        /// <summary>
        /// Xlib allocates the children array of count window IDs, and only XFree may release it,
        /// which the inner finally does.
        /// </summary>
        [DllImport("libX11")]
        private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent,
                                             out IntPtr children, out int count);

        [DllImport("libX11")]
        private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);

        [DllImport("libX11")]
        private static extern int XFree(IntPtr data);

        /// <summary>
        /// True when a top-level window titled exactly <paramref name="title"/> is open; index is
        /// then its place among the top-level windows.
        /// </summary>
        public static bool WindowExists(string title, ref int index)
        {
            // A zero name makes Xlib use the DISPLAY environment variable. When no server is
            // reachable the result is zero, and the method answers false without touching index.
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            if (display == IntPtr.Zero)
                return false;
            try
            {
                IntPtr root, parent, children;
                int count;
                if (XQueryTree(display, XDefaultRootWindow(display), out root, out parent, out children, out count) == 0)
                    return false;
                try
                {
                    for (int i = 0; i < count; i++)
                    {
                        IntPtr name;
                        // Window IDs lie IntPtr.Size bytes apart, so entry 2 is read at offset 2 *
                        // IntPtr.Size. A zero status means the window has no name, and it is
                        // skipped.
                        if (XFetchName(display, Marshal.ReadIntPtr(children, i * IntPtr.Size), out name) == 0)
                            continue;
                        bool found = Marshal.PtrToStringAnsi(name) == title;
                        XFree(name);
                        if (found)
                        {
                            // index changes only on a match, so after a false answer the caller
                            // keeps its own value.
                            index = i;
                            return true;
                        }
                    }
                }
                finally
                {
                    if (children != IntPtr.Zero)
                        XFree(children);
                }
                return false;
            }
            finally
            {
                XCloseDisplay(display);
            }
        }
    }
}
