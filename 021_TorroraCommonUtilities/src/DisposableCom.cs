using System;
using System.Runtime.InteropServices;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// Holds a COM object (a shell folder, an enumerator, an image extractor) and releases its runtime
    /// callable wrapper when disposed; with finalRelease every reference the wrapper holds is dropped.
    /// </summary>
    public class DisposableCom : IDisposable
    {
        private object _comObject;
        private readonly bool _finalRelease;

        public DisposableCom(object comObject)
            : this(comObject, false)
        {
        }

        public DisposableCom(object comObject, bool finalRelease)
        {
            _comObject = comObject;
            _finalRelease = finalRelease;
        }

        public void Dispose()
        {
            object comObject = _comObject;
            _comObject = null;
            if (comObject != null && Marshal.IsComObject(comObject))
            {
                if (_finalRelease)
                {
                    Marshal.FinalReleaseComObject(comObject);
                }
                else
                {
                    Marshal.ReleaseComObject(comObject);
                }
            }
        }
    }
}
