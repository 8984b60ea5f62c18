/*
 * Keeps a list of objects tied to marshaled strings and disposes every IDisposable in it when the
 * context is disposed.
 */
namespace msclr.interop
{
    using System.Collections.Generic;

    internal partial class marshal_context : System.IDisposable
    {
        /// <summary>
        /// Walks the list in insertion order and skips entries that are not IDisposable. The list
        /// itself is not emptied.
        /// </summary>
        private void CleanUp()
        {
            System.IDisposable _2 = null;
            object _1 = null;
            LinkedList<object>.Enumerator _3 = _clean_up_list.GetEnumerator();

            while (_3.MoveNext())
            {
                _1 = _3.Current;
                _2 = _1 as System.IDisposable;
                if (_2 != null)
                {
                    _2.Dispose();
                }
            }
        }

        /// <summary>
        /// Only an explicit Dispose frees anything; the false path does nothing.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
                CleanUp();
        }//Dispose()

        //
        // Summary:
        //     Called by a client to clean up managed resources.
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize((object)this);
        }

        public unsafe ushort* MarshalString(string _from)
        {
            // The cleanup list is passed to StringMarshaler.marshal_as, so anything it adds there
            // is disposed along with this context.
            ushort* to = StringMarshaler.marshal_as(_from, _clean_up_list);
            return to;
        }

        // Objects disposed together with the context
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        public marshal_context()
        {
        }

        public partial class StringMarshaler
        {
        }
    } // class marshal_context
}//namespace msclr.interop
