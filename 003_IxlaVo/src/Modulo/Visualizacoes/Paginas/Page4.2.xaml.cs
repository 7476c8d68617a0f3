using Acr.UserDialogs;
using Com.OneSignal;
using System.Security.Cryptography.X509Certificates;
using DraroVio.UI.SyncFusion;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;



namespace IxlaVo.Modulo.Visualizacoes.Paginas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Page4 : ContentPage
	{
		/// <summary>
		/// Code-behind only builds the XAML; switch states are neither loaded nor saved here.
		/// </summary>
		public Page4 ()
		{
			// Populates the named YsCheckBox fields; reading them before this call yields null.
			InitializeComponent();
		}
	}
}
