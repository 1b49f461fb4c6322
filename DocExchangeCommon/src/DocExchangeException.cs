/*
 * Defines the application's exception type, built from a message, an inner exception, or a
 * String.Format template filled from string arguments.
 */
using System;

namespace DocExchange.Common
{
    public class DocExchangeException : Exception
    {
        public DocExchangeException(string msg)
            : base(msg)
        { }

        public DocExchangeException(string msg, Exception ex)
            : base(msg, ex)
        { }

        /// <summary>
        /// A template with more placeholders than args throws FormatException.
        /// </summary>
        public DocExchangeException(string format, params string[] args)
            : base(string.Format(format, args))
        { }

        public DocExchangeException( Exception ex,string format, params string[] args) : base(string.Format(format, args), ex)
        { }
    }
}
