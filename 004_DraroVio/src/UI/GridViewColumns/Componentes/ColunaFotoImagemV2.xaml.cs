/*
 * Shows the photos listed in a comma-separated Imagens string as tappable image buttons in
 * carMain, or a single placeholder icon when the string is null or empty. Changing Imagens runs
 * SetarImagens, which looks up each entry through ImageCache and rebuilds the items. Tapping a
 * photo opens it in a ColunaFotoVisualizarV2 popup, while tapping the placeholder raises Clicked
 * instead.
 */
using System;
using System.Linq;
using Microcharts.Forms;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using Syncfusion.Pdf.Security;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OblaTra.Client.Mobile;

namespace DraroVio.UI.GridViewColumns.Componentes
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ColunaFotoImagemV2 : ContentView
	{
		public static readonly BindableProperty ImagensProperty = BindableProperty.Create("Imagens", typeof(string), typeof(ColunaFotoImagemV2), null, defaultBindingMode: BindingMode.OneWay, propertyChanged: SetarImagens);
		public string Imagens
		{
			get { return (string)GetValue(ImagensProperty); }
			set { SetValue(ImagensProperty, value); }
		}

		public event EventHandler Clicked;
		/// <summary>
		/// Only the placeholder button calls this, so subscribers hear of a tap only while no
		/// photos are shown.
		/// </summary>
		public void OnClicked()
		{
			Clicked?.Invoke(this, null);
		}

		public async void Zoom(ImageButton sender)
		{
			await PopupNavigation.Instance.PushAsync(new ColunaFotoVisualizarV2(sender.Source), true);
		}

		public ColunaFotoImagemV2()
		{
			InitializeComponent();
		}

		private static void SetarImagens(BindableObject bindable, object oldvalue, object newvalue)
		{
			var esta = (ColunaFotoImagemV2)bindable;
			if (newvalue != oldvalue)
			{
				ImageButton[] atributos;
				if (newvalue != null && newvalue.ToString() != "")
				{
					// Each comma-separated entry becomes one button, and each cache lookup blocks
					// until its path is known, so "a,b" builds two buttons after two lookups.
					atributos = newvalue.ToString().Split(',').Select(x => new ImageButton { Source = ImageCache.GetCachedImagePath(x, Reg.DiretorioCacheImagens).ConfigureAwait(false).GetAwaiter().GetResult(), BackgroundColor = Color.Transparent }).ToArray();

					foreach (ImageButton img in atributos)
					{
						img.Clicked += (sender, e) => { esta.Zoom(img); };
					}

					esta.carMain.HeightRequest = 150;
					esta.carMain.ItemsSource = atributos;
					esta.carMain.ShowIndicators = true;
				}
				else
				{
					// The placeholder is a single silver FontAwesome icon, so the carousel is made
					// shorter and its indicators are hidden.
					atributos = new[] {
						new ImageButton{Source=FontAwesome.Get("\uf332",Color.Silver,100), HeightRequest=50, BackgroundColor=Color.Transparent},
					};

					foreach (ImageButton imb in atributos)
					{
						imb.Clicked += (sender, e) => { esta.OnClicked(); };
					}

					esta.carMain.HeightRequest = 60;
					esta.carMain.ItemsSource = atributos;
					esta.carMain.ShowIndicators = false;
				}
			}
		}
	}
}
