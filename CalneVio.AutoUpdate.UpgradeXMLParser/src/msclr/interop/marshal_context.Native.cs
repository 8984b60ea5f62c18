namespace msclr.interop
{
    using System.Collections.Generic;

    /// <summary>
    /// The marshal_as instances that were compiled to native code in the original assembly.
    /// </summary>
    internal partial class marshal_context
    {
        /// <summary>marshal_as&lt;String^&gt;(const wchar_t*): needs no clean-up.</summary>
        public unsafe string ConvertToManaged(ushort* _from)
        {
            return StringMarshaler.marshal_as(&_from, this._clean_up_list);
        }

        public partial class ContextHolder
        {
            /// <summary>
            /// marshal_as&lt;const char*&gt;(String^): the ANSI copy is freed when the context is
            /// disposed.
            /// </summary>
            public static unsafe sbyte* marshal_as(string _from, LinkedList<object> _clean_up_list)
            {
                sbyte* result;
                _clean_up_list.AddLast(new NativeBuffer(&result, _from));
                return result;
            }
        }
    }
}
