/*
 * Copies a managed string into unmanaged memory as UTF-16 and frees that memory on disposal. The
 * constructor writes the buffer address through the caller's char**, so native code can use it
 * while this object lives. Dispose releases the buffer with Marshal.FreeHGlobal.
 */
namespace msclr.interop
{
    using System;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Security.Permissions;

    internal class HGlobalUnicodeString : context_node_base, IDisposable
    {
        private IntPtr _ip;

        public unsafe HGlobalUnicodeString(char** _to_object, string _from_object)
        {
            // A null string gives IntPtr.Zero, which FreeBuffer then skips.
            this._ip = Marshal.StringToHGlobalUni(_from_object);
            *_to_object = (char*) this._ip.ToPointer();
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches free the buffer, so the result is the same whichever way disposal
            // arrives.
            if (disposing)
            {
                this.FreeBuffer();
            }
            else
            {
                this.FreeBuffer();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        private void FreeBuffer()
        {
            if (this._ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this._ip);
            }
            GC.KeepAlive(this);
        }
    }
}
