/*
 * Exception type that adds no state; its three constructors pass any message and inner exception
 * straight to Exception.
 */
using System;

namespace DraroVio.Exceptions
{
    public class FormPageImpedimentoException : Exception
    {
        public FormPageImpedimentoException()
        {
        }

        public FormPageImpedimentoException(string message) : base(message)
        {
        }

        public FormPageImpedimentoException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
