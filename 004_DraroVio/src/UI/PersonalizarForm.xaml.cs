/*
 * Shows the current user's removable form fields, grouped, so the user can personalise them, and
 * lets the user restore the default layout. montarForm reads the form record, then joins each
 * removable field with the user's form_layout_mobile row and its group. It builds one
 * PersonalizarFormGrupo per group, and finally collects every field id of the form into Ids. The
 * toolbar button deletes the user's layout rows for those ids and rebuilds this view. It then
 * refreshes the visibility of matching fields on the owning FormPage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.Dados.SQLite;
using DraroVio.UI.Form;

namespace DraroVio.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalizarForm : AuthPage
    {
        /// <summary>
        /// Guards montarForm against building the layout twice; the restore handler resets it to
        /// false before rebuilding.
        /// </summary>
        private bool formMontado = false;
        /// <summary>
        /// Every foca_id of the form, removable or not; stays null until montarForm's last query
        /// completes.
        /// </summary>
        private List<int> Ids;

        #region Propriedades

        public int FormId { get; set; }
        public string ChavePrimaria { get; set; }
        public string Tabela { get; set; }
        public FormPage page { get; set; }

        #endregion Propriedades

        public PersonalizarForm(int formId, FormPage page = null)
        {
            FormId = formId;
            this.page = page;

            InitializeComponent();

            Title = "Personalizar Campos";

            montarForm();

            var tbiDefault = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 0,
                IconImageSource = FontAwesome.Get("\uF022", Color.White)
            };
            tbiDefault.Clicked += TbiDefault_Clicked;

            ToolbarItems.Add(tbiDefault);
        }

        #region OnClick

        private async void TbiDefault_Clicked(object sender, EventArgs e)
        {
            var quer = await DisplayAlert(AppInfo.Name, "Deseja restaurar o padrão de personalização?", "Sim", "Não");

            if (quer)
            {
                // The loading dialog is disposed when the using block ends, including on the early
                // returns.
                using (UserDialogs.Instance.Loading("Restaurando", null, null, true))
                {
                    await Task.Delay(90);
                    // The IN list is built from Ids, which montarForm fills only after its awaited
                    // queries finish; if the button is pressed before that, Ids is null and
                    // nothing is restored. It covers every field of the form, not just the
                    // removable ones shown here.
                    if (Ids == null)
                    {
                        YsToast.Toast("Não foi possível restaurar o padrão.", 5, ToastPosition.Bottom);
                        return;
                    }
                    using (var dados = new Data { Sql = "DELETE FROM form_layout_mobile WHERE flmo_cola_id=@flmo_cola_id AND flmo_foca_id IN (" + string.Join(",", Ids) + ")" })
                    {
                        dados.AddParameter("@flmo_cola_id", AccessControl.UserSession.UserID);
                        var estrutura = await dados.ExecuteQuery();

                        // Only after a successful delete is the owning page re-synchronised, this
                        // view rebuilt and the cache for FormId cleared. On failure the existing
                        // layout stays on screen.
                        if (estrutura)
                        {
                            await page.SincronizaFormLayout();

                            layMain.Children.Clear();
                            // Without resetting the flag, montarForm would return at once and
                            // leave layMain empty after the Clear.
                            formMontado = false;
                            // Not awaited, so the rebuild and the loop below over the owning
                            // page's fields run concurrently.
                            montarForm();

                            foreach (FormGrupo grupo in page.LayMain.Children)
                            {
                                foreach (FormCampo campo in grupo.Campos)
                                {
                                    if (Ids.Contains(campo.IdFormCampo))
                                    {
                                        // Reuses the same Data instance whose DELETE has already
                                        // run. CheckVisible replaces its Sql with a per-field
                                        // SELECT.
                                        campo.IsVisible = await CheckVisible(campo.IdFormCampo, dados);
                                    }
                                }
                            }

                            Formularios.ClearCache(FormId);
                            YsToast.Toast("Padrão restaurado.", 3, ToastPosition.Bottom);
                            return;
                        }

                        YsToast.Toast("Não foi possível restaurar o padrão.", 5, ToastPosition.Bottom);
                    }
                }
            }
        }

        #endregion OnClick

        #region Montar Form

        /// <summary>
        /// Reads flmo_ativo for one field and the current user as a boolean. It sets the SQL and
        /// parameters on the Data object it is given rather than opening its own.
        /// </summary>
        private async Task<bool> CheckVisible(int idFormCampo, Data dados)
        {
            dados.Sql = "SELECT flmo_ativo FROM form_layout_mobile WHERE flmo_foca_id=@flmo_foca_id AND flmo_cola_id=@flmo_cola_id";
            dados.AddParameter("@flmo_foca_id", idFormCampo);
            dados.AddParameter("@flmo_cola_id", AccessControl.UserSession.UserID);
            var checado = await dados.GetBool();
            return checado;
        }

        /// <summary>
        /// Called without await from the constructor and from the restore handler. The flag is set
        /// before the first await, so a second call made while the queries run returns immediately.
        /// </summary>
        private async void montarForm()
        {
            if (formMontado) return;

            formMontado = true;
            using (var dados = new Data { Sql = "SELECT * FROM mobile.form WHERE form_id=@form_id" })
            {
                dados.AddParameter("@form_id", FormId);
                // Rows[0] requires that mobile.form holds a row for FormId.
                var dtPrimeiraLinha = (await dados.GetDataTable()).Rows[0];
                ChavePrimaria = dtPrimeiraLinha["form_chave_primaria"].ToString();
                Tabela = dtPrimeiraLinha["form_tabela"].ToString();
                // A null module id in the database becomes -1.
                ModuleId = dtPrimeiraLinha["form_modu_id"] is DBNull ? -1 : Convert.ToInt32(dtPrimeiraLinha["form_modu_id"]);

                // Inner joins keep only removable fields that already have a layout row for this
                // user, listed in group order, then field order.
                dados.Sql = @"SELECT * FROM mobile.form_campo 
                            INNER JOIN form_layout_mobile ON (foca_id = flmo_foca_id) 
                            INNER JOIN mobile.form_grupo ON (foca_fogr_id=fogr_id)
                            WHERE foca_form_id=@foca_form_id AND foca_removivel=TRUE AND flmo_cola_id=@flmo_cola_id
                            ORDER BY fogr_ordem,foca_ordem";

                dados.AddParameter("@foca_form_id", FormId);
                dados.AddParameter("@flmo_cola_id", AccessControl.UserSession.UserID);

                var camposTable = await dados.GetDataTable();

                // Groups rows by fogr_id and orders the groups by that numeric id, not by
                // fogr_ordem. For example, rows with group ids 3, 3 and 1 give group 1 first, then
                // group 3. The name is the Max of the group's fogr_nome values.
                var lstCamposGrupo = camposTable.AsEnumerable().GroupBy(l => l["fogr_id"]).OrderBy(g => g.Max(x => Convert.ToInt32(x["fogr_id"]))).Select(g => new { fogr_id = g.Max(x => Convert.ToInt32(x["fogr_id"])), fogr_nome = g.Max(x => x["fogr_nome"].ToString()) });

                foreach (var grupo in lstCamposGrupo)
                {
                    PersonalizarFormGrupo grupoControle = new PersonalizarFormGrupo
                    {
                        Titulo = grupo.fogr_nome
                    };

                    // Where keeps the SQL ordering, so fields inside a group stay in foca_ordem
                    // order.
                    var rowsCampo = camposTable.AsEnumerable().Where(l => Convert.ToInt32(l["foca_fogr_id"]) == grupo.fogr_id);

                    foreach (var linha in rowsCampo)
                    {
                        var campoControle = await obterFormCampo(linha);

                        // Skips a field id already added to this group, so repeated joined rows
                        // yield one control per field.
                        if (grupoControle.Campos.Where(l => campoControle.IdFormCampo == ((PersonalizarFormCampo)l).IdFormCampo).FirstOrDefault() == null)
                        {
                            grupoControle.Campos.Add(campoControle);
                        }
                    }

                    layMain.Children.Add(grupoControle);
                }

                dados.Sql = "SELECT foca_id FROM mobile.form_campo WHERE foca_form_id=@foca_form_id";
                dados.AddParameter("@foca_form_id", FormId);
                var fields = (await dados.GetList());

                // Ids is assigned only after the groups are on screen, which is why the restore
                // handler checks it for null.
                Ids = new List<int>();
                foreach (Dictionary<string, object> field in fields)
                {
                    Ids.Add(Convert.ToInt32(field["foca_id"]));
                }
            }
        }

        /// <summary>
        /// Wraps the PersonalizarFormCampo constructor, passing the row and the owning page; it
        /// contains no await.
        /// </summary>
        private async Task<PersonalizarFormCampo> obterFormCampo(DataRow l)
        {
            return new PersonalizarFormCampo(l, page);
        }

        #endregion Montar Form
    }
}
