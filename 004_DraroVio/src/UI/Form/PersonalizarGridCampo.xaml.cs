/*
 * Shows one grid column from a layout DataRow as a row with an upper-cased label and a switch
 * holding its active state. When the row carries a positive module id and action id, a background
 * permission check hides the row if the check fails. Flipping the switch writes the new state to
 * grade_layout_mobile and then clears the owning page's gradeMontada and Populado flags.
 */
using Acr.UserDialogs;
using System;
using System.Data;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;

namespace DraroVio.UI.Form
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalizarGridCampo : ContentView
    {
        private bool eventosInicializados = false;




        public View ControlePrincipal { get; set; }

        public virtual string Rotulo { get { return lblRotulo.Text; } set { lblRotulo.Text = value.ToUpper(); } }
        public string GrcoId { get; set; }

        public string Name { get; set; }
        public string Tipo { get; set; }
        public bool GrcoAtivo { get; set; }
        public string CampoDB { get; set; }
        public int IdModulo { get; set; }
        public int IdAcao { get; set; }
        public GridPage page { get; set; }

        public PersonalizarGridCampo(DataRow l, GridPage page)
        {
            InitializeComponent();
            this.page = page;
            this.GrcoId = l["grco_id"].ToString();
            this.Rotulo = l["grco_rotulo"].ToString();
            this.GrcoAtivo = Convert.ToBoolean(l["glmo_ativo"]);
            // A null module id becomes -1, which skips the permission check at the Task.Run below,
            // so the row stays visible; a null action id defaults to 1.
            this.IdModulo = l["grco_modu_id"] is DBNull ? -1 : Convert.ToInt32(l["grco_modu_id"]);
            this.IdAcao = l["grco_acao_id"] is DBNull ? 1 : Convert.ToInt32(l["grco_acao_id"]);

            Task.Run(async () =>
            {
                if (IdModulo > 0 && IdAcao > 0)
                {
                    if (!await User.CheckPermission(IdModulo, IdAcao))
                    {
                        // The check runs on a thread-pool task, so visibility is changed through
                        // the main thread.
                        Device.BeginInvokeOnMainThread(() => IsVisible = false);
                    }
                }

            });


            lblRotulo.Text = this.Rotulo;
            swOpt.IsToggled = GrcoAtivo;
            // Subscribing only after the initial IsToggled assignment keeps that assignment from
            // firing an update.
            swOpt.Toggled += SwOpt_Toggled;
        }

        private async void SwOpt_Toggled(object sender, ToggledEventArgs e)
        {
            using (UserDialogs.Instance.Loading(@"Aguarde"))
            {
                using (Data dados = new Data())
                {
                    // The WHERE clause pairs this column id with the session user id, so only this
                    // user's layout row changes.
                    dados.Sql = "UPDATE grade_layout_mobile SET glmo_ativo= " + ((swOpt.IsToggled) ? "True" : "False") + " WHERE glmo_grco_id=@grco_id AND glmo_cola_id=@glmo_cola_id";
                    dados.AddParameter("@glmo_cola_id", UserSession.UserID);
                    dados.AddParameter("@grco_id", GrcoId);
                    await dados.ExecuteQuery();

                    page.gradeMontada = false;
                    page.Populado = false;
                }
            }
        }
    }
}
