/*
 * Declares the COM interface through which desktop code passes an owner window handle to a Windows
 * Runtime object.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion

namespace JalviTo
{
    [ComImport]
    [Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInitializeWithWindow
    {
        void Initialize(IntPtr hwnd);
    }
}
