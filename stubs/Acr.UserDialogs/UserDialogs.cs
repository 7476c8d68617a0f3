// Stand-in for Acr.UserDialogs (UserDialogs.Instance, IUserDialogs, IProgressDialog, ToastConfig, MaskType,
// ToastPosition): nothing is drawn; a loading or progress dialog is open from its call until disposed, a toast
// is shown once. The phone stand-in (and tests) see them through the static hook on UserDialogs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Acr.UserDialogs
{
    public enum MaskType { Black, None }

    public enum ToastPosition { Bottom, Top }

    public class ToastConfig
    {
        public ToastConfig(string message) { Message = message; }
        public string Message { get; set; }
        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(3);
        public ToastPosition Position { get; set; } = ToastPosition.Bottom;
    }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        int PercentComplete { get; set; }
        bool IsShowing { get; }
    }

    public interface IUserDialogs
    {
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
        IDisposable Toast(ToastConfig cfg);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new StandInDialogs();

        // ---- hook for the phone stand-in and tests ----
        private static readonly List<IProgressDialog> open = new List<IProgressDialog>();
        private static readonly List<ToastConfig> toasts = new List<ToastConfig>();

        /// <summary>The loading/progress dialogs open now, oldest first.</summary>
        public static IReadOnlyList<IProgressDialog> OpenDialogs { get { lock (open) return open.ToList(); } }
        /// <summary>Every toast shown since the start (or the last ClearToasts).</summary>
        public static IReadOnlyList<ToastConfig> Toasts { get { lock (toasts) return toasts.ToList(); } }
        public static event Action<IProgressDialog> DialogOpened;
        public static event Action<IProgressDialog> DialogClosed;
        public static event Action<ToastConfig> ToastShown;

        public static void ClearToasts() { lock (toasts) toasts.Clear(); }

        private sealed class StandInDialogs : IUserDialogs
        {
            /// <summary>
            /// The stub ignores `onCancel`, `cancelText` and `maskType`, so no cancel action ever
            /// runs. The library shows a cancel button that calls `onCancel` when one is given.
            /// </summary>
            public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
                => new Dialog(title, show);

            public IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
                => new Dialog(title, show);

            public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
                => Toast(new ToastConfig(title) { Duration = dismissTimer ?? TimeSpan.FromSeconds(3) });

            /// <summary>
            /// The returned object was never showing, so disposing it does nothing. The library's
            /// returned disposable dismisses a toast that is still on screen.
            /// </summary>
            public IDisposable Toast(ToastConfig cfg)
            {
                lock (toasts) toasts.Add(cfg);
                ToastShown?.Invoke(cfg);
                return new Dialog(null, false);
            }
        }

        private sealed class Dialog : IProgressDialog
        {
            public Dialog(string title, bool show)
            {
                Title = title;
                if (!show) return;
                IsShowing = true;
                lock (open) open.Add(this);
                DialogOpened?.Invoke(this);
            }

            public string Title { get; set; }
            public int PercentComplete { get; set; }
            public bool IsShowing { get; private set; }

            public void Dispose()
            {
                if (!IsShowing) return;
                IsShowing = false;
                lock (open) open.Remove(this);
                DialogClosed?.Invoke(this);
            }

            public override string ToString() => Title;
        }
    }
}
