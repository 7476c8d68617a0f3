/*
 * Shows a modal popup with a title, a body and OK/Cancel buttons, built on the Rg.Plugins.Popup
 * page type. Each constructor calls InitializeComponent first, because the named elements Titulo,
 * Content, btnOk and btnCancel exist only after it runs. The body is either a styled text label or
 * a caller-supplied view. Commands passed in are stored on the page and bound to the buttons, and
 * Cancel is hidden when no cancel command is given. MostrarAlerta wraps each constructor in a
 * one-line Show that pushes the popup onto the current main page.
 */
using System;

using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;


namespace DraroVio.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayAlertView : Rg.Plugins.Popup.Pages.PopupPage
    {
        public Command OkCommand { get; set; }
        public Command CancelCommand { get; set; }
        /// <summary>
        /// Write-only; each assignment appends another view below what the constructor already
        /// added, rather than replacing it.
        /// </summary>
        public Xamarin.Forms.View AlertContent { set { Content.Children.Add(value); } }
        public DisplayAlertView(String Title, String Text)
        {
            InitializeComponent();

            Titulo.Text = Title;

            Content.Children.Add(new Label { Text = Text, FontSize = 18, TextColor = Color.Black, Margin = new Thickness(5, 10, 5, 10) });

            // Only the OK button stays visible; no command is bound to it in this overload.
            btnCancel.IsVisible = false;
        }

        public DisplayAlertView(String Title, String Text, Xamarin.Forms.Command OkCommand, Xamarin.Forms.Command CancelCommand)
        {
            InitializeComponent();

            Titulo.Text = Title;

            Content.Children.Add(new Label { Text = Text, FontSize = 18, TextColor = Color.Black, Margin = new Thickness(5, 10, 5, 10) });

            this.OkCommand = OkCommand;
            this.CancelCommand = CancelCommand;

            btnOk.Command = OkCommand;
            btnCancel.Command = CancelCommand;
        }

        public DisplayAlertView(string Title, Xamarin.Forms.View Content, Xamarin.Forms.Command OkCommand)
        {
            InitializeComponent();

            Titulo.Text = Title;

            // "this." is required because the parameter named Content hides the page's Content
            // layout.
            this.Content.Children.Add(Content);

            btnCancel.IsVisible = false;

            this.OkCommand = OkCommand;
            btnOk.Command = OkCommand;
        }

        public DisplayAlertView(string Title, Xamarin.Forms.View Content, Xamarin.Forms.Command OkCommand, Xamarin.Forms.Command CancelCommand)
        {
            InitializeComponent();

            Titulo.Text = Title;

            this.Content.Children.Add(Content);

            this.OkCommand = OkCommand;
            this.CancelCommand = CancelCommand;

            btnOk.Command = OkCommand;
            btnCancel.Command = CancelCommand;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private async void RalviLor_Clicked(object sender, EventArgs e)
        {
            // Pops the topmost popup on the global popup stack, whichever page that is.
            await PopupNavigation.Instance.PopAsync();
        }

        private async void RalviLor_Clicked_1(object sender, EventArgs e)
        {
            // Same as the other handler: closing does not depend on which button was pressed.
            await PopupNavigation.Instance.PopAsync();
        }
    }

    public static class MostrarAlerta
    {
        public static void Show(String Title, String Text)
        {
            DisplayAlertView P = new DisplayAlertView(Title, Text);
            // The push is not awaited, so Show returns before the popup is on screen, and a failed
            // push goes unobserved here.
            Xamarin.Forms.Application.Current.MainPage.Navigation.PushPopupAsync(P);
        }

        public static void Show(String Title, String Text, Command OkCommand, Command CancelCommand)
        {
            DisplayAlertView P = new DisplayAlertView(Title, Text, OkCommand, CancelCommand);
            Xamarin.Forms.Application.Current.MainPage.Navigation.PushPopupAsync(P);
        }

        public static void Show(string Title, View Content, Command OkCommand)
        {
            DisplayAlertView P = new DisplayAlertView(Title, Content, OkCommand);
            Xamarin.Forms.Application.Current.MainPage.Navigation.PushPopupAsync(P);
        }

        public static void Show(string Title, View Content, Command OkCommand, Command CancelCommand)
        {
            DisplayAlertView P = new DisplayAlertView(Title, Content, OkCommand, CancelCommand);
            Xamarin.Forms.Application.Current.MainPage.Navigation.PushPopupAsync(P);
        }
    }
}
