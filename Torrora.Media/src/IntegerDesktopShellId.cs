/*
 * Wraps a long value as an IntegerMediaId and adds no behavior.
 */
namespace Torrora.Media
{
    using Torrora.Media.Common;

    public class IntegerDesktopShellId : IntegerMediaId
    {
        public IntegerDesktopShellId(long id)
            : base(id)
        {
        }
    }
}
