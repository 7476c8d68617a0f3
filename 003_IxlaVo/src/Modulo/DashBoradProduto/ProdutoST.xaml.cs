/*
 * Lists the ST rows of one product in a grid page. The constructor stores the product id and turns
 * off the new button and item selection, and ManipularConsulta builds the SQL and binds that id.
 */
using IxlaVo.YSPages;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.Dados;
using DraroVio.Dados.SQLite;

namespace IxlaVo.Modulo.DashBoradProduto
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProdutoST : SVGridPage
    {
        int Prod_id { get; set; }
        public ProdutoST(int prod_id) : base(65)
        {
            Prod_id = prod_id;
            base.MostrarBotaoNovo = false;
            base.SelecionarItens = false;
            InitializeComponent();
            base.MensagemNenhumRegistroTitulo = "Nenhuma ST para esse produto.";
            base.MensagemNenhumRegistroSubTitulo = "";
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            base.Title = $"ST do Produto";
        }

        public override void ManipularConsulta(Data dados)
        {
            // Keeps only active ('AT') products that are not deleted and whose account is not
            // deleted. The label is built in SQL, so a value of 12 becomes "ST: 12%".
            string subSql = @"SELECT  pst.prst_uf , ('ST: '||pst.prst_valor||'%' ) as  prst_valor, pst.prst_prod_id
                            FROM produto_st as pst
                            INNER JOIN  produto AS p ON(p.prod_id = pst.prst_prod_id)
                            INNER JOIN conta AS inner_conta ON(inner_conta.excluido= 0 AND cont_id = p.prod_cont_id)
                            WHERE p.excluido = 0
                            AND inner_conta.excluido = 0
                            AND prod_status = 'AT' 
                            AND p.prod_id = @prod_id";

            // Wraps the subquery so each row also carries a constant 'false' selecionado and the
            // current display mode as an integer.
            string sql = "SELECT 'false' "
                        + string.Format("AS selecionado, '{0}' AS modo_exibicao, * FROM ({1})", (int)ModoExibicao, subSql);

            dados.Sql = sql;
            // Fills the @prod_id placeholder used inside subSql.
            dados.AddParameter("@prod_id", Prod_id);
        }

        /// <summary>
        /// The body is empty, so this page opens no form.
        /// </summary>
        public override async Task MostrarFormPage(YsDataRow linha = null)
        {
        }
    }
}
