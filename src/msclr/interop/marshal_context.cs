/*
 * Collects objects in a linked list and, when the context is disposed, disposes each one that
 * implements IDisposable, in list order. Entries that aren't IDisposable are skipped.
 */
namespace msclr.interop
{
    using System;
    using System.Collections.Generic;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.InteropServices;

    internal class marshal_context : IDisposable
    {
        /// <summary>
        /// The list reference can't change after construction, but any code in the assembly can
        /// change its contents.
        /// </summary>
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        public marshal_context()
        {
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Only the disposing path cleans up, so if Dispose(false) is the only call, nothing is
            // released.
            if (disposing)
            {
                this.CleanUp();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        private void CleanUp()
        {
            LinkedList<object>.Enumerator enumerator = this._clean_up_list.GetEnumerator();
            // An empty list skips the loop entirely.
            if (enumerator.MoveNext())
            {
                do
                {
                    IDisposable current = enumerator.Current as IDisposable;
                    if (current != null)
                    {
                        current.Dispose();
                    }
                }
                while (enumerator.MoveNext());
            }
            GC.KeepAlive(this);
        }
    }
}
