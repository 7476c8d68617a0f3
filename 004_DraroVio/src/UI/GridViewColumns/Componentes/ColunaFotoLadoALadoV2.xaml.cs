/*
 * Shows the first photo from a comma-separated Imagens string in imgMain, or a camera placeholder
 * when the string is empty. The cache lookup is awaited, so a result that arrives after Imagens
 * has changed again is dropped.
 */
using System;
using OblaTra.Client.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraroVio.UI.GridViewColumns.Componentes
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ColunaFotoLadoALadoV2 : ContentView
	{
		public static readonly BindableProperty ImagensProperty = BindableProperty.Create("Imagens", typeof(string), typeof(ColunaFotoImagemV2), null, defaultBindingMode: BindingMode.OneWay, propertyChanged: SetarImagens);
		public string Imagens
		{
			get { return (string)GetValue(ImagensProperty); }
			set { SetValue(ImagensProperty, value); }
		}

		public ColunaFotoLadoALadoV2()
		{
			InitializeComponent();
		}

		private static async void SetarImagens(BindableObject bindable, object oldvalue, object newvalue)
		{
			var esta = (ColunaFotoLadoALadoV2)bindable;
			// A null value leaves the current image untouched.
			if (newvalue != oldvalue && newvalue != null)
			{
				if (newvalue.ToString() != "")
				{
					// Only the first entry is shown; the others are ignored.
					var atributos = newvalue.ToString().Split(',');

					var origem = await ImageCache.GetCachedImagePath(atributos[0], Reg.DiretorioCacheImagens);
					if (!Equals(esta.Imagens, newvalue))
						return;
					esta.imgMain.Source = origem;
					esta.imgMain.HeightRequest = 150;
				}
				else
				{
					// When Reg.CaminhoThumbCamera is set, an embedded resource from
					// Reg.AppAssembly replaces the FontAwesome icon.
					if (Reg.CaminhoThumbCamera == null)
						esta.imgMain.Source = FontAwesome.Get("\uf332", Color.Silver, 60);
					else
						esta.imgMain.Source = ImageSource.FromResource(Reg.CaminhoThumbCamera, Reg.AppAssembly);
					esta.imgMain.HeightRequest = 50;
				}
			}
		}
	}
}
