/*
 * Client form that finds its fields by column name and reacts to the person-type combo. PF or PJ
 * relabels the document field, shows or hides the legal-name field, and trims the document to 11
 * or 14 digits. On the first appearance it fills the combo with the PF/PJ options.
 * ManipularSqlSalvar adds extra columns to the save SQL. ValidacoesEspeciais rejects a client code
 * or document already used by another client.
 */
using IxlaVo.YSPages;
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using DraroVio.UI.Form;
using DraroVio.UI.SyncFusion;
using OblaTra.Client.Mobile;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClienteForm : SVFormPage
    {
        public CampoTextoSimples CampoFantasia { get; set; }
        public CampoTextoSimples CampoRazao { get; set; }
        public CampoComboBox CampoTipo { get; set; }
        CampoCnpjCpf CampoCpf = null;
        CampoTextoSimples CampoCodigo = null;
        public string PessoaTipo { get; set; }
        /// <summary>
        /// OnAppearing runs each time the page comes back to the top, so this flag limits the combo
        /// setup to the first time.
        /// </summary>
        public bool FirstOpen { get; private set; } = true;

        public ClienteForm() : base(12)
        {
            InitializeComponent();

            // Fields are looked up by column name after InitializeComponent; each explicit cast
            // throws InvalidCastException if the field found is of another type.
            CampoFantasia = (CampoTextoSimples)BuscaCampo("cont_nome_fantasia");
            CampoRazao = (CampoTextoSimples)BuscaCampo("cont_razao_social");
            CampoTipo = (CampoComboBox)BuscaCampo("cont_pessoa");
            CampoCodigo = (CampoTextoSimples)BuscaCampo("cont_codigo");
            CampoCpf = (CampoCnpjCpf)BuscaCampo("cont_cnpj_cpf");

            if (CampoCpf != null)
            {
                // Every edit to the document entry re-runs the digit trimming below.
                CampoCpf.txt.entry.TextChanged += Entry_TextChanged;
            }

            if (CampoTipo != null)
            {
                CampoTipo.OnComboChanged += (sender, e) =>
                {
                    // The selected code is kept in PessoaTipo, which ManipularSqlSalvar reads when
                    // saving.
                    PessoaTipo = e;

                    // Any value other than "PF", including "PJ", takes the CNPJ branch and shows
                    // the legal-name field.
                    if (e.Equals("PF"))
                    {
                        CampoCpf.txt.Rotulo = "CPF";

                        CampoFantasia.Label = "Nome";

                        if (CampoRazao != null)
                            CampoRazao.IsVisible = false;
                    }
                    else
                    {
                        CampoCpf.txt.Rotulo = "CNPJ";

                        CampoFantasia.Label = "Nome Fantasia";

                        if (CampoRazao != null)
                            CampoRazao.IsVisible = true;
                    }

                    // Trimming is re-run after a type change, so a 14-digit CNPJ left in the field
                    // is cut to 11 digits once PF is chosen.
                    Entry_TextChanged(null, null);
                };
            }
        }

        /// <summary>
        /// Strips "-", "." and "/" and writes the value back only when it is longer than the limit
        /// for the current type, 14 for PJ and 11 for PF; shorter values keep their punctuation.
        /// Example under PF: "123.456.789-0912" becomes "1234567890912", which has 13 characters
        /// and is cut to "12345678909".
        /// </summary>
        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (CampoCpf.Valor != null)
            {
                var Valor = CampoCpf.Valor.ToString();
                Valor = Valor.Replace("-", "").Replace(".", "").Replace("/", "");

                if (CampoTipo.Valor != null)
                {
                    if (CampoTipo.Valor.ToString() == "PJ")
                    {
                        if (Valor.Length > 14)
                        {
                            Valor = Valor.Substring(0, 14);
                            CampoCpf.Valor = Valor;
                            return;
                        }
                    }
                    else if (CampoTipo.Valor.ToString() == "PF")
                    {
                        if (Valor.Length > 11)
                        {
                            Valor = Valor.Substring(0, 11);
                            CampoCpf.Valor = Valor;
                            return;
                        }
                    }
                }
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (CampoTipo != null)
            {
                if (FirstOpen)
                {
                    // Each option pairs a display label with the PF/PJ code that the combo handler
                    // and the trimming compare against.
                    CampoTipo.cmb.DataSource = await DataSourceUtil.ObterDataSource(
                        "Pessoa Física|PF;Pessoa Jurídica|PJ", true, "[NENHUM]");

                    CampoTipo.cmb.ItemDisplayBinding = "Descricao";
                    // The first entry is preselected only for new records on Android.
                    if (Operacao == DraroVio.UI.Form.FormOperacao.New && Device.RuntimePlatform == "Android")
                    {
                        CampoTipo.cmb.SelectedIndex = 0;
                    }
                    FirstOpen = false;
                }
            }
        }

        protected override async Task ManipularSqlSalvar(DraroVio.Dados.SQLite.Data dados)
        {
            // For PF the legal-name column is added and bound to the same @cont_nome_fantasia
            // parameter, so both columns get the name. The "@" keeps the first Replace from also
            // matching the parameter list.
            if ("PF".Equals(this.PessoaTipo))
            {
                dados.Sql = dados.Sql.Replace(",cont_nome_fantasia", ",cont_nome_fantasia,cont_razao_social");
                dados.Sql = dados.Sql.Replace(",@cont_nome_fantasia", ",@cont_nome_fantasia,@cont_nome_fantasia");
            }            

            // cont_origem is added right after ys_cola_id in the column list and the value list,
            // always with the value "Vitrine APP". If the SQL has no ",ys_cola_id", the parameter
            // is still added but never referenced.
            dados.Sql = dados.Sql.Replace(",ys_cola_id", ",ys_cola_id,cont_origem");
            dados.Sql = dados.Sql.Replace(",@ys_cola_id", ",@ys_cola_id,@cont_origem");
            dados.AddParameter("@cont_origem", "Vitrine APP");
        }

        /// <summary>
        /// Returns false after showing an alert at the first duplicate it finds, checking the code
        /// first and then the document; returns true when neither check finds a match.
        /// </summary>
        protected override async Task<bool> ValidacoesEspeciais()
        {
            if (CampoCodigo != null && CampoCodigo.Valor != DBNull.Value)
            {
                var codigo = CampoCodigo.Valor.ToString();

                using (var dados = new Data())
                {
                    // Unlike the document query below, this one does not filter on excluido, so
                    // deleted clients also count as duplicates.
                    dados.Sql = "SELECT * FROM conta WHERE cont_codigo=@cont_codigo" +
                        " AND cont_tipo='CLIENTE'";

                    // When editing, the record being edited is excluded so that its own unchanged
                    // code does not count as a duplicate.
                    if (this.Operacao == DraroVio.UI.Form.FormOperacao.Edit)
                    {
                        dados.Sql += " AND cont_id != @cont_id";
                        dados.AddParameter("@cont_id", RegistroId);
                    }

                    dados.AddParameter("@cont_codigo", codigo);
                    DataTable dt = await dados.GetDataTable();

                    if (dt.Rows.Count > 0)
                    {
                        // Only the first matching row is reported.
                        var nome = dt.Rows[0]["cont_nome_fantasia"];
                        var codigoCadastrado = dt.Rows[0]["cont_codigo"];
                        await DisplayAlert($"Existe um cliente com o nome '{nome}'" +
                            $" cadastrado com o Código '{codigoCadastrado}'. \n\nATENÇÃO: " +
                            "Não é permitido cadastrar clientes com o mesmo código de " +
                            "identificação.", "OK");

                        return false;
                    }
                }
            }

            if (CampoCpf != null && CampoCpf.Valor != null && CampoCpf.Valor != string.Empty)
            {
                using (var dados = new Data())
                {

                    dados.Sql = "SELECT * FROM conta WHERE cont_cnpj_cpf=@cont_cnpj_cpf" +
                        " AND cont_tipo='CLIENTE' AND excluido=0";

                    if (this.Operacao == DraroVio.UI.Form.FormOperacao.Edit)
                    {
                        dados.Sql += " AND cont_id != @cont_id";
                        dados.AddParameter("@cont_id", RegistroId);
                    }

                    dados.AddParameter("@cont_cnpj_cpf", CampoCpf.Valor.ToString());
                    DataTable dt = await dados.GetDataTable();

                    if (dt.Rows.Count > 0)
                    {
                        var nome = dt.Rows[0]["cont_nome_fantasia"];
                        var cpfOuCnpj = dt.Rows[0]["cont_cnpj_cpf"];
                        await DisplayAlert($"Existe um cliente com o nome '{nome}'" +
                            $" cadastrado com o CPF '{cpfOuCnpj}'.", "OK");

                        return false;
                    }
                }
            }

            return true;
        }
    }
}
