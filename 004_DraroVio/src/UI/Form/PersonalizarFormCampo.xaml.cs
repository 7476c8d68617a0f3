/*
 * Builds one row of a form-layout settings screen from a DataRow that describes a form field: the
 * field's label plus a switch saying whether the field is shown. The constructor copies the row's
 * columns into properties and starts a background permission check that may hide the row. Toggling
 * the switch saves the new state to form_layout_mobile for the signed-in user. It then shows or
 * hides the matching FormCampo on the owning FormPage and clears that form's cache.
 */
using Acr.UserDialogs;
using System;
using System.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;

namespace DraroVio.UI.Form
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalizarFormCampo : ContentView
    {
        bool eventosInicializados = false;

        public View ControlePrincipal { get; set; }
        public virtual string Rotulo
        {
            get
            {
                return lblRotulo.Text;
            }

            set
            {
                // The label keeps the upper-cased text, so the getter returns it upper-cased too.
                lblRotulo.Text = value.ToUpper();
            }
        }

        public string FocaId { get; set; }
        public string Name { get; set; }
        public string Tipo { get; set; }
        public bool FocaAtivo { get; set; }
        public string CampoDB { get; set; }
        public string ExpressaoRegularValidacao { get; set; }
        public int IdFormCampo { get; set; }
        public virtual object Valor { get; set; }
        public int IdModulo { get; set; }
        public int IdAcao { get; set; }
        public string MensagemCampoInvalido { get; set; }
        public FormPage page { get; set; }

        public Switch SwOpt
        {
            get
            {
                return swOpt;
            }
        }

        public PersonalizarFormCampo(DataRow l, FormPage page)
        {
            InitializeComponent();
            this.page = page;

            this.FocaId = l["foca_id"].ToString();
            this.Rotulo = l["foca_rotulo"].ToString();
            // This parses the same foca_id column as FocaId, so a non-numeric id throws here.
            this.IdFormCampo = Convert.ToInt32(l["foca_id"]);
            this.FocaAtivo = Convert.ToBoolean(l["flmo_ativo"]);
            this.CampoDB = l["foca_campo_db"] is System.DBNull ? null : Convert.ToString(l["foca_campo_db"]);
            this.Name = l["foca_campo_db"] is System.DBNull ? null : Convert.ToString(l["foca_campo_db"]);
            this.Tipo = l["foca_tipo"].ToString();
            // A missing module becomes -1 and fails the check below, so the permission test is
            // skipped and the row stays visible.
            this.IdModulo = l["foca_modu_id"] is DBNull ? -1 : Convert.ToInt32(l["foca_modu_id"]);
            this.IdAcao = l["foca_acao_id"] is DBNull ? 1 : Convert.ToInt32(l["foca_acao_id"]);

            // The check runs off the UI thread, so the visibility change has to be posted back to
            // the main thread.
            System.Threading.Tasks.Task.Run(async () =>
            {
                if (this.IdModulo > 0 && this.IdAcao > 0)
                {
                    if (!await User.CheckPermission(this.IdModulo, this.IdAcao))
                        Device.BeginInvokeOnMainThread(() => this.IsVisible = false);
                }
            });

            this.lblRotulo.Text = this.Rotulo;
            this.swOpt.IsToggled = this.FocaAtivo;

            // The handler is attached only after the initial IsToggled is set, so loading the
            // saved state doesn't trigger a save.
            this.swOpt.Toggled += SwOpt_Toggled;
        }

        private async void SwOpt_Toggled(object sender, ToggledEventArgs e)
        {
            using (UserDialogs.Instance.Loading("Aguarde"))
            {
                await System.Threading.Tasks.Task.Delay(10);
                using (Data dados = new Data())
                {
                    bool acao;
                    if (this.swOpt.IsToggled)
                        acao = true;
                    else
                        acao = false;

                    // Only existing layout rows of the signed-in user are updated; if none match, nothing
                    // is saved but the open form still changes.
                    dados.Sql = "UPDATE form_layout_mobile SET flmo_ativo=@flmo_ativo WHERE flmo_foca_id=@foca_id AND flmo_cola_id=@flmo_cola_id";
                    dados.AddParameter("@flmo_ativo", acao);
                    dados.AddParameter("@foca_id", this.FocaId);
                    dados.AddParameter("@flmo_cola_id", AccessControl.UserSession.UserID);

                    // The UI is updated only after the update query has completed.
                    await dados.ExecuteQuery();

                    // Every child of LayMain must be a FormGrupo and every entry in Campos a
                    // FormCampo, or the casts throw.
                    foreach (var item in this.page.LayMain.Children)
                    {
                        foreach (FormCampo frmCampo in ((FormGrupo)item).Campos)
                        {
                            if (frmCampo.IdFormCampo == Convert.ToInt32(this.FocaId))
                            {
                                frmCampo.IsVisible = acao;
                                // The cache is cleared once for each matching field, so the form
                                // is rebuilt from the new layout.
                                Formularios.ClearCache(this.page.FormId);
                            }
                        }
                    }
                }
            }
        }
    }
}
