/*
 * Wraps a raw window handle as an IWin32Window so it can be passed as a dialog's owner.
 */
using System;
using System.Windows.Forms;

namespace lantara.datamngr {
    public class WindowWrapper : IWin32Window {
        private IntPtr _hwnd;
        public WindowWrapper(IntPtr handle) {
            _hwnd = handle;
        }
        public WindowWrapper(long hwnd) {
            _hwnd = new IntPtr(hwnd);
        }
        public IntPtr Handle {
            get { return _hwnd; }
        }
    }
}
