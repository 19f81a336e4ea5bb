/*
 * Holds a raw sbyte pointer and releases it through Marshal.FreeHGlobal when disposed.
 * Dispose(true) frees it directly, while the other path goes through ReleasePointer, which makes
 * the same call.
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

    internal class NativePointerHolder : context_node_base, IDisposable
    {
        /// <summary>
        /// Must point at memory that Marshal.FreeHGlobal can release, since every disposal path
        /// hands it to that call.
        /// </summary>
        private unsafe sbyte* _ptr;

        /// <summary>
        /// The managed and unmanaged dispose paths both release the same pointer through
        /// Marshal.FreeHGlobal.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Marshal.FreeHGlobal((IntPtr) this._ptr);
                GC.KeepAlive(this);
            }
            else
            {
                this.ReleasePointer();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Finalization is suppressed after the free, so the pointer goes through only this
            // release path.
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        private unsafe void ReleasePointer()
        {
            Marshal.FreeHGlobal((IntPtr) this._ptr);
            GC.KeepAlive(this);
        }
    }
}
