/*
 * Builds a data-entry page from form metadata in the local SQLite database and writes the user's
 * input back to the form's table. The constructor sets up the scroll layout and toolbar, then
 * reads the form, syncs the user's layout rows and creates each group with its fields. On first
 * appearance in edit mode, Popular copies the record into the fields. A save goes
 * TbiSalvar_Clicked → SalvarOuAtualizar → Salvar or Atualizar → Gravar, which runs the table
 * write, each field's own write and the subclass hooks in one transaction. It then switches
 * RegistroId and Operacao so later saves update the same record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using DraroVio.Exceptions;
using DraroVio.Logs;
using DraroVio.UI.Form;
using OblaTra.Client.Mobile;
using Xamarin.Forms;

namespace DraroVio.UI
{
    /// <summary>
    /// Base of every form page. The form (mobile.form), its groups (mobile.form_grupo) and its
    /// fields (mobile.form_campo, shown as the user's form_layout_mobile says) are read in the
    /// constructor and built as FormGrupo/FormCampo views, so a subclass can look its fields up
    /// (BuscaCampo) right after base(...). Saving writes the fields' values to Tabela: an INSERT
    /// "INSERT INTO t(c1,c2,...,ys_cola_id) VALUES(@c1,@c2,...,@ys_cola_id)" for a new record, an
    /// UPDATE "UPDATE t SET c1=@c1,c2=@c2 WHERE pk=@pk" for an existing one; subclasses adjust the
    /// SQL in ManipularSqlSalvar/ManipularSqlAtualizar and add their own writes in
    /// SalvarDados/AtualizarDados, all in one transaction.
    /// </summary>
    public class FormPage : AuthPage
    {
        /// <summary>Field types that hold no column of the form's own table.</summary>
        static readonly string[] TiposSemColuna = { "CampoImagemAzure", "CampoMulti", "CampoVazio", "CampoReadOnly" };

        readonly StackLayout layMain;
        /// <summary>
        /// Set once Popular starts, so OnAppearing reads the record only the first time the page
        /// shows.
        /// </summary>
        bool populado;

        /// <summary>Set when the user asked to save (toolbar or a page's own button).</summary>
        public bool btnSalvarClicked;

        public int FormId { get; private set; }
        public int RegistroId { get; set; }
        public FormOperacao Operacao { get; set; } = FormOperacao.Novo;
        public string Tabela { get; set; }
        public string ChavePrimaria { get; set; }
        public string Titulo { get => Title; set => Title = value; }

        /// <summary>The grid the form was opened from; reloaded after a save.</summary>
        public GridPage GridPage { get; set; }

        /// <summary>
        /// Decides what SalvarOuAtualizar does after a save. Disabled skips syncing,
        /// AutoSyncMandatory awaits it, and any other mode starts it without waiting.
        /// </summary>
        public AutoSyncMode AutoSyncMode { get; set; } = AutoSyncMode.Disabled;
        public bool ShowSavedMsg { get; set; } = true;
        public bool PodePersonalizar { get; set; } = true;
        public bool Personalizando { get; set; }

        public StackLayout LayMain => layMain;
        public RalviLor BtnAlt { get; }
        public ToolbarItem tbiConf { get; }
        public ToolbarItem tbiSalvar { get; }

        /// <summary>Every field of the form, in the order shown.</summary>
        public IEnumerable<FormCampo> Campos =>
            layMain.Children.OfType<FormGrupo>().SelectMany(g => g.Campos.OfType<FormCampo>())
                .Concat(layMain.Children.OfType<FormCampo>());

        public FormPage(int formId) : this(formId, 0)
        {
        }

        public FormPage(int formId, int registroId)
        {
            FormId = formId;
            RegistroId = registroId;
            // A positive record id opens the form for editing. Zero, the value the single-argument
            // constructor passes, or a negative id starts a new record.
            Operacao = registroId > 0 ? FormOperacao.Editar : FormOperacao.Novo;
            BackgroundColor = Color.FromHex("#F3F4F5");

            layMain = new StackLayout { Spacing = 0, Padding = new Thickness(0, 0, 0, 12) };
            BtnAlt = new RalviLor { IsVisible = false, Tipo = RalviLorTipo.Primary, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0, 8) };

            Content = new ScrollView
            {
                Content = new StackLayout { Spacing = 0, Children = { layMain, BtnAlt } }
            };

            tbiSalvar = new ToolbarItem { Text = "Salvar", Priority = 0, Order = ToolbarItemOrder.Primary, IconImageSource = FontAwesome.Get(FontAwesome.Check, Color.White) };
            tbiSalvar.Clicked += TbiSalvar_Clicked;
            tbiConf = new ToolbarItem { Text = "Personalizar", Priority = 1, Order = ToolbarItemOrder.Primary, IconImageSource = FontAwesome.Get(FontAwesome.Cog, Color.White) };
            tbiConf.Clicked += TbiConf_Clicked;
            ToolbarItems.Add(tbiSalvar);
            ToolbarItems.Add(tbiConf);

            // The database calls finish synchronously (SQLite), so the fields exist when the
            // subclass constructor goes on.
            MontarFormulario().GetAwaiter().GetResult();
        }

        /// <summary>Forms without XAML call this; the form builds itself in the constructor.</summary>
        protected void InitializeComponent()
        {
        }

        #region Montar

        /// <summary>
        /// True only when the row's table has the column and its value is not DBNull, so optional
        /// metadata columns can be absent or empty.
        /// </summary>
        static bool TemColuna(DataRow linha, string coluna) => linha.Table.Columns.Contains(coluna) && !(linha[coluna] is DBNull);

        async Task MontarFormulario()
        {
            using (var dados = new Data())
            {
                dados.Sql = "SELECT * FROM mobile.form WHERE form_id=@form_id";
                dados.AddParameter("@form_id", FormId);
                var tabelaForm = await dados.GetDataTable();
                // A missing form stops construction with FormPageImpedimentoException, which
                // propagates out of the constructor.
                if (tabelaForm.Rows.Count == 0)
                    throw new FormPageImpedimentoException($"Formulário {FormId} não encontrado.");

                var form = tabelaForm.Rows[0];
                Tabela = form["form_tabela"].ToString();
                ChavePrimaria = form["form_chave_primaria"].ToString();
                // Without a module column, the page gets module 0.
                ModuleId = TemColuna(form, "form_modu_id") ? Convert.ToInt32(form["form_modu_id"]) : 0;
                if (TemColuna(form, "form_titulo"))
                    Title = form["form_titulo"].ToString();
            }

            // This must run before the field query, which inner-joins form_layout_mobile. Without
            // it, a field with no layout row for this user would not appear at all.
            await SincronizaFormLayout();

            DataTable campos;
            using (var dados = new Data())
            {
                // Returns each field once per layout row this user has for it, sorted by group
                // order and then field order.
                dados.Sql = @"SELECT * FROM mobile.form_campo
                            INNER JOIN form_layout_mobile ON (foca_id = flmo_foca_id AND flmo_cola_id = @flmo_cola_id)
                            INNER JOIN mobile.form_grupo ON (foca_fogr_id = fogr_id)
                            WHERE foca_form_id = @foca_form_id
                            ORDER BY fogr_ordem, foca_ordem";
                // A missing user id is bound as 0 here and in SincronizaFormLayout, so layout rows
                // made without a session belong to user 0.
                dados.AddParameter("@flmo_cola_id", UserSession.UserID ?? 0);
                dados.AddParameter("@foca_form_id", FormId);
                campos = await dados.GetDataTable();
            }

            FormGrupo grupo = null;
            foreach (DataRow linha in campos.Rows)
            {
                var grupoId = Convert.ToInt32(linha["fogr_id"]);
                // A new group view starts whenever fogr_id differs from the previous row's. The
                // sort by group order keeps each group's rows together when group orders differ.
                if (grupo == null || grupo.ID != grupoId)
                {
                    grupo = new FormGrupo { ID = grupoId, Titulo = linha["fogr_nome"].ToString() };
                    layMain.Children.Add(grupo);
                }

                // A field listed twice (two layout rows) is built once.
                var idCampo = Convert.ToInt32(linha["foca_id"]);
                // Matches by foca_id across all the groups built so far.
                if (Campos.Any(c => c.IdFormCampo == idCampo))
                    continue;

                var campo = CriarCampo(linha);
                await campo.SetarPropriedadesComum(linha);
                grupo.Campos.Add(campo);
            }

            // A group whose fields are all hidden is hidden too.
            foreach (var g in layMain.Children.OfType<FormGrupo>())
                g.IsVisible = g.Campos.Any(c => c.IsVisible);
        }

        /// <summary>
        /// Creates the field view for one mobile.form_campo row by its foca_tipo.
        /// </summary>
        protected virtual FormCampo CriarCampo(DataRow linha)
        {
            var rotulo = linha["foca_rotulo"].ToString();
            var obrigatorio = Convert.ToBoolean(linha["foca_obrigatorio"]);
            // An absent or null foca_data_source gives null. CampoEscolha and CampoImagemAzure
            // then skip the assignment and keep the value their constructor set.
            var dataSource = TemColuna(linha, "foca_data_source") ? linha["foca_data_source"].ToString() : null;

            switch (linha["foca_tipo"].ToString())
            {
                case "CampoTextoMultilinha": return new CampoTextoMultilinha(rotulo, obrigatorio);
                case "CampoEmail": return new CampoEmail(rotulo, obrigatorio);
                case "CampoCnpjCpf": return new CampoCnpjCpf(rotulo, obrigatorio);
                case "CampoTelefone": return new CampoTelefone(rotulo, obrigatorio);
                case "CampoCep": return new CampoCep(rotulo, obrigatorio);
                case "CampoMoeda": return new CampoMoeda(rotulo, obrigatorio);
                case "CampoNumero": return new CampoNumero(rotulo, obrigatorio);
                case "CampoCodigoBarras": return new CampoCodigoBarras(rotulo, obrigatorio);
                case "CampoData": return new CampoData(rotulo, obrigatorio);
                case "CampoDataHora": return new CampoDataHora(rotulo, obrigatorio);
                // The checkbox and the empty field take no label or required flag.
                case "CampoCheckBox": return new CampoCheckBox();
                case "CampoToggle": return new CampoToggle(rotulo, obrigatorio);
                case "CampoReadOnly": return new CampoReadOnly(rotulo);
                case "CampoVazio": return new CampoVazio();
                case "CampoComboBox": return new CampoComboBox(rotulo, obrigatorio) { DataSource = dataSource };
                case "CampoEscolha":
                    var escolha = new CampoEscolha(rotulo, obrigatorio) { TituloGrade = rotulo };
                    if (!string.IsNullOrEmpty(dataSource))
                        escolha.DataSource = dataSource;
                    return escolha;
                // Multi fields always get 2 decimal places and take their child-table JSON from
                // foca_data_source.
                case "CampoMulti": return new YsCampoMultiV2(2) { DataSource = dataSource };
                case "CampoImagemAzure":
                    var imagem = new CampoImagemAzure { Pagina = this };
                    if (!string.IsNullOrEmpty(dataSource))
                        imagem.DataSource = dataSource;
                    return imagem;
                // Any type not listed, including an empty one, becomes a single-line text field. A
                // subclass can override CriarCampo to add types.
                default: return new CampoTextoSimples(rotulo, obrigatorio);
            }
        }

        /// <summary>
        /// Gives the user a form_layout_mobile row (visible) for every field of the form that has
        /// none yet.
        /// </summary>
        public async Task SincronizaFormLayout()
        {
            using (var dados = new Data())
            {
                // Inserts only the fields that have no row for this user, marked active, so
                // running it on every page build leaves the user's existing rows alone.
                dados.Sql = @"INSERT INTO form_layout_mobile (flmo_foca_id, flmo_ativo, flmo_cola_id)
                            SELECT foca_id, 1, @flmo_cola_id FROM mobile.form_campo
                            WHERE foca_form_id = @foca_form_id
                            AND foca_id NOT IN (SELECT flmo_foca_id FROM form_layout_mobile WHERE flmo_cola_id = @flmo_cola_id)";
                dados.AddParameter("@flmo_cola_id", UserSession.UserID ?? 0);
                dados.AddParameter("@foca_form_id", FormId);
                await dados.ExecuteQuery();
            }
        }

        #endregion

        #region Campos

        public FormCampo BuscaCampo(string campoDb)
        {
            // Returns the first field whose CampoDB matches exactly, with case counting, or null
            // when none does.
            return Campos.FirstOrDefault(c => c.CampoDB == campoDb);
        }

        public FormCampo BuscaCampoPorId(int idFormCampo)
        {
            return Campos.FirstOrDefault(c => c.IdFormCampo == idFormCampo);
        }

        /// <summary>The fields whose value is a column of Tabela.</summary>
        IEnumerable<FormCampo> CamposGravaveis()
        {
            // Fields without a column name, the primary key itself and the types in TiposSemColuna
            // are left out of the INSERT and the UPDATE.
            return Campos.Where(c => !string.IsNullOrEmpty(c.CampoDB) && c.CampoDB != ChavePrimaria && !TiposSemColuna.Contains(c.Tipo));
        }

        /// <summary>A number typed into a numeric column of Tabela (with the pt-BR comma or a point) is bound as that number.</summary>
        static object ValorParametro(FormCampo campo, Dictionary<string, string> tipos)
        {
            // Only string values bound for a column whose declared type contains one of these
            // fragments are converted. For example, "12,50" for a REAL column becomes 12.50m.
            // "1.234,56" becomes "1.234.56", fails to parse, and is bound as the original text.
            if (campo.Valor is string texto && tipos.TryGetValue(campo.CampoDB, out var tipo)
                && new[] { "NUM", "DEC", "REAL", "DOUB", "FLOA", "INT" }.Any(tipo.Contains)
                && decimal.TryParse(texto.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var numero))
                return numero;
            // Other values pass through as they are, and null becomes DBNull.
            return campo.Valor ?? DBNull.Value;
        }

        /// <summary>The declared type of each column of Tabela.</summary>
        async Task<Dictionary<string, string>> TiposColunas(Data dados)
        {
            dados.Sql = $"PRAGMA table_info({Tabela})";
            return (await dados.GetDataTable()).Rows.Cast<DataRow>().ToDictionary(r => r["name"].ToString(), r => r["type"].ToString().ToUpperInvariant());
        }

        #endregion

        #region Popular

        /// <summary>
        /// Reads the record RegistroId of Tabela into the fields.
        /// </summary>
        public async Task Popular()
        {
            // Set before the checks, so a new or missing record is not looked up again on the next
            // appearance.
            populado = true;
            if (RegistroId <= 0)
                return;

            Dictionary<string, object> registro;
            using (var dados = new Data())
            {
                dados.Sql = $"SELECT * FROM {Tabela} WHERE {ChavePrimaria}=@{ChavePrimaria}";
                dados.AddParameter("@" + ChavePrimaria, RegistroId);
                registro = await dados.GetFirstRow();
            }
            // A record id with no matching row leaves the fields as they were.
            if (registro == null)
                return;

            // Walks a copy of the field list. A failing field is logged and the rest still load.
            foreach (var campo in Campos.ToList())
            {
                try
                {
                    // Image fields get the record id, multi fields read their own child rows, and
                    // other fields take their column's value when the record has that column.
                    if (campo is CampoImagemAzure)
                        campo.Valor = RegistroId;
                    else if (campo is YsCampoMultiV2 multi)
                        await multi.CarregarDados(RegistroId);
                    else if (!string.IsNullOrEmpty(campo.CampoDB) && registro.ContainsKey(campo.CampoDB))
                        campo.Valor = registro[campo.CampoDB];

                    // Runs for every field, whether or not a value was assigned above.
                    await campo.Popular();
                }
                catch (Exception ex)
                {
                    SystemLog.Write(ex);
                }
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Only edit-mode pages load on appearance. Coming back from the customisation page
            // does not reload, because populado is already true.
            if (!populado && Operacao == FormOperacao.Editar)
                await Popular();
        }

        #endregion

        #region Salvar

        /// <summary>Checks every visible field; the invalid ones are marked.</summary>
        protected async Task<bool> ValidarCampos()
        {
            var invalidos = new List<FormCampo>();
            // Only the form's configured fields (those with a type); a page's own views added as fields hold no value.
            foreach (var campo in Campos.Where(c => c.IsVisible && c.Tipo != null))
                if (!await campo.Validar())
                    invalidos.Add(campo);

            if (invalidos.Count > 0)
            {
                // Names each invalid field by its own message, or else by its label without
                // trailing asterisks; for example, "Nome*" shows as "Nome".
                var nomes = string.Join(", ", invalidos.Select(c => c.MensagemCampoInvalido ?? c.Rotulo?.TrimEnd('*')));
                await DisplayAlert("Verifique os campos: " + nomes + ".", "OK");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hook for extra checks. It runs only after every visible field passed ValidarCampos, and
        /// returning false stops the save with no alert from this class.
        /// </summary>
        protected virtual async Task<bool> ValidacoesEspeciais()
        {
            return true;
        }

        /// <summary>
        /// Called after the INSERT text and its parameters are set and before it runs, so an
        /// override may change either.
        /// </summary>
        protected virtual async Task ManipularSqlSalvar(Data dados)
        {
        }

        protected virtual async Task ManipularSqlAtualizar(Data dados)
        {
        }

        /// <summary>
        /// Called inside the transaction after the fields' own writes, with the new record's id.
        /// </summary>
        protected virtual async Task SalvarDados(Data dados, int idRegistro)
        {
        }

        protected virtual async Task AtualizarDados(Data dados, int idRegistro)
        {
        }

        /// <summary>Inserts a new record; on success RegistroId is its id and Operacao is Editar.</summary>
        protected virtual async Task<bool> Salvar()
        {
            // Short-circuits: a field error skips the special checks. Either failure returns false
            // with nothing written.
            if (!await ValidarCampos() || !await ValidacoesEspeciais())
                return false;

            return await Gravar(async dados =>
            {
                var campos = CamposGravaveis().ToList();
                var tipos = await TiposColunas(dados);
                // Always adds ys_cola_id, bound to the signed-in user's id.
                var colunas = campos.Select(c => c.CampoDB).Concat(new[] { "ys_cola_id" });
                dados.Sql = $"INSERT INTO {Tabela}({string.Join(",", colunas)}) VALUES({string.Join(",", colunas.Select(c => "@" + c))})";
                foreach (var campo in campos)
                    dados.AddParameter("@" + campo.CampoDB, ValorParametro(campo, tipos));
                dados.AddParameter("@ys_cola_id", UserSession.UserID);

                await ManipularSqlSalvar(dados);
                await dados.ExecuteQuery();

                // last_insert_rowid is per connection, so it is read on the same Data right after
                // the INSERT to get the new row's id.
                dados.Sql = "SELECT last_insert_rowid()";
                var id = await dados.GetInteger();

                // Every field, not only the writable ones, gets the new id; this is how multi
                // fields write their child rows.
                foreach (var campo in Campos.ToList())
                    await campo.Salvar(dados, id);
                await SalvarDados(dados, id);
                return id;
            });
        }

        /// <summary>Updates the record RegistroId.</summary>
        protected virtual async Task<bool> Atualizar()
        {
            if (!await ValidarCampos() || !await ValidacoesEspeciais())
                return false;

            return await Gravar(async dados =>
            {
                var campos = CamposGravaveis().ToList();
                var tipos = await TiposColunas(dados);
                // With no writable field, the statement sets the key to itself. That is a valid
                // UPDATE that changes nothing, so field writes and hooks still run.
                var atribuicoes = campos.Count > 0
                    ? string.Join(",", campos.Select(c => c.CampoDB + "=@" + c.CampoDB))
                    : $"{ChavePrimaria}={ChavePrimaria}";
                dados.Sql = $"UPDATE {Tabela} SET {atribuicoes} WHERE {ChavePrimaria}=@{ChavePrimaria}";
                foreach (var campo in campos)
                    dados.AddParameter("@" + campo.CampoDB, ValorParametro(campo, tipos));
                dados.AddParameter("@" + ChavePrimaria, RegistroId);

                await ManipularSqlAtualizar(dados);
                await dados.ExecuteQuery();

                foreach (var campo in Campos.ToList())
                    await campo.Atualizar(dados, RegistroId);
                await AtualizarDados(dados, RegistroId);
                return RegistroId;
            });
        }

        /// <summary>Runs one save in a transaction; an impediment or error is shown to the user.</summary>
        async Task<bool> Gravar(Func<Data, Task<int>> gravacao)
        {
            try
            {
                using (var dados = new Data())
                {
                    // The transaction spans the table write, each field's write and the hooks. On
                    // any exception, CommitTransaction is skipped and the page keeps its
                    // RegistroId and Operacao.
                    await dados.BeginTransaction();
                    var id = await gravacao(dados);
                    dados.CommitTransaction();

                    // After a first insert, these switch the page to editing that record, so the
                    // next save becomes an UPDATE.
                    RegistroId = id;
                    Operacao = FormOperacao.Editar;
                    return true;
                }
            }
            catch (FormPageImpedimentoException ex)
            {
                // An impediment's message is shown as it is, without logging. Any other exception
                // is logged and shown after a generic prefix.
                await DisplayAlert(ex.Message, "OK");
            }
            catch (Exception ex)
            {
                SystemLog.Write(ex);
                await DisplayAlert("Não foi possível salvar o registro. " + ex.Message, "OK");
            }
            return false;
        }

        /// <summary>
        /// Inserts or updates as Operacao says; then tells the user, reloads the grid the form came
        /// from and syncs as AutoSyncMode says.
        /// </summary>
        public async Task<bool> SalvarOuAtualizar()
        {
            var salvo = Operacao == FormOperacao.Novo ? await Salvar() : await Atualizar();
            if (!salvo)
                return false;

            if (ShowSavedMsg)
                YsToast.Toast("Registro salvo com sucesso.");

            // A failed grid reload is only logged; the save still counts as done.
            if (GridPage != null)
            {
                try
                {
                    await GridPage.Popular(true);
                }
                catch (Exception ex)
                {
                    SystemLog.Write(ex);
                }
            }

            // A mandatory sync is awaited before returning. Any other enabled mode starts the sync
            // and returns at once, and Sincronizar logs any failure.
            if (AutoSyncMode == AutoSyncMode.AutoSyncMandatory)
                await Sincronizar(true);
            else if (AutoSyncMode != AutoSyncMode.Disabled)
                _ = Sincronizar(false);

            return true;
        }

        async Task Sincronizar(bool obrigatoria)
        {
            try
            {
                await Sync.IncrementalSync(Reg.AuthInfo, Reg.CaminhoXSD, Reg.DiretorioSincronia, Reg.DiretorioCacheImagens, Reg.Sistema, null, obrigatoria);
            }
            catch (Exception ex)
            {
                SystemLog.Write(ex);
            }
        }

        async void TbiSalvar_Clicked(object sender, EventArgs e)
        {
            // Ignores taps while a save is running. The finally block clears the flag even when
            // saving throws.
            if (btnSalvarClicked)
                return;
            btnSalvarClicked = true;
            try
            {
                // Closes the page only after a successful save and only if it is still the top
                // page, so a save that pushed or popped pages does not pop the wrong one.
                if (await SalvarOuAtualizar() && Navigation.NavigationStack.LastOrDefault() == this)
                    await Navigation.PopAsync();
            }
            finally
            {
                btnSalvarClicked = false;
            }
        }

        async void TbiConf_Clicked(object sender, EventArgs e)
        {
            if (!PodePersonalizar)
                return;
            // Marked before opening PersonalizarForm, which receives this page as well as the form
            // id.
            Personalizando = true;
            await Navigation.PushAsync(new PersonalizarForm(FormId, this));
        }

        #endregion
    }
}
