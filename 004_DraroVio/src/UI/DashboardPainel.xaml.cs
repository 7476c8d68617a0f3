/*
 * Builds a detail page for one database record from a JSON panel definition and a table of group
 * and field rows, then loads that record's values into the fields. The constructor reads the panel
 * settings, builds one DashboardGrupo per matching group, and wires the four action buttons.
 * OnAppearing and Recarrega both run the panel's query for RegistroId and hand the first row to
 * preencherCampos. That method writes each field's value and updates the title, subtitle, e-mail
 * and phone state that the button handlers read. Deletion runs the panel's delete SQL with the
 * same @id parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DraroVio;
using DraroVio.Dados.SQLite;
using DraroVio.UI.Form;
using DraroVio.UI.Extensions;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraroVio.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashBoardPainel : YsPage
    {
        public YsImageButton BtnMain { get { return btnMain; } }
        /// <summary>
        /// Values from the most recently loaded row. They stay null until preencherCampos runs, so
        /// the e-mail and phone buttons only show an alert before the first load.
        /// </summary>
        private string email, telefone;
        /// <summary>
        /// Read from the application resources when the page is constructed. The indexer throws if
        /// the key is missing.
        /// </summary>
        public Color CorPrimaria = (Color)Application.Current.Resources["CorPrimaria"];
        public string sqlConsulta { get; set; }
        public int RegistroId { get; set; }
        public int formId { get; set; }
        public string sqlExclusao { get; set; }
        public StackLayout LayHeader { get { return layHeader; } }

        /// <summary>
        /// Column names taken from the panel definition, not values. preencherCampos compares each
        /// field's CampoDB against them to decide which values feed the e-mail, phone, title and
        /// subtitle.
        /// </summary>
        private string campoEmail;
        private string campoTelefone;
        private string campoTitulo;
        private string campoTituloDashboard;
        private string campoSubtitulo;

        #region construtores

        public DashBoardPainel(string painel, int formId, DataTable Dados, int RegistroId)
        {
            {
                InitializeComponent();
                // Every lookup below uses the dictionary indexer. A key missing from the JSON
                // throws here, outside the try block, so the constructor fails.
                var panel = JsonConvert.DeserializeObject<Dictionary<string, string>>(painel);
                label.Text = panel["dapa_titulo"];
                // Kept apart from label.Text, which preencherCampos may replace with a record
                // value. The delete prompts keep using the panel title.
                campoTituloDashboard = panel["dapa_titulo"];
                sqlConsulta = panel["dapa_sql"];
                this.RegistroId = RegistroId;
                this.formId = formId;
                sqlExclusao = panel["dapa_sql_exclusao"];
                campoTitulo = panel["dapa_campo_titulo"];
                campoSubtitulo = panel["dapa_campo_subtitulo"];
                campoEmail = panel["dapa_campo_email"];
                campoTelefone = panel["dapa_campo_telefone"];

                if (Device.RuntimePlatform == "iOS")
                {
                    btnMain.CornerRadius = 43;
                }

                var tbiVoltar = new ToolbarItem();
                tbiVoltar.Order = ToolbarItemOrder.Primary;
                tbiVoltar.Priority = 0;
                tbiVoltar.Text = "Voltar";
                tbiVoltar.IconImageSource = FontAwesome.Get("\uF00D", Color.White);
                tbiVoltar.Clicked += tbiVoltar_Clicked;
                this.ToolbarItems.Add(tbiVoltar);

                // Convert.ToBoolean accepts "True"/"False" in any case and returns false for null.
                // Any other text throws FormatException.
                frame.IsVisible = Convert.ToBoolean(panel["dapa_principal"]);

                // These checks only look at whether a column is configured, dimming to 0.7. Once a
                // record loads, preencherCampos sets 0.6 or 1 from the actual value.
                if (string.IsNullOrEmpty(campoEmail))
                {
                    btnTertiary.Opacity = 0.7;
                }
                if (string.IsNullOrEmpty(campoTelefone))
                {
                    btnQuaternary.Opacity = 0.7;
                }
                if (string.IsNullOrEmpty(sqlExclusao))
                {
                    btnSecondary.IsVisible = false;
                }



                // Any exception in this block stops the rest of the setup, including the click
                // handler wiring below, and is not rethrown.
                try
                {
                    // Groups rows by dagr_id in ascending numeric order. Max over a bool is true
                    // when any row in the group has a dagr_dapa_id matching the panel's dapa_id,
                    // so one matching row keeps the group. The name is the lexicographically
                    // largest dagr_nome in the group.
                    var grupos = from l in Dados.AsEnumerable()
                                 group l by l["dagr_id"] into g
                                 orderby g.Max(x => Convert.ToInt32(x["dagr_id"]))
                                 where g.Max(x => Convert.ToString(x["dagr_dapa_id"]) == panel["dapa_id"].ToString())
                                 select new { dagr_id = g.Max(x => Convert.ToInt32(x["dagr_id"])), dagr_nome = g.Max(x => x["dagr_nome"].ToString()) };

                    btnMain.FontSize = 36;
                    if (string.IsNullOrEmpty(panel["dapa_icone"]))
                    {
                        // With no icon configured, the button shows the first character of the
                        // title after spaces are removed, uppercased and without diacritics. For
                        // example, " água fria" gives "A". A title made only of spaces makes
                        // Substring throw, which ends up in the catch.
                        btnMain.Text = panel["dapa_titulo"].ToString().Replace(" ", String.Empty).Substring(0, 1).ToUpper().RemoveDiacritics();
                    }
                    else
                    {
                        // dapa_icone must name a public static field of FontAwesome. If no field
                        // has that name, GetField returns null and the resulting exception lands
                        // in the catch.
                        var imgmessage = FontAwesome.Get(typeof(FontAwesome).GetField(panel["dapa_icone"]).GetValue(null).ToString(), Color.White, 32);
                        btnMain.ImageSource = imgmessage;
                    }

                    foreach (var grupo in grupos)
                    {
                        var grupoWidget = new DashboardGrupo
                        {
                            Titulo = grupo.dagr_nome,
                        };

                        // Every row in Dados whose dare_dagr_id equals this group's id becomes a
                        // field, so the same table supplies both group rows and field rows.
                        foreach (var campo in Dados.AsEnumerable().Where(l => Convert.ToInt32(l["dare_dagr_id"]) == grupo.dagr_id))
                        {
                            var p = obterCampo(campo);
                            grupoWidget.Campos.Add(p);

                        }
                        layMain.Children.Add(grupoWidget);
                    }
                    ImageSource img = FontAwesome.Get("\uF044", Color.White, 20);
                    btnPrimary.ImageSource = img;
                    btnPrimary.BackgroundColor = CorPrimaria;
                    btnPrimary.Clicked += BtnPrimary_Clicked;

                    img = FontAwesome.Get("\uF2ED", Color.White, 20);
                    btnSecondary.ImageSource = img;
                    btnSecondary.BackgroundColor = CorPrimaria;
                    btnSecondary.Clicked += BtnSecondary_Clicked;

                    img = FontAwesome.Get("\uF658", Color.White, 20);
                    btnTertiary.ImageSource = img;
                    btnTertiary.BackgroundColor = CorPrimaria;
                    btnTertiary.Clicked += BtnTertiary_Clicked;

                    img = FontAwesome.Get("\uF095", Color.White, 20);
                    btnQuaternary.ImageSource = img;
                    btnQuaternary.BackgroundColor = CorPrimaria;
                    btnQuaternary.Clicked += BtnQuaternary_Clicked;

                }
                catch (Exception ex)
                {
                    var mensagem = ex.Message;

                }

            }
        }


        #endregion construtores



        #region Eventos


        /// <summary>
        /// Disabling the item first stops a second tap from popping the modal stack twice while the
        /// pop is still running.
        /// </summary>
        private async void tbiVoltar_Clicked(object sender, EventArgs e)
        {
            if (sender is ToolbarItem tbi)
            {
                tbi.IsEnabled = false;
            }

            await Navigation.PopModalAsync(false);
        }

        /// <summary>
        /// Maps 1 to 4 onto the four action buttons. Any other number returns null.
        /// </summary>
        public RalviLor ObtemBotao(int num)
        {
            RalviLor b = null;
            if (num == 1)
            {
                b = btnPrimary;
            }
            else if (num == 2)
            {
                b = btnSecondary;
            }
            else if (num == 3)
            {
                b = btnTertiary;
            }
            else if (num == 4)
            {
                b = btnQuaternary;
            }
            return b;
        }

        public virtual async void BtnQuaternary_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(telefone))
            {
                await DisplayAlert("Nenhum telefone cadastrado.", "Ok");
                return;
            }

            // Opens the platform dialer with a tel: URI built from the raw stored value.
            Device.OpenUri(new Uri(string.Format("tel:{0}", telefone)));
        }

        public virtual async void BtnTertiary_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(email))
            {
                await DisplayAlert("Nenhum e-mail cadastrado.", "Ok");
                return;
            }
            Device.OpenUri(new Uri(string.Format("mailto:{0}", email)));
        }

        public virtual async void BtnSecondary_Clicked(object sender, EventArgs e)
        {
            ExcluirRegistro();
        }

        /// <summary>
        /// Runs only after the user confirms. On success it shows a toast and closes the modal
        /// page. A false result from ExecuteQuery keeps the page open and shows an error.
        /// </summary>
        public async void ExcluirRegistro()
        {
            if (await DisplayAlert(campoTituloDashboard, "Tem certeza que deseja excluir o " + campoTituloDashboard + "?", "Sim", "Não"))
            {
                using (var dados = new Data())

                {
                    dados.Sql = sqlExclusao;
                    // sqlExclusao must use an @id placeholder, which is bound to this page's
                    // record id.
                    dados.AddParameter("@id", RegistroId);

                    if (await dados.ExecuteQuery())
                    {
                        YsToast.Toast(campoTituloDashboard + " apagado com sucesso.", 3, Acr.UserDialogs.ToastPosition.Bottom);
                        await Navigation.PopModalAsync();
                    }
                    else
                    {
                        await DisplayAlert("Houve um erro ao apagar.", "OK");
                    }

                }
            }
        }

        /// <summary>
        /// Opens the configured form in edit mode for the same record.
        /// </summary>
        public virtual async void BtnPrimary_Clicked(object sender, EventArgs e)
        {
            var editFormPage = new FormPage(formId)
            {
                RegistroId = this.RegistroId,
                Operacao = FormOperacao.Editar
            };
            await this.Navigation.PushAsync(editFormPage);
        }

        #endregion Eventos

        #region Eventos override
        /// <summary>
        /// Runs every time the page appears, so coming back from the edit form reloads the record.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            using (var dados = new Data())
            {
                dados.Sql = sqlConsulta;
                dados.AddParameter("@id", RegistroId);

                var linha = await dados.GetFirstRow();

                await preencherCampos(linha);

            }
        }

        /// <summary>
        /// Does the same reload as OnAppearing but returns a Task, so callers can await the
        /// refresh.
        /// </summary>
        public async Task Recarrega()
        {
            using (var dados = new Data())
            {
                dados.Sql = sqlConsulta;
                dados.AddParameter("@id", RegistroId);

                var linha = await dados.GetFirstRow();

                await preencherCampos(linha);

            }
        }

        #endregion Eventos override


        #region Métodos

        DashboardCampo obterCampo(DataRow campo)
        {
            return new DashboardCampo(campo);
        }

        public void AddBotao(View view)
        {
            MainActions.Children.Add(view);
        }

        /// <summary>
        /// Every child of layMain is cast to DashboardGrupo, so adding any other view type there
        /// would make this loop throw. Extra buttons go to MainActions through AddBotao. Each
        /// non-null CampoDB must be a key in valores, or the indexer throws.
        /// </summary>
        async Task preencherCampos(Dictionary<string, object> valores)
        {
            foreach (DashboardGrupo grupo in layMain.Children)
            {
                foreach (DashboardCampo campo in grupo.Campos)
                {
                    if (campo.CampoDB != null)
                    {
                        object valor = null;
                        if (valores[campo.CampoDB] is DBNull)
                        {
                            // DBNull and empty text both show as "---". Other values are passed
                            // through unconverted.
                            valor = "---";
                        }
                        else if (string.IsNullOrEmpty(valores[campo.CampoDB].ToString()))
                        {
                            valor = "---";
                        }
                        else
                        {
                            valor = valores[campo.CampoDB];
                        }


                        // Only the field value assignment is marshalled to the UI thread.
                        await Device.InvokeOnMainThreadAsync(() => campo.Valor = valor);

                        if (campo.CampoDB == campoEmail)
                        {
                            // This uses the raw value, not the "---" placeholder.
                            // DBNull.ToString() is empty, so a null e-mail dims the button to 0.6
                            // and later clicks show the alert.
                            email = valores[campo.CampoDB].ToString();
                            if (string.IsNullOrEmpty(email))
                            {
                                this.btnTertiary.Opacity = 0.6;
                            }
                            else
                            {
                                this.btnTertiary.Opacity = 1;
                            }
                        }
                        if (campo.CampoDB == campoTelefone)
                        {
                            telefone = valores[campo.CampoDB].ToString();

                            if (string.IsNullOrEmpty(telefone))
                            {
                                this.btnQuaternary.Opacity = 0.6;
                            }
                            else
                            {
                                this.btnQuaternary.Opacity = 1;
                            }
                        }

                        if (campo.CampoDB == campoTitulo)
                        {
                            // Replaces the panel title in the header with this record's value.
                            label.Text = valores[campo.CampoDB].ToString();
                        }

                        if (campo.CampoDB == campoSubtitulo)
                        {
                            subLabel.Text = valores[campo.CampoDB].ToString();
                        }

                    }
                }
            }
        }

        #endregion Métodos
    }
}
