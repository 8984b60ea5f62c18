/*
 * Keeps a list of cleanup objects and hands it to each conversion call. Disposing the context
 * disposes every IDisposable entry in that list, so results that depend on those entries should
 * not be used after the context's using block ends.
 */
namespace msclr.interop
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    internal partial class marshal_context : IDisposable
    {
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        public unsafe sbyte* ConvertToNative(string _from)
        {
            return ContextHolder.marshal_as(_from, this._clean_up_list);
        }

        private void DisposeNodes()
        {
            foreach (object node in this._clean_up_list)
            {
                // Entries that do not implement IDisposable are skipped without raising an error,
                // and an empty list does nothing.
                IDisposable disposable = node as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // Entries are released in the order they were added, because a LinkedList
                // enumerates from front to back.
                this.DisposeNodes();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public partial class ContextHolder
        {
        }

        public class StringMarshaler
        {
            public static unsafe string marshal_as(ushort** _from, LinkedList<object> _clean_up_list)
            {
                return Module1.MarshalAsString(_from);
            }
        }
    }
}
