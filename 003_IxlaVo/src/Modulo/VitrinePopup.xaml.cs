/*
 * Popup page that attaches one or more products to a chosen showcase (vitrine) record in the local
 * database. On appearing it loads the showcase list into an autocomplete box, filtered by an
 * access-control id list that RestringirConsulta2 writes into a "{0}" placeholder. On confirm,
 * each product either gets a new vitrine_produto row or has its existing row refreshed from the
 * product table, as chosen by three sync switches. After any write the product id is appended to
 * the parent page's IdsProdutosVitrine, the parent pages are repopulated and the popup closes
 * itself. The constructor arguments decide whether it works on one ProdId or a batch of selected
 * rows, and whether the showcase choice is locked.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.TextInputLayout;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.AccessControl;
using DraroVio.Dados;
using DraroVio.Dados.SQLite;
using DraroVio.UI.Form;
using DraroVio.UI.SyncFusion;
using OblaTra.Common;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VitrinePopup : PopupPage
    {
        /// <summary>
        /// Autocomplete built in code, not in XAML. It is added to layMain in the constructor and
        /// filled in OnAppearing, and its SelectedItem decides the target showcase on confirm.
        /// </summary>
        public YsSFAutoComplete cbb;
        /// <summary>
        /// Rows selected on the parent page. When not null the confirm handler loops over them and
        /// reads each "prod_id"; when null it works on ProdId alone.
        /// </summary>
        IEnumerable<YsDataRow> LinhasSelecionadas;

        /// <summary>
        /// Both default to 0. A nonzero VitrineId narrows the showcase query to that id and locks
        /// the combo in OnAppearing.
        /// </summary>
        Int32 ProdId, VitrineId;
        /// <summary>
        /// Page that opened the popup. Every use is guarded by a null check, and its id list and
        /// Popular method are updated after writes.
        /// </summary>
        Modulo.Produtos parent;

        /// <summary>
        /// Builds the autocomplete in code and stores the arguments. Loading is deferred to
        /// OnAppearing.
        /// </summary>
        public VitrinePopup(Modulo.Produtos page, Int32 prodId = 0, Int32 vitrineId = 0, IEnumerable<YsDataRow> linhasSelecionadas = null)
        {
            InitializeComponent();
            parent = page;

            ProdId = prodId;
            VitrineId = vitrineId;

            cbb = new YsSFAutoComplete(YsSFAutoComplete.Tipo.TODOS_DADOS_LOCAL)
            {
                Rotulo="Selecione uma vitrine"
            };

            layMain.Children.Add(cbb);

            this.LinhasSelecionadas = linhasSelecionadas;
        }

        /// <summary>
        /// Resolves the "{0}" placeholder in novoSql. With a non-empty allowed id list it becomes a
        /// filter on vitrine.ys_cola_id; otherwise it is removed. For example, "... where
        /// excluido=0 {0}" with ids "3,5" becomes "... where excluido=0 AND vitrine.ys_cola_id IN
        /// (3,5)".
        /// </summary>
        public async Task<string> RestringirConsulta2(string novoSql)
        {
            try
            {
                var SQL = novoSql;
                // Returns a comma-separated id string that goes straight into an IN list. The
                // numeric arguments are passed as they stand.
                var _ids = await DraroVio.AccessControl.User.GetIdsAllowed(20008, 2);

                // With an empty or null id list the else branch drops the placeholder, so the
                // query runs unfiltered.
                if (!string.IsNullOrEmpty(_ids))
                {
                    var campo = "vitrine.";

                    // Only the three listed casings of WHERE are checked. If one is present the
                    // filter is joined with AND, otherwise it opens its own WHERE clause.
                    if (SQL.Contains("WHERE") || SQL.Contains("where") || SQL.Contains("Where"))
                    {
                        // When the id list is non-empty but the text has no "{0}", the SQL is
                        // returned unchanged.
                        if (SQL.Contains("{0}"))
                        {
                            SQL = SQL.Replace("{0}", "AND " + campo + "ys_cola_id IN (" + _ids + ")");
                        }
                    }
                    else
                    {
                        if (SQL.Contains("{0}"))
                        {
                            SQL = SQL.Replace("{0}", "WHERE " + campo + "ys_cola_id IN (" + _ids + ")");
                        }
                    }
                }
                else
                {
                    // Strips the placeholder so the query text is valid SQL with no leftover
                    // marker.
                    SQL = SQL.Replace("{0}", "");
                }

                return SQL;
            }
            catch (Exception)
            {
                // If fetching the ids throws, the query falls back to the unfiltered form rather
                // than failing the page load.
                return novoSql.Replace("{0}", "");
            }
        }

        /// <summary>
        /// Fills the showcase combo each time the popup appears. The SQL shapes vitr_nome_url for
        /// display: a 10-character value "abcdefghij" becomes "vitrine.sv/(ab)cdef-ghij", and
        /// longer values take a different split. Both branches wait for the restricted query before
        /// assigning DataSource.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            string Sql;

            // With no fixed showcase, only published, non-deleted showcases are listed. A fixed
            // VitrineId lists that row whatever its status.
            if (VitrineId == 0)
            {
                // Inside this branch VitrineId is 0, so the conditional always appends just the "
                // {0}" placeholder for RestringirConsulta2.
                Sql = "SQL=SELECT vitr_id,case when length(vitr_nome_url) = 10 then 'vitrine.sv/(' || substr(vitr_nome_url, 1, 2) || ')' || substr(vitr_nome_url, 3, 4) || '-' || substr(vitr_nome_url, 7, 4) else 'vitrine.sv/(' || substr(vitr_nome_url, 1, 2) || ')' || substr(vitr_nome_url, 3, 5) || '-' || substr(vitr_nome_url, 11 - 3, 11) end as vitr_nome_url FROM vitrine where vitr_status='Publicada' AND excluido=0 " + (VitrineId != 0 ? "AND vitr_id=" + VitrineId.ToString() + " {0}" : " {0}");
                Sql = await RestringirConsulta2(Sql);

                // Items expose a "Descricao" property, which the next line sets as the display
                // binding.
                cbb.DataSource = await DataSourceUtil.ObterDataSource(Sql, true, "[NENHUM]");
                cbb.ItemDisplayBinding = "Descricao";
            }
            else
            {
                // Same display formatting, but filtered only on excluido and the fixed vitr_id, so
                // an unpublished showcase can still be shown.
                Sql = "SQL=SELECT vitr_id,case when length(vitr_nome_url) = 10 then 'vitrine.sv/(' || substr(vitr_nome_url, 1, 2) || ')' || substr(vitr_nome_url, 3, 4) || '-' || substr(vitr_nome_url, 7, 4) else 'vitrine.sv/(' || substr(vitr_nome_url, 1, 2) || ')' || substr(vitr_nome_url, 3, 5) || '-' || substr(vitr_nome_url, 11 - 3, 11) end as vitr_nome_url FROM vitrine where excluido=0 " + (VitrineId != 0 ? "AND vitr_id=" + VitrineId.ToString() + " {0}" : " {0}");
                Sql = await RestringirConsulta2(Sql);

                cbb.DataSource = await DataSourceUtil.ObterDataSource(Sql, true, "[NENHUM]");
                cbb.ItemDisplayBinding = "Descricao";
            }

            #region VITRINE_FIXA

            // Pins the combo to the fixed showcase. This must run after DataSource is set, so that
            // index 0 refers to the loaded list.
            if (VitrineId != 0)
            {
                // Selects the first loaded item, then disables the control and greys its text so
                // the user cannot change it.
                cbb.SelectedIndex = 0;
                ((SfTextInputLayout)cbb).IsEnabled = false;
                cbb.comboBox.TextColor = Color.LightGray;
            }

            #endregion
        }

        /// <summary>
        /// Confirm handler. Without a selected showcase it only shows an alert. Otherwise it runs
        /// the batch or single-product path inside a loading dialog, waits, clears the parent's
        /// selection and closes the popup.
        /// </summary>
        private async void RalviLor_Clicked(object sender, EventArgs e)
        {
            // A direct cast, so SelectedItem must be a CampoComboBoxItem or null. Its Id is the
            // showcase id used in every query below.
            var selecionado = (CampoComboBoxItem)cbb.SelectedItem;

            if (selecionado != null)
            {
                // The dialog stays open until the using block ends, which comes after the popup
                // has been asked to close.
                using (var dialog = UserDialogs.Instance.Loading("Adicionando Produtos...", null, null, true))
                {
                    // Yields once before the database work, so the loading dialog can appear.
                    await Task.Delay(10);

                    using (var dados = new Data())
                    {
                        // Batch mode: each selected row runs the same check / insert / update
                        // logic as the single-product path.
                        if (LinhasSelecionadas != null)
                        {
                            foreach (var item in LinhasSelecionadas)
                            {
                                // A link counts as existing only when excluido=0. Ids are
                                // formatted into the SQL text directly.
                                dados.Sql = String.Format("select vipr_id from vitrine_produto where vipr_prod_id={0} and vipr_vitr_id={1} and excluido=0", item["prod_id"], selecionado.Id);
                                if ((await dados.GetDataTable()).Rows.Count == 0)
                                {
                                    // Copies price, promotion and details from produto in a single
                                    // statement. A promotion of 0 is stored as NULL, and
                                    // ys_cola_id gets the current UserSession.UserID.
                                    dados.Sql = String.Format(@"INSERT INTO vitrine_produto(vipr_vitr_id, vipr_prod_id, vipr_preco, vipr_preco_promocao, vipr_descricao, ys_cola_id)
                                                              SELECT {0},{1},prod_preco,(CASE WHEN prod_promocao=0 THEN NULL ELSE prod_promocao END),prod_detalhes, {2} FROM produto WHERE prod_id={3}", selecionado.Id, item["prod_id"], UserSession.UserID, item["prod_id"]);

                                    if (await dados.ExecuteQuery())
                                    {
                                        if (this.parent != null && this.parent.IdsProdutosVitrine != null)
                                        {
                                            // Appends the id with a comma prefix whenever the list
                                            // is non-empty: "" becomes "7", and "7" becomes
                                            // "7,12".
                                            if (this.parent.IdsProdutosVitrine.Split(',').Length > 1 || !string.IsNullOrEmpty(this.parent.IdsProdutosVitrine))
                                                this.parent.IdsProdutosVitrine += string.Format(",{0}", item["prod_id"]);
                                            else
                                                this.parent.IdsProdutosVitrine += string.Format("{0}", item["prod_id"]);
                                        }
                                    }
                                }
                                else
                                {
                                    // An existing link is refreshed from the product's current
                                    // values, read first into prod.
                                    dados.Sql = String.Format("SELECT prod_preco,prod_promocao,prod_descricao,prod_detalhes FROM produto WHERE prod_id={0}", item["prod_id"]);
                                    var prod = await dados.GetFirstRow();

                                    // Template with an empty SET list. Each enabled switch below
                                    // inserts its assignment directly after "SET ".
                                    dados.Sql = String.Format("UPDATE vitrine_produto SET WHERE vipr_prod_id={0} AND vipr_vitr_id={1}", item["prod_id"], selecionado.Id);

                                    var vis = 0;

                                    // Because each insertion goes right after "SET ", later fields
                                    // end up before earlier ones. With all three switches on the
                                    // result is "SET excluido=0, vipr_preco=@vipr_preco,
                                    // vipr_preco_promocao=@vipr_preco_promocao,
                                    // vipr_descricao=@vipr_descricao WHERE ...".
                                    if (Convert.ToBoolean(swSincronizarDetalhe.Selecionado))
                                    {
                                        dados.Sql = dados.Sql.Replace("SET ", "SET vipr_descricao=@vipr_descricao ");
                                        dados.AddParameter("@vipr_descricao", prod["prod_detalhes"]);

                                        vis = vis + 1;
                                    }

                                    // vis counts the assignments already present. A nonzero count
                                    // means the new one needs a trailing comma to separate it from
                                    // them.
                                    if (Convert.ToBoolean(swSincronizarPrecoPromo.Selecionado))
                                    {
                                        if (vis == 0)
                                            dados.Sql = dados.Sql.Replace("SET ", "SET vipr_preco_promocao=@vipr_preco_promocao ");
                                        else
                                            dados.Sql = dados.Sql.Replace("SET ", "SET vipr_preco_promocao=@vipr_preco_promocao, ");

                                        // The product promotion text "0" maps to DBNull, which
                                        // matches the NULL stored on insert.
                                        dados.AddParameter("@vipr_preco_promocao", prod["prod_promocao"].ToString() == "0" ? DBNull.Value : prod["prod_promocao"]);

                                        vis = vis + 1;
                                    }

                                    // Price is inserted last, so it lands first in the SET list.
                                    if (Convert.ToBoolean(swSincronizarPreco.Selecionado))
                                    {
                                        if (vis == 0)
                                            dados.Sql = dados.Sql.Replace("SET ", "SET vipr_preco=@vipr_preco ");
                                        else
                                            dados.Sql = dados.Sql.Replace("SET ", "SET vipr_preco=@vipr_preco, ");

                                        dados.AddParameter("@vipr_preco", prod["prod_preco"]);

                                        vis = vis + 1;
                                    }

                                    // Every executed update also clears the excluido flag on the
                                    // link.
                                    if (vis == 0)
                                    {
                                        dados.Sql = dados.Sql.Replace("SET ", "SET excluido=0 ");
                                    }
                                    else
                                    {
                                        dados.Sql = dados.Sql.Replace("SET ", "SET excluido=0, ");
                                    }

                                    // With every switch off the update is skipped entirely, and
                                    // the product id is not appended to the parent list.
                                    if (vis != 0)
                                    {
                                        if (await dados.ExecuteQuery())
                                        {
                                            if (this.parent != null && this.parent.IdsProdutosVitrine != null)
                                            {
                                                if (this.parent.IdsProdutosVitrine.Split(',').Length > 1 || !string.IsNullOrEmpty(this.parent.IdsProdutosVitrine))
                                                    this.parent.IdsProdutosVitrine += string.Format(",{0}", item["prod_id"]);
                                                else
                                                    this.parent.IdsProdutosVitrine += string.Format("{0}", item["prod_id"]);
                                            }
                                        }

                                        // Resets the counter for the next row. It is declared per
                                        // iteration anyway.
                                        vis = 0;
                                    }
                                }
                            }

                            // Repopulates the parent only when its id list exists. Populado is
                            // cleared first so Popular(false) reloads.
                            if (this.parent != null && this.parent.IdsProdutosVitrine != null)
                            {
                                this.parent.Populado = false;
                                await this.parent.Popular(false);
                            }

                            // The grandparent page is refreshed the same way, independently of the
                            // id-list check.
                            if (this.parent != null && this.parent.parent != null)
                            {
                                this.parent.parent.Populado = false;
                                await this.parent.parent.Popular(false);
                            }

                            // In batch mode this toast appears once after the loop, whether or not
                            // any row was written.
                            UserDialogs.Instance.Toast(string.Format("Produto incluido com sucesso!"), TimeSpan.FromSeconds(3));
                        }
                        else
                        {
                            // Single-product mode: the same existence check, using ProdId.
                            dados.Sql = String.Format("select vipr_id from vitrine_produto where vipr_prod_id={0} and vipr_vitr_id={1} and excluido=0", ProdId, selecionado.Id);
                            if ((await dados.GetDataTable()).Rows.Count == 0)
                            {
                                dados.Sql = String.Format(@"INSERT INTO vitrine_produto(vipr_vitr_id, vipr_prod_id, vipr_preco, vipr_preco_promocao, vipr_descricao, ys_cola_id)
                                                              SELECT {0},{1},prod_preco,(CASE WHEN prod_promocao=0 THEN NULL ELSE prod_promocao END),prod_detalhes, {2} FROM produto WHERE prod_id={3}", selecionado.Id, ProdId, UserSession.UserID, ProdId);

                                // Here the parent refresh and the toast happen only when the
                                // insert succeeded.
                                if (await dados.ExecuteQuery())
                                {
                                    if (this.parent != null && this.parent.IdsProdutosVitrine != null)
                                    {
                                        if (this.parent.IdsProdutosVitrine.Split(',').Length > 1 || !string.IsNullOrEmpty(this.parent.IdsProdutosVitrine))
                                            this.parent.IdsProdutosVitrine += string.Format(",{0}", ProdId);
                                        else
                                            this.parent.IdsProdutosVitrine += string.Format("{0}", ProdId);

                                       
                                        // The parent refresh sits inside the id-list check, so a
                                        // parent with a null IdsProdutosVitrine is not
                                        // repopulated.
                                        this.parent.Populado = false;
                                        await this.parent.Popular(false);
                                    }

                                    // The grandparent is refreshed even when the parent's id list
                                    // is null.
                                    if (this.parent != null && this.parent.parent != null)
                                    {
                                        this.parent.parent.Populado = false;
                                        await this.parent.parent.Popular(false);
                                    }

                                    

                                    UserDialogs.Instance.Toast(string.Format("Produto incluido com sucesso!"), TimeSpan.FromSeconds(3));
                                }
                            }
                            else
                            {
                                // Same field sync as the batch path, driven by the three switches.
                                dados.Sql = String.Format("SELECT prod_preco,prod_promocao,prod_descricao,prod_detalhes FROM produto WHERE prod_id={0}", ProdId);
                                var prod = await dados.GetFirstRow();

                                // Starts from the same empty-SET template. The insertion order and
                                // comma rules match the batch path.
                                dados.Sql = String.Format("UPDATE vitrine_produto SET WHERE vipr_prod_id={0} AND vipr_vitr_id={1}", ProdId, selecionado.Id);

                                var vis = 0;


                                if (Convert.ToBoolean(swSincronizarDetalhe.Selecionado))
                                {
                                    dados.Sql = dados.Sql.Replace("SET ", "SET vipr_descricao=@vipr_descricao ");
                                    dados.AddParameter("@vipr_descricao", prod["prod_detalhes"]);

                                    vis = vis + 1;
                                }

                                if (Convert.ToBoolean(swSincronizarPrecoPromo.Selecionado))
                                {
                                    if (vis == 0)
                                        dados.Sql = dados.Sql.Replace("SET ", "SET vipr_preco_promocao=@vipr_preco_promocao ");
                                    else
                                        dados.Sql = dados.Sql.Replace("SET ", "SET vipr_preco_promocao=@vipr_preco_promocao, ");

                                    dados.AddParameter("@vipr_preco_promocao", prod["prod_promocao"].ToString() == "0" ? DBNull.Value : prod["prod_promocao"]);

                                    vis = vis + 1;
                                }

                                if (Convert.ToBoolean(swSincronizarPreco.Selecionado))
                                {
                                    if (vis == 0)
                                        dados.Sql = dados.Sql.Replace("SET ", "SET vipr_preco=@vipr_preco ");
                                    else
                                        dados.Sql = dados.Sql.Replace("SET ", "SET vipr_preco=@vipr_preco, ");

                                    dados.AddParameter("@vipr_preco", prod["prod_preco"]);

                                    vis = vis + 1;
                                }

                                if (vis == 0)
                                {
                                    dados.Sql = dados.Sql.Replace("SET ", "SET excluido=0 ");
                                }
                                else
                                {
                                    dados.Sql = dados.Sql.Replace("SET ", "SET excluido=0, ");
                                }

                                // No update runs when no field was chosen, so no toast is shown
                                // either.
                                if (vis != 0)
                                {
                                    if (await dados.ExecuteQuery())
                                    {
                                        if (this.parent != null && this.parent.IdsProdutosVitrine != null)
                                        {
                                            if (this.parent.IdsProdutosVitrine.Split(',').Length > 1 || !string.IsNullOrEmpty(this.parent.IdsProdutosVitrine))
                                                this.parent.IdsProdutosVitrine += string.Format(",{0}", ProdId);
                                            else
                                                this.parent.IdsProdutosVitrine += string.Format("{0}", ProdId);

                                            
                                            this.parent.Populado = false;
                                            await this.parent.Popular(false);
                                        }

                                        if (this.parent != null && this.parent.parent != null)
                                        {
                                            this.parent.parent.Populado = false;
                                            await this.parent.parent.Popular(false);
                                        }

                                        UserDialogs.Instance.Toast(string.Format("Produto incluido com sucesso!"), TimeSpan.FromSeconds(3));
                                    }

                                    // Reset only inside the executed branch. It has no effect
                                    // after this point.
                                    vis = 0;
                                }
                            }
                        }
                    }

                    // Keeps the loading dialog visible for a second before tidying up.
                    await Task.Delay(1000);

                    // Clears the selection on the parent page after the products have been
                    // processed.
                    if (this.parent != null)
                        this.parent.deselecionarTudo();

                    // Reuses the close handler to pop this popup. It is called with null arguments
                    // because its body does not read them.
                    RalviLor_Clicked_1(null, null);
                }
            }
            else
            {
                // Uses the app name from Xamarin.Essentials as the alert title.
                await this.DisplayAlert(AppInfo.Name, "Selecione uma vitrine!", "OK");
            }
        }

        /// <summary>
        /// Close handler, also called directly after confirm. It pops the top popup with animation.
        /// </summary>
        private async void RalviLor_Clicked_1(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
