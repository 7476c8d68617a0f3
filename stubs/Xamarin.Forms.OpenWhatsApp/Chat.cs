// Stand-in for Xamarin.Forms.OpenWhatsApp.Chat: a phone opens the messaging app on a chat with the number
// and the text typed in; here each call is recorded in Opened, which stubs/Phone reads.
using System.Collections.Generic;

namespace Xamarin.Forms.OpenWhatsApp
{
    public static class Chat
    {
        /// <summary>Each chat opened: the phone number and the message, in order.</summary>
        public static readonly List<(string Number, string Message)> Opened = new List<(string, string)>();

        public static void Open(string number, string message)
        {
            lock (Opened) Opened.Add((number, message));
        }
    }
}
