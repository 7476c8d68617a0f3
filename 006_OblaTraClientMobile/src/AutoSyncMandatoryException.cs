using System;

namespace OblaTra.Client.Mobile
{
	/// <summary>
	/// The exception thrown when a required Automatic Synchronisation cannot complete.
	/// </summary>
	public class AutoSyncMandatoryException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AutoSyncMandatoryException"/> class.
		/// </summary>
		public AutoSyncMandatoryException()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="AutoSyncMandatoryException"/> class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public AutoSyncMandatoryException(string message) : base(message)
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="AutoSyncMandatoryException"/> class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">The initializer for the InnerException property.</param>
		public AutoSyncMandatoryException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
