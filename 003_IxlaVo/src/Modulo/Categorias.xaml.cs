/*
 * Grid page for categories, built with 85 passed to the base constructor. A tapped row offers an
 * edit action that opens CategoriasForm loaded with that row's prca_id. A null row opens a blank
 * form for a new record. In both cases the form gets this grid as its GridPage.
 */
using Syncfusion.Licensing;
using IxlaVo.YSPages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.AccessControl;
using DraroVio.Dados;
using OblaTra.Client.Mobile;
using DraroVio.UI.Form;
using System.Threading.Tasks;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Categorias : SVGridPage
    {
        public Categorias() : base(85)
        {
            InitializeComponent();

            SelecionarItens = false;
        }

        public async override Task MostrarFormPage(YsDataRow linha = null)
        {
            if (linha != null)
            {
                // Choosing Cancelar or dismissing the sheet returns something other than "Editar",
                // so nothing happens.
                string result = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Editar");

                if (result == "Editar")
                {
                    // RegistroId comes from the row's prca_id column; Convert.ToInt32 throws if
                    // that cell holds DBNull or non-numeric text.
                    var formPage = new CategoriasForm()
                    {
                        RegistroId = Convert.ToInt32(linha["prca_id"]),
                        Operacao = FormOperacao.Edit,
                        GridPage = this
                    };

                    // Popular is awaited before the push, so the edit form is shown only after it
                    // completes; the new-record branch below skips it.
                    await formPage.Popular();
                    await Navigation.PushAsync(formPage, true);
                }
            }
            else
            {
                var formPage = new CategoriasForm()
                {
                    Operacao = FormOperacao.New,
                    GridPage = this
                };

                await Navigation.PushAsync(formPage, true);
            }
        }
    }
}
