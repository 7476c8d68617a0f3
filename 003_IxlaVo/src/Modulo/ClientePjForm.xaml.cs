/*
 * Client company registration form: on load it looks up its fields, defaults the status to "Ativo"
 * and, in a background task, locks the status on edit and narrows the region list for users
 * without those permissions. It keeps the CNPJ entry to 14 digits and fills address, district and
 * city from a postal-code lookup when that field loses focus. The city name and state abbreviation
 * are cached in the Cidade and Estado fields by BuscaNomeCidade. The save and update SQL hooks
 * read that cache, so each hook refreshes it before changing the statement. ValidacoesEspeciais
 * rejects duplicate client codes and CNPJs, and SalvarDados links the new record to the
 * salesperson when required.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxlaVo.Classes;
using IxlaVo.YSPages;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using DraroVio.Logs;
using DraroVio.UI;
using DraroVio.UI.Form;
using DraroVio.UI.SyncFusion;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientePjForm : SVFormPage
    {
        /// <summary>
        /// Fields are found by name in the constructor; CampoRegiao is found by numeric id and may
        /// be null, which the background task checks.
        /// </summary>
        private CampoEscolha CampoCidade;
        private CampoCnpjCpf CampoCnpj;
        private CampoCep CampoCep;
        private CampoTextoSimples CampoBairro;
        private CampoTextoSimples CampoEndereco;
        private CampoTextoSimples CampoCodigo;

        private CampoEscolha CampoRegiao;

        /// <summary>
        /// Cached city name and state abbreviation that BuscaNomeCidade writes and the SQL hooks
        /// read; they keep their last values when no lookup runs.
        /// </summary>
        string Cidade = string.Empty;
        string Estado = string.Empty;

        public ClientePjForm() : base(TiposPagina.FormDecasa)
        {
            this.InitializeComponent();

            // Turns off automatic syncing for this form.
            this.AutoSyncMode = AutoSyncMode.None;

            CampoComboBox campoEscolhaStatus = (CampoComboBox) this.BuscaCampo("cont_status");

            this.CampoCep = (CampoCep)BuscaCampo("cont_cep");
            this.CampoBairro = (CampoTextoSimples)BuscaCampo("cont_bairro");
            this.CampoEndereco = (CampoTextoSimples)BuscaCampo("cont_endereco");
            this.CampoCodigo = (CampoTextoSimples)BuscaCampo("cont_codigo");

            if (this.CampoCep != null)
            {
                this.CampoCep.OnCepUnfocused += CampoCep_OnCepUnfocused;
            }

            // New records start as "Ativo"; this is set before the background permission check
            // reads Valor.
            campoEscolhaStatus.Valor = "Ativo";
            
            this.CampoCidade = (CampoEscolha)this.BuscaCampo("cont_cida_id");
            this.CampoCnpj = (CampoCnpjCpf)this.BuscaCampo("cont_cnpj_cpf");
            this.CampoCnpj.txt.entry.TextChanged += Entry_TextChanged;
            this.CampoRegiao = (CampoEscolha)this.BuscaCampoPorId(116);

            // Permission and salesperson checks await remote calls, so they run off the UI thread
            // and do not block page creation.
            Task.Run(async () =>
            {
                if  (await User.CheckPermission((int)ClienteVendasPermissionMenus.FormCliente,
                    (int)ClienteVendasPermissionInputs.AlterarStatusAoEditar)==false)
                {
                    // Control changes must happen on the main thread, so the disable step is
                    // marshalled back there.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (Operacao == FormOperacao.Editar)
                        {
                            if (campoEscolhaStatus.Valor != null)
                            {
                                campoEscolhaStatus.cmb.IsEnabled = false;
                            }
                        }
                    });
                }

                if (CampoRegiao != null)
                {
                    if (await Vendedor.SouVendedor())
                    {
                        if (await Vendedor.VejoApenasClientesDaRegiao())
                        {
                            List<int> regioes = await Vendedor.ObterRegioesID();
                            // Salespeople limited to their own regions see only those zones in the
                            // picker, e.g. ids 3 and 7 give "zona_id IN (3,7)".
                            CampoRegiao.MudarConsultaGrid = $"SELECT zona_id, zona_nome FROM zona WHERE excluido = 0 AND zona_id IN ({string.Join(",", regioes)})";
                        }
                    }    
                }
            });
               
        }

        /// <summary>
        /// Removes '-', '.' and '/' and, past 14 digits, writes back only the first 14 digits with
        /// no punctuation, e.g. "12.345.678/0001-901" becomes "12345678000190". That write raises
        /// TextChanged again, and the now 14-digit value ends the cycle.
        /// </summary>
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var numeros = CampoCnpj.Valor.ToString().Replace("-", "").Replace(".", "").Replace("/", "");
            if (numeros.Length > 14)
            {
                numeros = numeros.Substring(0, 14);
                CampoCnpj.Valor = numeros;
            }
        }

        /// <summary>
        /// Fills Cidade and Estado from the selected city id. The id argument is used only when the
        /// picker holds DBNull, and a picker value of 0 leaves the cache unchanged.
        /// </summary>
        private async Task BuscaNomeCidade(int id = 0)
        {
            if (!(CampoCidade.Valor is DBNull))
            {
                if (Convert.ToInt32(CampoCidade.Valor) != 0)
                {
                    using Data dados = new Data();
                    dados.Sql = @"SELECT cida_nome,esta_sigla
                                        FROM nordelio.cep_cidade
                                        INNER JOIN nordelio.cep_estado ON (cida_esta_id=esta_id)
                                        WHERE cida_id=@cida_id";
                    dados.AddParameter("@cida_id", CampoCidade.Valor);

                    var dicDados = await dados.GetFirstRow();
                    Cidade = dicDados["cida_nome"].ToString();
                    Estado = dicDados["esta_sigla"].ToString();
                }
            }
            else
            {                
                if (id != 0)
                {
                    using Data dados = new Data();
                    dados.Sql = @"SELECT cida_nome,esta_sigla
                                        FROM nordelio.cep_cidade
                                        INNER JOIN nordelio.cep_estado ON (cida_esta_id=esta_id)
                                        WHERE cida_id=@cida_id";
                    dados.AddParameter("@cida_id", id);

                    var dicDados = await dados.GetFirstRow();
                    Cidade = dicDados["cida_nome"].ToString();
                    Estado = dicDados["esta_sigla"].ToString();
                }

            }
        }

        /// <summary>
        /// Loads every city and compares names case-insensitively in memory; FirstOrDefault returns
        /// 0 when no name matches.
        /// </summary>
        public async Task<int> BuscaIDCidade(string nome)
        {
            using Data dados = new Data();
            dados.Sql = @"SELECT cida_id, cida_nome FROM nordelio.cep_cidade";
            return
            (from l in (await dados.GetDataTable()).AsEnumerable()
                where nome.ToLower() == l["cida_nome"].ToString().ToLower()
                select Convert.ToInt32(l["cida_id"])).FirstOrDefault();
        }

        /// <summary>
        /// Runs when the postal-code field loses focus with the typed code; it does nothing for an
        /// empty code or without internet access.
        /// </summary>
        private async void CampoCep_OnCepUnfocused(object sender, string e)
        {
            if (string.IsNullOrEmpty(e))
            {
                return;
            }
            if (Xamarin.Essentials.Connectivity.NetworkAccess==Xamarin.Essentials.NetworkAccess.Internet)
            {
                // The loading dialog stays open until this using block ends, including on the
                // early returns below.
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("Buscando dados..."))
                {
                    // Yields once before the lookup, which is called synchronously.
                    await Task.Delay(100);
                    try
                    {
                        var dados = DraroVio.Utilities.ConsultarCep(e);

                        if (dados == null)
                        {
                            return;
                        }

                        // A response flagged with "erro" = "true" means the code was not found; a
                        // toast is shown and no field is changed.
                        if (dados.ContainsKey("erro") && dados["erro"] == "true")
                        {
                            Acr.UserDialogs.UserDialogs.Instance.Toast(new Acr.UserDialogs.ToastConfig($"Dados para o cep {e} não encontrados.")
                            {
                                Position = Acr.UserDialogs.ToastPosition.Top,
                                Duration = TimeSpan.FromSeconds(5)

                            });

                            return;
                        }

                        //Preenchendo Logradouro
                        if (dados.ContainsKey("Endereco"))
                        {
                            if (!string.IsNullOrEmpty(dados["Endereco"]))
                            {
                                if (CampoEndereco != null)
                                {
                                    CampoEndereco.Valor = dados["Endereco"];
                                }
                            }
                        }

                        //Preenchendo Bairro
                        if (dados.ContainsKey("Bairro"))
                        {
                            if (!string.IsNullOrEmpty(dados["Bairro"]))
                            {
                                if (CampoBairro != null)
                                {
                                    CampoBairro.Valor = dados["Bairro"];
                                }
                            }
                        }

                        //Preenchendo Cidade
                        if (dados.ContainsKey("Cidade"))
                        {
                            // This local Data named Cidade hides the string field Cidade inside
                            // the block. The city must match the returned name exactly, and only
                            // an id above 0 is applied.
                            using (Data Cidade = new Data())
                            {
                                Cidade.Sql = @"SELECT cida_id FROM nordelio.cep_cidade WHERE cida_nome=@cida_nome";
                                Cidade.AddParameter("@cida_nome", dados["Cidade"]);
                                var CidaId = await Cidade.GetInteger();
                                if (CidaId > 0)
                                {
                                    if (CampoCidade != null)
                                    {
                                        CampoCidade.Valor = CidaId;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors during lookup or filling are logged and not shown, so the form
                        // keeps whatever was filled before the failure.
                        SystemLog.Write(ex);
                    }
                }
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await BuscaNomeCidade();
            // The city cache is refreshed every time the page appears, and again before save and
            // update so they use the city currently chosen.
            await CampoCnpj.txt.ajustarCampo(CampoCnpj.txt);
        }

        /// <summary>
        /// Adds columns by text replacement on the insert SQL, e.g. ",cont_nome_fantasia" becomes
        /// ",cont_nome_fantasia,cont_cidade,cont_uf". City and state are added only when both are
        /// non-empty. If the base SQL lacks these fragments, Replace changes nothing and the added
        /// parameters go unused.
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

            // Every insert gets origin "APP", person type "PJ" and the logged-in user as
            // ys_cola_id, appended after the ys_cola_id column.
            dados.Sql = dados.Sql.Replace(",ys_cola_id)", ",ys_cola_id,cont_origem,cont_pessoa)");
            dados.Sql = dados.Sql.Replace(",@ys_cola_id)", ",@ys_cola_id,@cont_origem,@cont_pessoa)");
            dados.AddParameter("@cont_origem", "APP");
            dados.AddParameter("@cont_pessoa", "PJ");
            dados.AddParameter("@ys_cola_id", UserSession.UserID);
        }
        protected override async Task ManipularSqlAtualizar(Data dados)
        {
            await BuscaNomeCidade();
            // Every " SET" gains the city and state assignments, e.g. "UPDATE conta SET a=@a"
            // becomes "UPDATE conta SET cont_cidade=@cont_cidade, cont_uf=@cont_uf, a=@a". Unlike
            // the insert hook, these are added even when the cached values are empty.
            dados.Sql = dados.Sql.Replace(" SET", " SET cont_cidade=@cont_cidade, cont_uf=@cont_uf,");
            dados.AddParameter("@cont_cidade", Cidade);
            dados.AddParameter("@cont_uf", Estado);
        }

        /// <summary>
        /// Returns false after showing an alert when another client already uses the code or CNPJ.
        /// When editing, the record itself is excluded by cont_id.
        /// </summary>
        protected override async  Task<bool> ValidacoesEspeciais()
        {
            // The code check counts rows whatever their excluido value, while the CNPJ check below
            // counts only rows with excluido=0.
            if (this.CampoCodigo != null && this.CampoCodigo.Valor != DBNull.Value)
            {
                var valorcampocod = this.CampoCodigo.Valor.ToString();
                using (Data dados2 = new Data())
                {
                    dados2.Sql = "SELECT * FROM conta WHERE cont_codigo=@cont_codigo AND cont_tipo='CLIENTE'";
                    if (this.Operacao == FormOperacao.Editar)
                    {
                        dados2.Sql+= " AND cont_id != @cont_id";
                        dados2.AddParameter("@cont_id", this.RegistroId);
                    }
                    dados2.AddParameter("@cont_codigo", valorcampocod);
                    var tabela=await dados2.GetDataTable();
                    if (tabela.Rows.Count>0)
                    {
                        await DisplayAlert($"Existe um cliente com o nome '{tabela.Rows[0]["cont_nome_fantasia"]}' cadastrado com o Código '{tabela.Rows[0]["cont_codigo"]}'. \n\nATENÇÃO: Não é permitido cadastrar clientes com o mesmo código de identificação.", "OK");

                        return false;
                    }
                }
            }
            

            if (CampoCnpj != null)
            {
                if (CampoCnpj.Valor != string.Empty)
                {
                    if (CampoCnpj.Valor != null)
                    {
                        using (Data dados2 = new Data())
                        {
                            dados2.Sql = "SELECT * FROM conta WHERE cont_cnpj_cpf=@cont_cnpj_cpf AND cont_tipo='CLIENTE' AND excluido=0";
                            if (this.Operacao == FormOperacao.Editar)
                            {
                                dados2.Sql += " AND cont_id != @cont_id";
                                dados2.AddParameter("@cont_id", this.RegistroId);
                            }
                            dados2.AddParameter("@cont_cnpj_cpf", CampoCnpj.Valor.ToString());
                            var tabela = await dados2.GetDataTable();
                            if (tabela.Rows.Count > 0)
                            {
                                await DisplayAlert($"Existe um cliente com o nome '{tabela.Rows[0]["cont_nome_fantasia"]}' cadastrado com o CPNJ '{tabela.Rows[0]["cont_cnpj_cpf"]}'.", "OK");

                                return false;
                            }
                        }
                    }
                }
            }
            

            return true;
        }

        /// <summary>
        /// The new record is linked to the current user only when that user is a salesperson
        /// limited to assigned clients.
        /// </summary>
        protected override async Task SalvarDados(Data dados, int idRegistro)
        {
            bool souVendedor = await Vendedor.SouVendedor();
            if (souVendedor)
            {
                souVendedor = await Vendedor.VejoApenasClientesAtribuidos();
            }
            if (souVendedor)
            {
                await Vendedor.AssociaClienteVendedor(idRegistro, dados);
            }

        }



    }
}
