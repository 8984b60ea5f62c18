/*
 * Contract for objects that can be cancelled, report that request and throw on it.
 */
namespace CalneVio.Services.Tasks
{
    public interface ICancelable
    {
        void Cancel();

        void AddChild(ICancelable child);

        bool IsCancelRequested { get; }
        void ThrowIfCancelRequested();
    }
}
