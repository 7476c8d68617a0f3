/*
 * Shows a carousel after a successful registration. Its first command moves the carousel to
 * position 1, and its second opens a Sincronia page for a first sync using the Email and Senha the
 * caller assigned.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxlaVo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CadastroSucesso : DraroVio.UI.YsPage
    {
        /// <summary>
        /// Set these before the continue command runs, because continuar copies them unchanged into
        /// the Sincronia page.
        /// </summary>
        public string Email { get; set; }
        public string Senha { get; set; }

        public CadastroSucesso()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            Command cmdEntendi = new Command(() =>
            {
                carMain.Position = 1;
            });

            Command cmdContinuar = new Command(async () =>
            {
                await continuar();
            });

            // The array order matters: element 0 advances the carousel and element 1 continues to
            // synchronization.
            carMain.BindingContext = new object[] { cmdEntendi, cmdContinuar };

        }

        private async Task continuar()
        {

            var vVitrine = new Sincronia();
            vVitrine.Email = Email;
            vVitrine.Senha = Senha;
            vVitrine.TipoSincronia = TipoSincronia.PrimeiraSincronia;
            // The Sincronia page is pushed onto the stack, so this page stays beneath it.
            await Navigation.PushAsync(vVitrine);
        }
    }
}
