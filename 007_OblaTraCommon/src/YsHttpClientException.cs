/*
 * Derives directly from Exception. The first two constructors supply a fixed Portuguese message
 * that reports a server communication error and asks the user to contact the team.
 */
using System;

namespace OblaTra.Common
{
    public class YsHttpClientException : Exception
    {
        public YsHttpClientException()
            : base("Ocorreu um erro ao comunicar com o servidor. Por favor, entre em contato com nossa equipe e informe o ocorrido.")
        { }

        public YsHttpClientException(Exception innerException)
            : base("Ocorreu um erro ao comunicar com o servidor. Por favor, entre em contato com nossa equipe e informe o ocorrido.", innerException)
        { }

        public YsHttpClientException(string message) : base(message) { }

        public YsHttpClientException(string message, Exception innerException) : base(message, innerException) { }
    }
}
