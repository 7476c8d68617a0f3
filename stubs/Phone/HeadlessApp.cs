// Part of stubs/Phone, the phone stand-in: a headless Xamarin.Forms platform (no renderers, no Android/iOS).
using System;
using System.Linq;
using Xamarin.Forms;

namespace Phone
{
    /// What a renderer would do for an Application: start it, mark pages "platform enabled"
    /// (needed for DisplayAlert/ActionSheet/Prompt to be sent at all) and send Appearing/Disappearing on navigation.
    public static class HeadlessApp
    {
        /// created: called with the new app before it starts (to listen to it from the first page on).
        public static T Start<T>(HeadlessPlatform platform, Func<T> create, Action<T> created = null) where T : Application
        {
            T app = null;
            platform.Run(() => app = create());
            created?.Invoke(app);
            platform.Run(() =>
            {
                app.DescendantAdded += (_, e) => Attach(e.Element);
                app.ModalPushing += (_, e) => Attach(e.Modal);
                app.ModalPushed += (_, e) => e.Modal.SendAppearing();
                app.ModalPopped += (_, e) =>
                {
                    e.Modal.SendDisappearing();
                    var modals = app.MainPage?.Navigation.ModalStack;   // the page under it is shown again
                    (modals?.Count > 0 ? modals[modals.Count - 1] : app.MainPage)?.SendAppearing();
                };
                var shown = app.MainPage;             // a new MainPage is shown as a phone shows it: the old one goes
                app.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName != nameof(Application.MainPage) || app.MainPage == shown) return;
                    var old = shown;
                    shown = app.MainPage;
                    old?.SendDisappearing();
                    Attach(shown);
                    shown?.SendAppearing();
                };
                Attach(app.MainPage);
                app.SendStart();
                app.MainPage?.SendAppearing();
            });
            return app;
        }

        internal static void Attach(Element element)
        {
            if (element == null) return;
            foreach (var e in new[] { element }.Concat(element.Descendants()))
            {
                if (e is Page page && !page.IsPlatformEnabled)
                {
                    page.IsPlatformEnabled = true;            // flushes queued DisplayAlert calls
                    page.Appearing += (_, a) =>               // a TableView's cells appear with their page
                    {
                        foreach (var cell in page.Descendants().OfType<TableView>().SelectMany(t => t.Root.SelectMany(section => section)).ToList())
                            cell.SendAppearing();
                    };
                    if (page is NavigationPage nav)
                    {
                        nav.Pushed += (_, a) =>
                        {
                            var stack = nav.Navigation.NavigationStack;
                            if (stack.Count > 1) stack[stack.Count - 2].SendDisappearing();
                            a.Page.SendAppearing();
                        };
                        nav.Popped += (_, a) => { a.Page.SendDisappearing(); nav.CurrentPage.SendAppearing(); };
                        nav.PoppedToRoot += (_, a) => nav.CurrentPage.SendAppearing();
                    }
                    if (page is FlyoutPage md)             // (and MasterDetailPage) both panes are shown with it; a new Detail replaces the old
                    {
                        var detail = md.Detail;
                        md.Appearing += (_, a) => { md.Flyout?.SendAppearing(); md.Detail?.SendAppearing(); };
                        md.PropertyChanged += (_, a) =>
                        {
                            if (a.PropertyName != nameof(FlyoutPage.Detail) || md.Detail == detail) return;
                            var old = detail;
                            detail = md.Detail;
                            old?.SendDisappearing();
                            Attach(detail);
                            detail?.SendAppearing();
                        };
                    }
                    if (page is TabbedPage tabs)            // the tab the user picks appears, the one it covers goes
                    {
                        var tab = tabs.CurrentPage;
                        tabs.CurrentPageChanged += (_, a) =>
                        {
                            if (tabs.CurrentPage == tab) return;
                            tab?.SendDisappearing();
                            tab = tabs.CurrentPage;
                            tab?.SendAppearing();
                        };
                    }
                }
            }
        }

        /// Find an x:Name'd element (XamlG fields are private).
        public static T Named<T>(this Element scope, string name) where T : Element => scope.FindByName<T>(name)
            ?? throw new InvalidOperationException($"no element x:Name='{name}' of type {typeof(T).Name}");
    }
}
