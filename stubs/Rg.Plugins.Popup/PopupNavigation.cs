// Stand-in for Rg.Plugins.Popup's navigation (Contracts.IPopupNavigation, Services.PopupNavigation,
// Events.PopupNavigationEventArgs): one stack of open popups over the app's pages. A push hangs the popup
// under the Application (resources, alerts) and raises its Appearing; a pop raises its Disappearing.
// The phone stand-in reads PopupStack and listens to Pushed/Popped. As on a phone, a failed push or pop
// (page already open, empty stack) faults the returned task.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page) { Page = page; }
        public PopupPage Page { get; }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        event EventHandler<PopupNavigationEventArgs> Pushed;
        event EventHandler<PopupNavigationEventArgs> Popped;
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new Stack();

        private sealed class Stack : IPopupNavigation
        {
            private readonly List<PopupPage> pages = new List<PopupPage>();

            public event EventHandler<PopupNavigationEventArgs> Pushed;
            public event EventHandler<PopupNavigationEventArgs> Popped;

            public IReadOnlyList<PopupPage> PopupStack { get { lock (pages) return pages.ToList(); } }

            /// <summary>
            /// The animate argument is ignored, so a push goes straight to Appearing, whereas
            /// Rg.Plugins.Popup first plays the page's Animation when animate is true.
            /// </summary>
            public async Task PushAsync(PopupPage page, bool animate = true)
            {
                if (page == null) throw new ArgumentNullException(nameof(page));
                lock (pages)
                {
                    if (pages.Contains(page)) throw new InvalidOperationException("The page has already been pushed.");
                    pages.Add(page);
                }
                if (page.Parent == null && Application.Current != null) page.Parent = Application.Current;
                page.SendAppearing();
                Pushed?.Invoke(this, new PopupNavigationEventArgs(page));
            }

            public async Task PopAsync(bool animate = true)
            {
                PopupPage top;
                lock (pages) top = pages.LastOrDefault();
                if (top == null) throw new IndexOutOfRangeException("No Page in PopupStack");
                await RemovePageAsync(top, animate);
            }

            public async Task PopAllAsync(bool animate = true)
            {
                if (PopupStack.Count == 0) throw new IndexOutOfRangeException("No Page in PopupStack");
                foreach (var page in PopupStack.Reverse()) await RemovePageAsync(page, animate);
            }

            public async Task RemovePageAsync(PopupPage page, bool animate = true)
            {
                lock (pages)
                    if (!pages.Remove(page)) throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
                page.SendDisappearing();
                if (page.Parent == Application.Current) page.Parent = null;
                Popped?.Invoke(this, new PopupNavigationEventArgs(page));
            }
        }
    }
}
