/*
 * Exception pairing a message with a GallaViaIdError code, fixed at construction and read-only to
 * callers.
 */
using System;

namespace CalneVio.Services.GallaViaId
{
    public class GallaViaIdException : ApplicationException
    {
        public GallaViaIdException(string err, GallaViaIdError errCode) : base (err)
        {
            this.Error = errCode;
        }

        public GallaViaIdError Error 
        {
            get; private set;
        }
    }
}
