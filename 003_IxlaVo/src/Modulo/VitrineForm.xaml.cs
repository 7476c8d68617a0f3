/*
 * Form page over the Vitrine table mapping that only loads its XAML. Vitrine opens it in Insert or
 * Update mode and sets GridPage to itself.
 */
using Acr.UserDialogs;
using Plugin.Media;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using IxlaVo.RegrasNegocio;
using IxlaVo.YSPages;
using DraroVio.Dados;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.UI;


namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VitrineForm : SVFormPage
	{
		public VitrineForm() : base(TableMapping.Vitrine)
		{
			InitializeComponent ();
		}
	}
}
