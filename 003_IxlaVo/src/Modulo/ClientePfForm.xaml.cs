/*
 * Edits a person-type (PF) client record. The constructor finds the field controls by column name,
 * hooks the CPF text change and the CEP unfocus events, and starts a background task for the
 * status permission and the seller's region filter. When the CEP field loses focus, an address
 * lookup fills street, neighborhood and city. Both SQL hooks first call BuscaNomeCidade to turn
 * the chosen city id into a name and state, then splice those values into the SQL text they
 * receive. ValidacoesEspeciais blocks duplicate codes or CPFs, and SalvarDados may link the client
 * to the seller before inserting a contact row.
 */
using Acr.UserDialogs;
using IxlaVo.Classes;
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using DraroVio.Logs;
using DraroVio.UI;
using DraroVio.UI.Form;
using DraroVio.UI.SyncFusion;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientePfForm : YSPages.SVFormPage
    {
        /// <summary>
        /// Filled by BuscaNomeCidade and kept until a later lookup succeeds; ManipularSqlSalvar
        /// adds the city and state columns only when both are non-empty.
        /// </summary>
        public string Cidade { get; set; } = string.Empty;
        public string Estado { get; set; } = string.Empty;
        /// <summary>
        /// Resolved by BuscaCampo in the constructor; several uses below check these for null
        /// before touching them.
        /// </summary>
        CampoEscolha CampoCidade;
        CampoCnpjCpf CampoCpf;
        CampoCep CampoCep;
        CampoTextoSimples CampoNome;
        CampoEmail CampoEmail;
        CampoTelefone CampoTelefone;
        CampoTextoSimples CampoBairro;
        CampoTextoSimples CampoEndereco;        
        CampoTextoSimples CampoCodigo;        
        CampoEscolha CampoRegiao;


        public ClientePfForm() : base(6)
        {
            InitializeComponent();
            AutoSyncMode = AutoSyncMode.Desativado;

            CampoNome = (CampoTextoSimples)BuscaCampo("cont_nome_fantasia");
            CampoEmail = (CampoEmail)BuscaCampo("cont_email");
            CampoTelefone = (CampoTelefone)BuscaCampo("cont_telefone");
            var campoEscolhaStatus = (CampoComboBox)BuscaCampo("cont_status");
            CampoCep = (CampoCep)BuscaCampo("cont_cep");
            CampoBairro = (CampoTextoSimples)BuscaCampo("cont_bairro");
            CampoEndereco = (CampoTextoSimples)BuscaCampo("cont_endereco");            
            CampoCodigo = (CampoTextoSimples)BuscaCampo("cont_codigo");
            CampoCep = (CampoCep)BuscaCampo("cont_cep");
            // The CEP lookup handler is attached only when the form actually has a CEP field.
            if (CampoCep != null)
                CampoCep.OnCepUnfocused += CampoCep_OnCepUnfocused;

            // Every new instance of the form starts with the status set to "Ativo".
            campoEscolhaStatus.Valor = "Ativo";

            CampoCidade = (CampoEscolha)BuscaCampo("cont_cida_id");
            CampoCpf = (CampoCnpjCpf)BuscaCampo("cont_cnpj_cpf");
            CampoRegiao = (CampoEscolha)BuscaCampoPorId(119);

            ((YsSFTextBox)CampoCpf.txt).entry.TextChanged += Entry_TextChanged;


            // Runs off the UI thread, and the constructor returns before it ends; the control
            // change is sent back with BeginInvokeOnMainThread.
            Task.Run(async () =>
            {
                // A user without this permission cannot change the status of an existing client;
                // the combo is disabled only in edit mode and only when a status is set.
                if (!(await User.CheckPermission(26, 19)))
                {
                    if (Operacao == FormOperacao.Alterar)
                    {
                        if(campoEscolhaStatus.Valor != null) 
                            Device.BeginInvokeOnMainThread(() => campoEscolhaStatus.cmb.IsEnabled = false);
                    }
                }

                if (CampoRegiao != null)
                {
                    if (await Vendedor.SouVendedor())
                    {
                        // A seller restricted to their regions sees only those regions in the
                        // region choice; for region ids 3 and 7 the filter becomes "zona_id IN
                        // (3,7)".
                        if (await Vendedor.VejoApenasClientesDaRegiao())
                        {
                            var regioes = await Vendedor.ObterRegioesID();
                            CampoRegiao.MudarConsultaGrid = $"SELECT zona_id, zona_nome FROM zona WHERE excluido = 0 AND zona_id IN ({string.Join(",", regioes)})";
                        }
                    }
                }



            }); 
        }

        /// <summary>
        /// Removes '-' and '.' and, when more than 11 characters remain, writes back the first 11
        /// unformatted; for example "123.456.789-012" becomes "123456789012", then "12345678901".
        /// </summary>
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            string texto = CampoCpf.Valor.ToString().Replace("-", "").Replace(".", "");
            if (texto.Length > 11)
            {
                texto = texto.Substring(0, 11);
                CampoCpf.Valor = texto;
            }

        }

        /// <summary>
        /// Uses the city field's value when it is set and non-zero; the id argument is used only
        /// when the field holds DBNull. Every caller in this file passes no argument. With a city
        /// id of 0 nothing is queried and Cidade and Estado keep their previous values.
        /// </summary>
        private async Task BuscaNomeCidade(int id = 0)
        {
            if (CampoCidade.Valor is not DBNull)
            {
                if (Convert.ToInt32(CampoCidade.Valor) != 0)
                {
                    using var dados = new Data();

                    dados.Sql = @"SELECT cida_nome,esta_sigla
                                        FROM nordelio.cep_cidade
                                        INNER JOIN nordelio.cep_estado ON (cida_esta_id=esta_id)
                                        WHERE cida_id=@cida_id";
                    dados.AddParameter("@cida_id", CampoCidade.Valor);

                    var row = await dados.GetFirstRow();
                    Cidade = row["cida_nome"].ToString();
                    Estado = row["esta_sigla"].ToString();
                }
            }
            else if (id != 0)
            {
                using var dados = new Data();

                dados.Sql = @"SELECT cida_nome,esta_sigla
                                        FROM nordelio.cep_cidade
                                        INNER JOIN nordelio.cep_estado ON (cida_esta_id=esta_id)
                                        WHERE cida_id=@cida_id";
                dados.AddParameter("@cida_id", id);

                var row = await dados.GetFirstRow();
                Cidade = row["cida_nome"].ToString();
                Estado = row["esta_sigla"].ToString();

            }
        }

        /// <summary>
        /// Runs only for a non-empty CEP and only with internet access; the loading dialog stays
        /// open until the using block ends, including on the early returns.
        /// </summary>
        private async void CampoCep_OnCepUnfocused(object sender, string e)
        {
            if (string.IsNullOrEmpty(e))
                return;

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                using (UserDialogs.Instance.Loading("Buscando dados...", null, null, true))
                {
                    await Task.Delay(100);

                    try
                    {
                        var dados = Utilities.ConsultarCep(e);

                        if (dados is null)
                            return;

                        // A lookup result with "erro" set to "true" means the CEP is unknown; a
                        // toast shows at the top for five seconds and no field is changed.
                        if (dados.ContainsKey("erro")  && dados["erro"] == "true")
                        {
                            UserDialogs.Instance.Toast(new ToastConfig($"Dados para o cep {e} não encontrados.") 
                            { Position = ToastPosition.Top, Duration = TimeSpan.FromSeconds(5) });
                            return;
                        }

                        // Only non-empty values overwrite, so a lookup without a street keeps what
                        // the user typed.
                        if (dados.ContainsKey("Endereco") && !string.IsNullOrEmpty(dados["Endereco"]) && CampoEndereco != null)
                            CampoEndereco.Valor = dados["Endereco"];

                        if (dados.ContainsKey("Bairro") && !string.IsNullOrEmpty(dados["Bairro"]) && CampoBairro != null)
                            CampoBairro.Valor = dados["Bairro"];

                        // The city is matched by its exact name in the local table; the choice is
                        // set only when a positive id is found.
                        if (dados.ContainsKey("Cidade"))
                        {
                            using var connLocal = new Data();
                            {
                                connLocal.Sql = "SELECT cida_id FROM nordelio.cep_cidade WHERE cida_nome=@cida_nome";
                                connLocal.AddParameter("@cida_nome", dados["Cidade"]);

                                var cida_id = await connLocal.GetInteger();
                                if (cida_id > 0 && CampoCidade != null)
                                    CampoCidade.Valor = cida_id;

                              
                                return;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Failures are logged and not shown to the user; the fields stay as they
                        // were before the lookup.
                        SystemLog.Write(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the name and state of the already chosen city as soon as the page appears, for
        /// example when an existing client is opened.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await BuscaNomeCidade();
        }

        /// <summary>
        /// Works by text replacement, so it depends on the received INSERT containing
        /// ",cont_nome_fantasia" and ",ys_cola_id)" exactly; if they are missing, Replace leaves
        /// the SQL unchanged.
        /// </summary>
        protected override async Task ManipularSqlSalvar(Data dados)
        {
            await BuscaNomeCidade();
            if (!string.IsNullOrEmpty(Cidade) && !string.IsNullOrEmpty(Estado))
            {
                dados.Sql = dados.Sql.Replace(",cont_nome_fantasia", ",cont_nome_fantasia,cont_cidade,cont_uf");
                dados.Sql = dados.Sql.Replace(",@cont_nome_fantasia", ",@cont_nome_fantasia,@cont_cidade,@cont_uf");
                dados.AddParameter("@cont_cidade", Cidade);
                dados.AddParameter("@cont_uf", Estado);
            }

            // Appends origin, person type and legal name to both lists; the legal name reuses
            // @cont_nome_fantasia, so it is saved equal to the name, and "...,ys_cola_id)" becomes
            // "...,ys_cola_id,cont_origem,cont_pessoa,cont_razao_social)".
            dados.Sql = dados.Sql.Replace(",ys_cola_id)", ",ys_cola_id,cont_origem,cont_pessoa,cont_razao_social)")
                .Replace(",@ys_cola_id)", ",@ys_cola_id,@cont_origem,@cont_pessoa,@cont_nome_fantasia)");

            dados.AddParameter("@cont_origem", "APP");
            dados.AddParameter("@cont_pessoa", "PF");


        }

        /// <summary>
        /// Unlike the insert, this always sets the city and state, even when they are empty, and
        /// inserts the assignments after each " SET" in the text.
        /// </summary>
        protected override async Task ManipularSqlAtualizar(Data dados)
        {
            await BuscaNomeCidade();
            dados.Sql = dados.Sql.Replace(" SET", " SET cont_razao_social=@cont_nome_fantasia, cont_cidade=@cont_cidade, cont_uf=@cont_uf,");
            dados.AddParameter("@cont_cidade", Cidade);
            dados.AddParameter("@cont_uf", Estado);
        }

        /// <summary>
        /// Returns false after an alert on the first duplicate found. The CPF check runs only when
        /// the code field exists, and only the CPF query ignores deleted records.
        /// </summary>
        protected override async Task<bool> ValidacoesEspeciais()
        {
            if (CampoCodigo != null)
            {

                if (CampoCodigo.Valor != DBNull.Value)
                {
                    var codigo = CampoCodigo.Valor.ToString();

                    using var dados = new Data();

                    dados.Sql = "SELECT * FROM conta WHERE cont_codigo=@cont_codigo AND cont_tipo='CLIENTE'";
                    // In edit mode the record itself is excluded, so saving it with unchanged
                    // values does not count as a duplicate.
                    if (Operacao == FormOperacao.Alterar)
                    {
                        dados.Sql += " AND cont_id != @cont_id";
                        dados.AddParameter("@cont_id", RegistroId);
                    }
                    dados.AddParameter("@cont_codigo", codigo);

                    DataTable tabela = await dados.GetDataTable();
                    if (tabela.Rows.Count > 0)
                    {
                        await DisplayAlert($"Existe um cliente com o nome '{tabela.Rows[0]["cont_nome_fantasia"]}' cadastrado com o Código '{tabela.Rows[0]["cont_codigo"]}'. \n\nATENÇÃO: Não é permitido cadastrar clientes com o mesmo código de identificação.",
                        "OK");
                        return false;
                    }

                }

                if (CampoCpf != null && CampoCpf.Valor != null && CampoCpf.Valor != string.Empty)
                {
                    using var dados = new Data();

                    dados.Sql = "SELECT * FROM conta WHERE cont_cnpj_cpf=@cont_cnpj_cpf AND cont_tipo='CLIENTE' AND excluido=0";
                    if (Operacao == FormOperacao.Alterar)
                    {
                        dados.Sql += " AND cont_id != @cont_id";
                        dados.AddParameter("@cont_id", RegistroId);
                    }
                    dados.AddParameter("@cont_cnpj_cpf", CampoCpf.Valor.ToString());

                    DataTable tabela = await dados.GetDataTable();
                    if (tabela.Rows.Count > 0)
                    {
                        await DisplayAlert($"Existe um cliente com o nome '{tabela.Rows[0]["cont_nome_fantasia"]}' cadastrado com o CPF '{tabela.Rows[0]["cont_cnpj_cpf"]}'."
                            , "OK");
                        return false;
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// The seller association runs only for a seller limited to assigned clients. The same data
        /// object is then reused for the contact insert.
        /// </summary>
        protected override async Task SalvarDados(Data dados, int idRegistro)
        {
            bool sou_vendedor = await Vendedor.SouVendedor();

            if (sou_vendedor)
                sou_vendedor = await Vendedor.VejoApenasClientesAtribuidos();

            if (sou_vendedor)
                await Vendedor.AssociaClienteVendedor(idRegistro, dados);

            dados.Sql = @"INSERT INTO colaborador
                            (cola_nome, cola_email2, cola_comprador, cola_telefone, cola_tipo, cola_cont_id, cola_senha, ys_cola_id)
                            VALUES
                            (@cola_nome, @cola_email2, @cola_comprador, @cola_telefone, @cola_tipo, @cola_cont_id, @cola_senha, @ys_cola_id)";
            // Creates a buyer contact of type CONTATO from the client's name, email and phone,
            // linked to the client by idRegistro.
            dados.AddParameter("@cola_nome", CampoNome.Valor);
            dados.AddParameter("@cola_email2", CampoEmail.Valor);
            dados.AddParameter("@cola_comprador", 1);
            dados.AddParameter("@cola_telefone", CampoTelefone.Valor);
            dados.AddParameter("@cola_tipo", "CONTATO");
            dados.AddParameter("@cola_cont_id", idRegistro);
            // The password is 16 random bytes encoded as Base64, a 24-character string.
            var senhaBytes = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(senhaBytes);
            }
            dados.AddParameter("@cola_senha", Convert.ToBase64String(senhaBytes));
            // Records the logged-in user as the owner of the contact row.
            dados.AddParameter("@ys_cola_id", UserSession.UserID);

            await dados.ExecuteQuery();

        }
    }
}
