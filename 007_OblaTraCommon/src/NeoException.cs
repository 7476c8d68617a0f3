/*
 * Base exception type for the common library, which AuthException extends with user-facing
 * details.
 */
using System;

namespace OblaTra.Common
{
    public class NeoException : Exception
    {
        public NeoException() { }

        public NeoException(string message) : base(message) { }

        public NeoException(string message, Exception innerException) : base(message, innerException) { }
    }
}
