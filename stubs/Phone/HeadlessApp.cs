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
        public static T Start<T>(HeadlessPlatform platform, Func<T> create) where T : Application
        {
            T app = null;
            platform.Run(() => app = create());
            platform.Run(() =>
            {
                app.DescendantAdded += (_, e) => Attach(e.Element);
                app.ModalPushing += (_, e) => Attach(e.Modal);
                app.ModalPushed += (_, e) => e.Modal.SendAppearing();
                app.ModalPopped += (_, e) => e.Modal.SendDisappearing();
                app.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Application.MainPage)) Attach(app.MainPage); };
                Attach(app.MainPage);
                app.SendStart();
                app.MainPage?.SendAppearing();
            });
            return app;
        }

        static void Attach(Element element)
        {
            if (element == null) return;
            foreach (var e in new[] { element }.Concat(element.Descendants()))
            {
                if (e is Page page && !page.IsPlatformEnabled)
                {
                    page.IsPlatformEnabled = true;            // flushes queued DisplayAlert calls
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
                }
            }
        }

        /// Find an x:Name'd element (XamlG fields are private).
        public static T Named<T>(this Element scope, string name) where T : Element => scope.FindByName<T>(name)
            ?? throw new InvalidOperationException($"no element x:Name='{name}' of type {typeof(T).Name}");
    }
}
