/*
 * Shows a given image in a popup page; tapping the background or the element wired to the tap
 * handler pops the top popup with animation.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraroVio.UI.GridViewColumns.Componentes
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ColunaFotoVisualizarV2 : Rg.Plugins.Popup.Pages.PopupPage
	{
		public ColunaFotoVisualizarV2(ImageSource source)
		{
			InitializeComponent ();

			// imgMain exists only after InitializeComponent builds the XAML, so this assignment
			// must follow it.
			imgMain.Source = source;
			this.CloseWhenBackgroundIsClicked = true;
		}

		private async void TapGestureRecognizer_Tapped ( object sender, EventArgs e )
		{
			await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
		}
	}
}
