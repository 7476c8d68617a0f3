// Stand-in for Forms9Patch.Toast: a phone shows the message in a pop-up; here it goes to the Shown hook,
// which stubs/Phone prints, and to the list of shown toasts.
using System;
using System.Collections.Generic;

namespace Forms9Patch
{
    public class Toast : IDisposable
    {
        /// <summary>Each toast's title and text, in order.</summary>
        public static readonly List<(string Title, string Text)> History = new List<(string, string)>();
        /// <summary>Raised for each toast shown (title, text); stubs/Phone shows it.</summary>
        public static event Action<string, string> Shown;

        Toast() { }

        public static Toast Create(string title, string text)
        {
            lock (History) History.Add((title, text));
            Shown?.Invoke(title, text);
            return new Toast();
        }

        public void Dispose() { }
    }
}
