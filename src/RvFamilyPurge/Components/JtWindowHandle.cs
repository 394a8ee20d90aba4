/*
 * Wraps a raw window handle in an IWin32Window, so code that expects that interface can be given a
 * plain IntPtr.
 */
using System;
using System.Windows.Interop;

namespace RvFamilyPurge.Components
{
    class JtWindowHandle : IWin32Window
    {
        private IntPtr _hwnd;

        public JtWindowHandle(IntPtr h)
        {
            _hwnd = h;
        }
        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
