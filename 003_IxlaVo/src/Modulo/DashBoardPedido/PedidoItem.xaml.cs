/*
 * Lists the items of one order. The constructor stores the order id and sets up the grid page, and
 * ManipularConsulta then builds the SQL and binds that id as @pedi_id. MostrarFormPage returns at
 * once without showing any form.
 */
using DraroVio.Dados;
using DraroVio.Dados.SQLite;
using IxlaVo.YSPages;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxlaVo.Modulo.DashBoardPedido
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PedidoItem : SVGridPage
    {
        public int Pedi_id { get; set; }

        public PedidoItem(int pedi_id) : base(37)
        {
            Pedi_id = pedi_id;
            InitializeComponent();

            MostrarBotaoNovo = false;

            SelecionarItens = false;

            MensagemNenhumRegistroTitulo = "Nenhum item nesse pedido.";
            MensagemNenhumRegistroSubTitulo = "";
        }

        public override void ManipularConsulta(Data dados)
        {
            // Only rows with excluido=0 are listed. The price uses the account's
            // cont_casas_decimais: for example, 2 and a price of 12.5 give '%.2f', then '12.50',
            // then 'R$ 12,50'. The aliases reuse column names, so prod_codigo holds the code and
            // quantity text and peit_qtde holds the ST and IPI text.
            string consulta = "SELECT pi.peit_pedi_id , po.prod_descricao  ,('Código: ' || po.prod_codigo || '    Quantidade: ' || pi.peit_qtde) AS prod_codigo ,('R$ ' || REPLACE(printf('%.'||f.cont_casas_decimais||'f',pi.peit_preco_real),'.', ',')) as peit_preco_real ,('IPI: ' ||  pi.peit_ipi ) as peit_ipi, pi.peit_st ,( pi.peit_preco_real) AS prod_preco,('ST: ' || pi.peit_st || '    IPI: ' || pi.peit_ipi) AS peit_qtde  FROM pedido as p INNER JOIN pedido_item AS pi ON(pi.peit_pedi_id= p.pedi_id)INNER JOIN produto AS po ON(pi.peit_prod_id= po.prod_id) INNER JOIN conta AS f ON (f.cont_id = po.prod_cont_id) WHERE pi.excluido=0 AND p.pedi_id = @pedi_id";

            // Wraps the query so that every row also carries a constant 'false' selecionado column
            // and the current ModoExibicao as an integer.
            string consultaSelecionar = "SELECT 'false' " +
                $"AS selecionado, '{(int)ModoExibicao}' AS modo_exibicao, * FROM ({consulta})";
            
            dados.Sql = consultaSelecionar;

            dados.AddParameter("@pedi_id", Pedi_id);
        }

        public override async Task MostrarFormPage(YsDataRow linha = null)
        {
            return;
        }
    }
}
