/*
 * Callback that receives a dialog's result as an untyped object, which the receiver must cast.
 */
namespace CalneVio.Common.Events
{
    public delegate void DialogResultHandler(object result);
}
