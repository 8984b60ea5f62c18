/*
 * Runs an action until it completes, cancellation is requested, or it throws an exception that the
 * predicate does not treat as a block. A blocked exception raises Blocked with an Unblock
 * callback, and the invoking thread waits for a handler to call it before retrying or rethrowing.
 */
using Torrora.Common.Utilities.Events;
using Torrora.Common.Utilities.Tasks;
using CalneVio.Services.Common.Scheduler;
using System;
using System.Threading;



namespace Torrora.Media.Transport.Commands
{
    public class BlockableAction
    {
        readonly Action _action;
        readonly Func<Exception, bool> _isBlocked;
        readonly CancellationTokenSource _cancelToken;
        public event EventHandler<WorkBlockedEventArgs> Blocked;



        public BlockableAction

        (
            Action                  action,
            Func<Exception, bool>   isBlocked,
            CancellationTokenSource cancelToken
        )
        {
            _action     = action;
            _isBlocked  = isBlocked;
            _cancelToken= cancelToken;
        }



        public void Invoke()
        {
            var attempts = 0;
            while( !_cancelToken.IsCancellationRequested )
            {
                try
                {
                    _action();
                }
                catch( Exception ex )
                {
                    // The predicate runs first, so TryUnblock sees only blocked exceptions; the
                    // post-increment reports 0 previous attempts on the first block.
                    if(  _isBlocked( ex )  &&  TryUnblock( attempts++ )  )
                    {
                        continue;
                    }

                    // Rethrowing this way keeps the original stack trace.
                    throw;
                }

                break; // no exceptions, we are done now.
            }
        }



        bool TryUnblock( int previousAttempts )
        {
            var e = new WorkBlockedEventArgs
            {
                Reason          = DeviceWorkBlockedReason.Unknown,
                PreviousAttempts= previousAttempts,
                CancelToken     = _cancelToken.Token
            };

            var waitForContinue = new ManualResetEventSlim();

            var isUnblocked = false;
            // Records whether to retry, pauses for waitTime unless cancelled, then releases the
            // waiting invoker.
            e.Unblock = ( tryAgain, waitTime ) =>
            {
                isUnblocked = tryAgain;

                TaskThread.Pause( waitTime, _cancelToken.Token );

                waitForContinue.Set();
            };

            Blocked.Raise( this, e );

            // Throws OperationCanceledException if the token is cancelled while waiting.
            waitForContinue.Wait( _cancelToken.Token );

            // Returning true when cancelled makes Invoke continue, so the loop condition ends it
            // quietly instead of rethrowing.
            return isUnblocked  ||  _cancelToken.IsCancellationRequested;
        }
    }
}
