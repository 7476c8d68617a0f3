/*
 * Lists, in a grid page, the salespeople linked to one client. The constructor stores the client
 * id and turns off the new button, delete button and item selection. ManipularConsulta then puts
 * the SQL and its parameter into the Data object. MostrarFormPage finishes without opening any
 * form.
 */
using System;
using System.Threading.Tasks;
using IxlaVo.YSPages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxlaVo.Modulo;
using DraroVio.Dados;
using DraroVio.Dados.SQLite;
using DraroVio;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VendedoresCliente : SVGridPage
    {
        // ----------------------------------------------------------------------------
        public int IdRegistro { get; set; }

        // ----------------------------------------------------------------------------
        public VendedoresCliente(int id) : base(NomeEmpresaVariavel.VENDEDOR)
        {
            // ManipularConsulta binds this id to @cont_id.
            IdRegistro = id;
            InitializeComponent();

            this.MostrarBotaoNovo = false;
            this.BtnExcluir.IsVisible = false;
            this.MensagemNenhumRegistroTitulo = "O cliente selecionado não possui nenhum vendedor associado.";
            this.MensagemNenhumRegistroSubTitulo = "";
            this.SelecionarItens = false;
        }
        // ----------------------------------------------------------------------------
        public override void ManipularConsulta(Data dados)
        {
            // Keeps only links and collaborators whose excluido flag is 0 in both tables.
            var consultaSql =
                   @"SELECT cola_nome, cola_email, cola_telefone FROM colaborador
                        INNER JOIN cliente_x_preposto ON (cola_id = cxpr_cola_id)
                        WHERE cxpr_cont_id=@cont_id AND cliente_x_preposto.excluido = 0 AND colaborador.excluido = 0";

            // Puts two constant columns in front of the inner columns: selecionado as 'false', and
            // modo_exibicao as the integer value of ModoExibicao in text, so a mode worth 1 gives
            // '1'.
            var consulta = "SELECT 'false' " +
                    $"AS selecionado, '{(int)ModoExibicao}' AS modo_exibicao, * FROM ({consultaSql})";

            dados.Sql = consulta;
            // The client id is passed as a parameter, not written into the SQL text.
            dados.AddParameter("@cont_id", this.IdRegistro);
        }
        // ----------------------------------------------------------------------------
        public override async Task MostrarFormPage(YsDataRow linha = null)
        {
            await Task.CompletedTask;
        }
    }
}
