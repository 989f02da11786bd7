using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Security.Policy;
using System.Security.Permissions;

namespace InterceptorModel
{
    internal class NativeMethods
    {
        [DllImport("user32.dll")]
        protected static extern IntPtr GetForegroundWindow();  // this gets the active window based on the topmost window in stack.

        [DllImport("user32.dll")]
        protected static extern Int32 GetWindowText(IntPtr hWnd, StringBuilder lpString, Int32 nMaxCount);

        [DllImport("user32.dll")]
        protected static extern IntPtr GetAncestor(IntPtr hwnd, GetAncestorFlags flags);

        [DllImport("user32.dll")]
        protected static extern IntPtr GetParent(IntPtr hWnd);

        protected enum GetAncestorFlags
        {
            /// <summary>
            /// Retrieves the parent window. This does not include the owner, as it does with the GetParent function.
            /// </summary>
            GetParent = 1,
            /// <summary>
            /// Retrieves the root window by walking the chain of parent windows.
            /// </summary>
            GetRoot = 2,
            /// <summary>
            /// Retrieves the owned root window by walking the chain of parent and owner windows returned by GetParent.
            /// </summary>
            GetRootOwner = 3
        }

        /// <summary>
        /// Call GetParent in a safe way... Could return NULL
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        protected static IntPtr GetParentSafe(IntPtr handle)
        {
            IntPtr parentHandle = GetParent(handle);
            if (parentHandle == System.IntPtr.Zero)
            {
                return System.IntPtr.Zero;
            }
            return parentHandle;
        }

        /// <summary>
        /// Returns a string from the foreground window
        /// Will deal with non-root windows
        /// </summary>
        /// <returns></returns>
        public static string GetActiveWindowTitle()
        {
            bool foundActive = false;
            IntPtr handle, parentHandle;
            // 256-character buffer. Longer titles are cut, and GetWindowText returns the count
            // actually copied.
            StringBuilder title = new StringBuilder(256);
            
            // Zero means no window currently has the foreground.
            handle = GetForegroundWindow();
            // If the handle is zero, there is no active window.
            if (handle != System.IntPtr.Zero)
            {
                // Check to see if this is a non "root" window
                parentHandle = GetParentSafe(handle);
                // For a child or owned window, the title is taken from the window that GetParent
                // returns instead of the focused one.
                if (parentHandle != System.IntPtr.Zero)
                {
                    // A zero return means an empty title or a failed call. Either way the window
                    // is treated as not found.
                    if (GetWindowText(parentHandle, title, 256) > 0)
                    {
                        foundActive = true;
                    }
                }
                // default behavior to handle a normal root window
                else if (GetWindowText(handle, title, 256) > 0)
                    foundActive = true;
            }
            if (foundActive)
            {
                return title.ToString();
            }
            // Null means no foreground window or no readable title. The caller then leaves the
            // foreground state unchanged.
            return null;
        }
    }
}
