/*
 * Sets _Needs_Context to false for this type; because the flag is static, the base flag and this
 * one stay separate.
 */
namespace msclr.interop
{
    internal class NonContextNode : context_node_base
    {
        public static new bool _Needs_Context = false;
    }
}
