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

        /// <summary>Wraps a COM object and keeps its interface type for the caller (the media sources' players).</summary>
        public static Typed<T> From<T>(T comObject) where T : class
        {
            return new Typed<T>(comObject);
        }

        public bool IsDisposed
        {
            get { return _comObject == null; }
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

        /// <summary>A DisposableCom whose COM object is reached, typed, through Com.</summary>
        public class Typed<T> : DisposableCom where T : class
        {
            public Typed(T comObject)
                : base(comObject)
            {
                Com = comObject;
            }

            public T Com { get; private set; }
        }
    }
}
