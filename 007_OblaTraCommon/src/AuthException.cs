/*
 * Represents an authentication failure that carries two texts: the base exception message, and a
 * separate UserMessage for display. It can also carry an optional numeric ErrorNumber.
 */
using System;

namespace OblaTra.Common
{
    public class AuthException : NeoException
    {
        public string UserMessage { get; set; }

        /// <summary>
        /// Stays 0 unless set by the three-argument constructor or through the setter.
        /// </summary>
        public int ErrorNumber { get; set; }

        public AuthException() { }

        /// <summary>
        /// UserMessage is set to the same text as the base message.
        /// </summary>
        public AuthException(string message)
            : base(message)
        {
            this.UserMessage = message;
        }

        public AuthException(string message, string userMessage)
            : base(message)
        {
            this.UserMessage = userMessage;
        }

        public AuthException(string message, string userMessage, int errorNumber)
            : base(message)
        {
            this.UserMessage = userMessage;
            this.ErrorNumber = errorNumber;
        }

        /// <summary>
        /// UserMessage is left null and ErrorNumber is left 0, the same as with the parameterless
        /// constructor.
        /// </summary>
        public AuthException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
