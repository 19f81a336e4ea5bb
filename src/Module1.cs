using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native helpers called by the interop holders.
/// </summary>
internal static class Module1
{
    /// <summary>
    /// Frees an unmanaged buffer that was allocated from the HGlobal heap, as HGlobalUnicodeString
    /// allocates it. A null pointer frees nothing.
    /// </summary>
    internal static unsafe void adi(void* pointer)
    {
        Marshal.FreeHGlobal((IntPtr)pointer);
    }
}
