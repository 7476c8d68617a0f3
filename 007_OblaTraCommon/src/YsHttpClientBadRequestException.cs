/*
 * Adds no members to Exception and does not derive from NeoException, so handlers that catch
 * NeoException do not catch it.
 */
using System;

namespace OblaTra.Common
{
    public class YsHttpClientBadRequestException : Exception
    {
        public YsHttpClientBadRequestException() { }

        public YsHttpClientBadRequestException(string message) : base(message) { }

        public YsHttpClientBadRequestException(string message, Exception innerException) : base(message, innerException) { }
    }
}
