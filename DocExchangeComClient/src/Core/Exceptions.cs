/*
 * Defines three exception types for repository, cryptography and connection failures. Each passes
 * its message, and any inner exception, straight to Exception. The format-string overloads build
 * the message with string.Format before the base constructor runs.
 */
using System;

namespace DocExchange.ComClient.Core
{
    public class RepositoryException:Exception
    {
        public RepositoryException(string msg):base(msg)
        {
        }

        public RepositoryException(string msg, Exception ex)
            : base(msg,ex)
        {
        }
        /// <summary>
        /// Placeholders such as {0} are filled from args, so ("Doc {0} missing", "42") gives "Doc
        /// 42 missing". A placeholder index beyond args makes string.Format throw FormatException
        /// instead.
        /// </summary>
        public RepositoryException(string format, params string[] args)
            : base(string.Format(format, args))
        {
        }
        public RepositoryException(Exception ex, string format, params string[] args)
            : base(string.Format(format, args),ex)
        {
        }
    }
    public class CryptoException : Exception
    {
        public CryptoException(string msg) : base(msg)
        {
        }

        public CryptoException(string msg, Exception ex)
            : base(msg, ex)
        {
        }
        public CryptoException(Exception ex, string format, params string[] args)
            : base(string.Format(format, args), ex)
        {
        }
    }
    public class ConnectionException : Exception
    {
        public ConnectionException(string msg) : base(msg)
        {
        }
    }
}
