using System;

namespace Torrora.Media.Device
{
    /// <summary>
    /// Exception for when the library is missing on the device but the GallaVia Media Sync Libraries do not recognize the library.
    /// </summary>
    public class MissingLibraryException : Exception
    {
        private string _libraryName;

        public MissingLibraryException(string libraryName)
        {
            _libraryName = libraryName;
        }

        public string LibraryName
        {
            get 
            {
                return _libraryName;
            }
        }
    }
}
