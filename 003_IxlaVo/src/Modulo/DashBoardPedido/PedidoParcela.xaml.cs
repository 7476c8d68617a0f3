/*
 * Lists the instalments of one order from pedido_parcelas. The constructor stores the order id and
 * sets up the grid page, and ManipularConsulta then builds the SQL and binds that id as @pedi_id.
 * MostrarFormPage returns at once without showing any form.
 */
using DraroVio.Dados;
using DraroVio.Dados.SQLite;
using IxlaVo.YSPages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace IxlaVo.Modulo.DashBoardPedido
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PedidoParcela : SVGridPage
    {
        public int Pedi_id { get; set; }

        public PedidoParcela(int pedi_id) : base(38)
        {
            Pedi_id = pedi_id;
            InitializeComponent();

            MostrarBotaoNovo = false;

            SelecionarItens = false;
            
            MensagemNenhumRegistroTitulo = "Nenhuma parcela para o pedido selecionado.";
            MensagemNenhumRegistroSubTitulo = string.Empty;
        }

        public override void ManipularConsulta(Data dados)
        {
            // Amounts always show two decimals with a comma, so 150.5 becomes '150,50', and dates
            // print as day/month/year. When pepa_valor_recebido is null, the received column shows
            // '---'. Unlike the item query, these rows are not filtered by an excluido flag.
            string consulta = @"SELECT 
                        p.pepa_pedi_id,
                        ('Previsto: ' || REPLACE(printf(""%.2f"", p.pepa_valor), '.', ',') ||' (' || strftime('%d/%m/%Y',p.pepa_data) || ')') as pepa_previsto, 
                        (CASE WHEN p.pepa_valor_recebido is not null THEN 'Recebido: ' || REPLACE(printf(""%.2f"", p.pepa_valor_recebido), '.', ',') || ' (' || strftime('%d/%m/%Y',p.pepa_data_recebimento) || ')' ELSE '---' END) as pepa_recebido,
                        ('Documento: ' || p.pepa_tipo_documento || ' n.º ' || p.pepa_numero_documento) as pepa_documento,
                        p.pepa_status, p.pepa_id 
                        FROM pedido_parcelas AS p 
                        WHERE p.pepa_pedi_id = @pedi_id";

            // Wraps the query so that each row also carries a constant 'false' selecionado column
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
