/*
 * Defines an exception for business rule failures that carries a settable code and user message
 * beside the base message and inner exception.
 */
using System;

namespace OblaTra.BusinessRules
{
    /// <summary>
    /// Business Rules Exception
    /// </summary>
    public class BusinessRuleException : Exception
    {
        public string Code { set; get; }

        public string UserMessage { set; get; }

        /// <summary>
        /// Neither constructor sets Code or UserMessage, so both stay null until assigned.
        /// </summary>
        public BusinessRuleException()
        {
        }

        /// <summary>
        /// BusinessRuleException
        /// </summary>
        public BusinessRuleException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
