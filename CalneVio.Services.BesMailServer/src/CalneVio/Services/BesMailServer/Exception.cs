using System;

namespace CalneVio.Services.BesMailServer
{
    /// <summary>
    /// An exception class describing various MailServer failures.
    /// </summary>
    public class MailServerException : ApplicationException
    {
        /// <summary>
        /// Defaults to 255, the same value as MailServerError.Unknown, so a message-only exception
        /// reports an unknown code on both properties.
        /// </summary>
        private int _msErrCode = 255;
        private MailServerError _errorCode = MailServerError.Unknown;

        /// <summary>
        /// Inits a new instance of MailServerException.
        /// </summary>
        /// <param name="err">The error description.</param>
        public MailServerException(string err) : base(err) { }

        /// <summary>
        /// Inits a new instance of MailServerException with
        /// a custom error code.
        /// </summary>
        /// <param name="err">The error description.</param>
        /// <param name="error">The error.</param>
        public MailServerException(string err, MailServerError error) : base(err)
        {
            // An enum-based error has no raw code from the mail server layer, so the raw code
            // stays at 255.
            _msErrCode = 255;
            _errorCode = error;
        }

        /// <summary>
        /// Inits a new instance of MailServerException with
        /// a custom error code given as an integer.
        /// </summary>
        /// <param name="err">The error description.</param>
        /// <param name="msErrCode">The error code.</param>
        public MailServerException(string err, int msErrCode) : base(err) {
            _msErrCode = msErrCode;

            // Codes with no enum member, for example 9 or 11, map to Unknown, while MSErrorCode
            // still keeps the raw value.
            if (Enum.IsDefined(typeof(MailServerError), _msErrCode))
            {
                // Enum.ToObject converts the boxed int to the enum member, so a raw 14 becomes
                // NoPolicies.
                _errorCode = (MailServerError) Enum.ToObject(typeof(MailServerError), _msErrCode);
            }
            else
            {
                _errorCode = MailServerError.Unknown;
            }
        }

        /// <summary>
        /// Gets the error code handed from the MailServer layer.
        /// </summary>
        /// <value>The MS error code.</value>
        public int MSErrorCode
        {
            get { return _msErrCode; }
        }

        /// <summary>
        /// Gets the error code of the exception.
        /// </summary>
        /// <value>The error code.</value>
        public MailServerError ErrorCode
        {
            get { return _errorCode; }
        }
    }

    /// <summary>
    /// An exception class describing activation failures.
    /// </summary>
    public class ActivationException : MailServerException
    {
        /// <summary>
        /// Inits a new instance of ActivationException.
        /// </summary>
        /// <param name="err">The error description.</param>
        public ActivationException(string err) : base(err) { }
    }
}
