namespace msclr.interop
{
    /// <summary>
    /// Owns one native buffer freed through Module1.Destruct; there is no finalizer, so it is only
    /// freed when Dispose is called.
    /// </summary>
    internal class NativeBuffer : context_node_base, System.IDisposable
    {
        private void Destroy()
        {
            Release();
        }

        private unsafe void Release()
        {
            if (_ptr != null)
                Module1.Destruct((void*)_ptr);
        }

        /// <summary>
        /// Both branches end in Release, so the buffer is freed whether called from Dispose or not.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
                Destroy();
            else
                Release();
        }//Dispose()

        //
        // Summary:
        //     Called by a client to clean up managed resources.
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize((object)this);
        }

        private unsafe sbyte* _ptr;
    }//class NativeBuffer
}//namespace msclr.interop
