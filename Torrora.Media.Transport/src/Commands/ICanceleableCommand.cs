namespace Torrora.Media.Transport.Commands
{
    /// <summary>
    /// A command whose running transfer can be stopped, with the reason recorded.
    /// </summary>
    public interface ICanceleableCommand
    {
        /**
         * Gracefully cancel an in-progress transfer. No effect if no transfer in progress.
         */
        void Cancel(MediaTransformingStatus status);  
    }
}
