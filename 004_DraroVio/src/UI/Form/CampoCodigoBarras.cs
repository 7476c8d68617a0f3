/*
 * Numeric form field with a camera button that fills it from a barcode scan. The constructor
 * places the box and the button side by side in a FlexLayout and marks the box as the main
 * control. A click asks for camera permission and pushes a ZXing scanner page. When a code is
 * read, its text goes into the box and the page is popped. Valor returns DBNull for blank text, so
 * empty input reads as no value.
 */
using System;
using DraroVio.UI.Form;
using Xamarin.Forms;
using DraroVio.UI.SyncFusion;
using ZXing.Net.Mobile.Forms;
using ZXing.Mobile;
using Xamarin.Essentials;

namespace DraroVio.UI.Form
{
    public class CampoCodigoBarras : FormCampo
    {        
		public YsSFNumericBox txt;

        public CampoCodigoBarras(string rotulo = "", bool obrigatorio = false)
        {
            FlexLayout containerBase = new FlexLayout();

            txt = new YsSFNumericBox();

            if (!string.IsNullOrEmpty(rotulo))
            {
                txt.Rotulo = rotulo + (obrigatorio ? " *" : "");
            }
            txt.Obrigatorio = obrigatorio;
            txt.VerticalOptions = LayoutOptions.FillAndExpand;
            txt.HorizontalOptions = LayoutOptions.FillAndExpand;
            // A grow factor of 1 lets the box take all the width left beside the fixed 80-wide
            // button.
            txt.SetValue(FlexLayout.GrowProperty, 1f);            
            containerBase.Children.Add(txt);

            ControlePrincipal = txt;

            // Only iOS sets this flag, which lowers the button's top padding from 20 to 17.
            bool androidIos = false;

            if (Device.RuntimePlatform == Device.iOS)
            {
                androidIos = true;
            }
           

            RalviLor btnScanear = new RalviLor();
            btnScanear.VerticalOptions = LayoutOptions.End;
            btnScanear.Tipo = RalviLorTipo.Link;
            btnScanear.Clicked += BtnScanear_Clicked;
            btnScanear.ImageSource = FontAwesome.Get("\uf465", Color.Black);
            btnScanear.WidthRequest = 80;
            btnScanear.HeightRequest = 35;

            StackLayout marginScan = new StackLayout();
            marginScan.Padding = new Thickness(0, androidIos ? 17 : 20, 0, 0);
            marginScan.Children.Add(btnScanear);

            containerBase.Children.Add(marginScan);
            this.AddControl(containerBase);
        }

        private async void BtnScanear_Clicked(object sender, EventArgs e)
        {
            //Solicita a permissão de câmera ao aplicativo
            var status = await Permissions.RequestAsync<Permissions.Camera>();
            // Only an explicit Denied stops here; any other status goes on to open the scanner.
            if (status == PermissionStatus.Denied)
            {
                YsToast.Toast("O aplicativo não tem permissão para acessar a câmera do dispositivo.");
                return;
            }

            //Instancia objeto para leitura de código de barras
            var scannerPage = new ZXingScannerPage(new MobileBarcodeScanningOptions() { TryHarder = true, TryInverted = true });
            // Scanning is switched off first, so further reads stop while the page closes. The
            // text update and the page pop are then queued on the main thread because both touch
            // the UI.
            scannerPage.OnScanResult += (result) => { 
                // Stop scanning  
                scannerPage.IsScanning = false;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    //Joga o conteúdo lido na caixa de texto
                    txt.Text = result.Text;

                    await Navigation.PopAsync();
                });
            };

            //Acessa página da câmera
            await Navigation.PushAsync(scannerPage, true);
        } 

        public override object Valor 
		{
			get {  

				// Whitespace-only text counts as empty.
				if (txt.Text == null || txt.Text.Trim().Length == 0)
					return DBNull.Value;

				return txt.Text;
			}

			set { 
				txt.Text = (value is DBNull) ? "" : value.ToString();
			}
		}
    }
}
