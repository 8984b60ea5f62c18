using System.Threading;
using CalneVio.Services.Tasks;

namespace Torrora.Media.Source
{
    /// <summary>
    /// Lets a load that takes a cancellation token run under a cancelable task: the token is cancelled when the
    /// task is (the task cancels its children).
    /// </summary>
    internal static class CancelableExtensions
    {
        public static CancellationToken ToCancellationToken(this ICancelable task)
        {
            var tokenCancelable = new TokenCancelable();
            task.AddChild(tokenCancelable);
            return tokenCancelable.Token;
        }

        private sealed class TokenCancelable : CancelToken
        {
            private readonly CancellationTokenSource _source = new CancellationTokenSource();

            public CancellationToken Token
            {
                get { return _source.Token; }
            }

            public override void Cancel()
            {
                base.Cancel();
                _source.Cancel();
            }
        }
    }
}
