/*
 * Shows a supplied image in a popup page that closes when its tap gesture fires or when the
 * background is clicked.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace DraroVio.UI.GridViewColumns.Componentes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColunaFotoVisualizar : Rg.Plugins.Popup.Pages.PopupPage
    {
        public ColunaFotoVisualizar(ImageSource source)
        {
            InitializeComponent();

            // This must come after InitializeComponent, which creates imgMain.
            imgMain.Source = source;

            CloseWhenBackgroundIsClicked = true;
        }


        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Removes the topmost popup, which is this page when it was the last one pushed.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }

    }
}
