using System;
using System.Windows.Forms;

namespace Evvinor.Gemini.Utility.Basic
{
    /// <summary>
    /// Interface do Windows
    /// </summary>
    internal class WindowWrapper : IWin32Window
    {
        /// <summary>
        /// Handle
        /// </summary>
        private IntPtr _handle;

        /// <summary>
        /// Explicit implementation: the handle is only reachable through IWin32Window, which is how
        /// the folder dialog receives its owner window.
        /// </summary>
        IntPtr IWin32Window.Handle
        {
            get { return _handle; }
        }

        /// <summary>
        /// Construtor padrão
        /// </summary>
        /// <param name="handle">Handle</param>
        public WindowWrapper(IntPtr handle)
        {
            _handle = handle;
        }
    }
}
