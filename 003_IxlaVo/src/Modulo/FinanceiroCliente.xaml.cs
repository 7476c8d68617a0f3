/*
 * Lists a customer's open financial entries in the grid registered as 21, with "new", "delete" and
 * selection turned off. ManipularConsulta supplies the SQL and the customer parameter. After the
 * page appears, the footer sums the filtered rows.
 */
using IxlaVo.YSPages;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.Dados;
using DraroVio.Dados.SQLite;
using DraroVio.UI;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinanceiroCliente : SVGridPage
    {
        public int IdRegistro { get; set; }

        public FinanceiroClienteRodape Rodape;
        public FinanceiroCliente(int id) : base(21)
        {
            IdRegistro = id;

            InitializeComponent();

            MostrarBotaoNovo = false;
            BtnExcluir.IsVisible = false;
            MensagemNenhumRegistroTitulo = "Nenhum lançamento associado ao clientes.";
            MensagemNenhumRegistroSubTitulo = "";
            SelecionarItens = false;

            // The footer is added to the base page's lower layout and filled again on each
            // OnPostAppearing.
            Rodape = new FinanceiroClienteRodape();
            LayoutInferior.Children.Add(Rodape);
            
        }

        protected override async Task OnPostAppearing()
        {
            // Uses DataSourceFiltrado, so the footer totals match the rows currently visible after
            // filtering.
            Rodape.PopularValor(DataSourceFiltrado);
        }

        public override void ManipularConsulta(Data dados)
        {
            // An entry tied to an order installment counts only while that installment is neither
            // deleted nor received and its order is a live, final order of type 'Pedido'. Any
            // other entry counts only while it has no effected value and no effected date.
            var query = @"SELECT lanc_id, lanc_data_prevista, lanc_valor, lanc_tipo, lanc_clie_id, lanc_descricao, lanc_svpag_situacao, lanc_tipo_documento, lanc_svpag_order_reference , lanc_tipo 
                    FROM f_lancamento 
                    LEFT JOIN pedido_parcelas ON lanc_pepa_id = pepa_id
                    LEFT JOIN pedido ON (pepa_pedi_id=pedi_id)
                    WHERE (CASE WHEN lanc_pepa_id IS NOT NULL 
                    THEN pedido_parcelas.excluido=0 
                    AND pepa_valor_recebido IS NULL 
                    AND pepa_data_recebimento IS NULL 
                    AND pedido.excluido=0 
                    AND pedi_rascunho=FALSE 
                    AND pedi_orcamento=FALSE
                    AND pedi_tipo='Pedido' 
                    ELSE lanc_valor_efetivado IS NULL 
                    AND lanc_data_efetivado IS NULL END)
                    AND f_lancamento.excluido=0
                    AND lanc_clie_id=@cont_id";

            // Wraps the query so every row also carries an unselected flag and the current display
            // mode as its integer value, in columns the grid expects.
            var sql = $"SELECT 'false' " +
                    $"AS selecionado, '{(int)ModoExibicao}' AS modo_exibicao, * FROM ({query})";

            dados.Sql = sql;
            dados.AddParameter("@cont_id", IdRegistro);
        }

        public override async Task MostrarFormPage(YsDataRow linha = null)
        {
        }
    }
}
