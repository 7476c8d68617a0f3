/*
 * Lists the orders that contain a single product in a grid page. The constructor stores the
 * product id and sets the page text. ManipularConsulta builds the query around that id and, for a
 * seller, adds a client filter before binding its parameters. After the page appears,
 * OnPostAppearing adds the count of filtered rows to the title.
 */
using System;
using IxlaVo.YSPages;
using System.Threading.Tasks;
using DraroVio.Dados;
using DraroVio.Dados.SQLite;
using System.Linq;
using IxlaVo.Classes;
using DraroVio.AccessControl;
using Xamarin.Forms.Xaml;

namespace IxlaVo.Modulo.DashBoradProduto
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProdutoPedido : SVGridPage
    {
        public int Prod_id { get; set; }

        public ProdutoPedido(int prod_id) : base(66)
        {
            InitializeComponent();
            this.Prod_id = prod_id;
            this.MostrarBotaoNovo = false;
            this.MensagemNenhumRegistroTitulo = "Nenhum pedido com esse produto ainda.";
            this.MensagemNenhumRegistroSubTitulo = "";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs after the base OnAppearing on every appearance, so selection is switched off
            // each time.
            this.SelecionarItens = false;
        }

        protected override async Task OnPostAppearing()
        {
            // Shows the original title with the filtered row count, so three rows give "<original
            // title> (3)".
            Titulo.Text = $"{this.tituloOriginal} ({this.DataSourceFiltrado.Count()})";
        }

        public async override void ManipularConsulta(Data dados)
        {
            // The doubled braces leave a literal {0} in the string, and the code below replaces it
            // with a filter or with nothing. Rows exclude orders whose excluido is 1 or 2, draft
            // orders, deleted items and orders with no client. A grade line with quantity above
            // zero replaces the item quantity, and an item can appear once per such line. Prices
            // print with two decimals and a comma, so 12.5 becomes "12,50". The total is price
            // times that quantity. Rows are sorted newest first.
            string sql = $"SELECT 'false' AS selecionado, '0' AS modo_exibicao, * FROM (SELECT * FROM (SELECT DISTINCT\n" +
                        $"                        pro.prod_id,\n" +
                        $"                        pro.prod_descricao,\n" +
                        $"                        pedi_tipo,\n" +
                        $"                        c.cont_nome_fantasia as 'cont_nome_filtro',\n" +
                        $"                        ('Indústria: ' || f.cont_nome_fantasia) AS 'forn_nome',\n" +
                        $"                        ('Nº ' ||pedi_id||' - ' || c.cont_nome_fantasia) AS 'clie_nome',\n" +
                        $"                        pedi_data_cadastro as pedi_data_cadastro_order,\n" +
                        $"                        ('Emissão: ' || strftime('%d/%m/%Y ' , pedi_data_cadastro)) AS 'pedi_data_cadastro',\n" +
                        $"                        ('Qtde: ' || IFNULL(pixg.pixg_qtde, pi.peit_qtde) || IFNULL(' - '||pixg.pixg_valor, '') || IFNULL(' - '||pi.peit_cor, '')) AS prod_qtde,\n" +
                        $"                        CASE WHEN pro.prod_id is null THEN null ELSE('Valor da Venda: R$ ' || (REPLACE(printf('%.2f', pi.peit_preco),'.', ','))) END AS prod_preco,\n" +
                        $"                        CASE WHEN pro.prod_id is null THEN null ELSE('Valor Total: R$ ' || (REPLACE(printf('%.2f', (pi.peit_preco*(IFNULL(pixg.pixg_qtde, pi.peit_qtde)))),'.', ','))) END as valor_total,\n" +
                        $"                        CASE WHEN pro.prod_id is null THEN null ELSE COALESCE(pest_cor, '#FFFFFF') END AS 'pest_cor',\n" +
                        $"                        pedi_id\n" +
                        $"                        FROM pedido\n" +
                        $"                        INNER JOIN pedido_item AS pi ON(pi.peit_pedi_id = pedi_id)\n" +
                        $"                        LEFT JOIN pedido_status ON(pedi_pest_id = pest_id)\n" +
                        $"                        LEFT JOIN pedido_item_x_grade pixg ON (pi.peit_id=pixg_peit_id AND pixg_qtde > 0)\n" +
                        $"                        INNER JOIN produto AS pro ON(pi.peit_prod_id = pro.prod_id)\n" +
                        $"                        INNER JOIN conta AS c ON(c.cont_id= pedi_cont_id)\n" +
                        $"                        INNER JOIN conta AS f ON(f.cont_id= pedi_forn_id)\n" +
                        $"                        WHERE pedido.excluido NOT IN (1,2) AND pedido.pedi_rascunho=FALSE AND pi.excluido = 0 AND pedido.pedi_cont_id is not null AND pro.prod_id=@prod_id {{0}} \n" +
                        $"                        ORDER BY date(pedi_data_cadastro_order) DESC) as p WHERE p.prod_id is not null)";

            // Set only when the added filter uses @cola_id, so that parameter is bound only when
            // the SQL contains it.
            bool usaColaborador = false;

            // Only sellers get a client filter; for everyone else the placeholder is removed.
            if (await Vendedor.SouVendedor())
            {
                bool apenasClientesAtribuidos = await Vendedor.VejoApenasClientesAtribuidos();
                bool apenasClientesDaRegiao = await Vendedor.VejoApenasClientesDaRegiao();

                if (apenasClientesAtribuidos || apenasClientesDaRegiao)
                {
                    // When both flags are true, the assigned-clients filter wins, because the
                    // region branch is an else.
                    if (apenasClientesAtribuidos)
                    {
                        sql = sql.Replace("{0}", " AND c.cont_id IN(SELECT cxpr_cont_id FROM cliente_x_preposto WHERE cxpr_cola_id =@cola_id)");
                    }
                    else if (apenasClientesDaRegiao)
                    {
                        sql = sql.Replace("{0}", " AND c.cont_zona_id IN (SELECT pxzo_zona_id FROM preposto_x_zona WHERE pxzo_cola_id=@cola_id)");
                    }
                    usaColaborador = true;
                }
                else
                {
                    // If neither flag is set, the allowed ids are concatenated directly into the
                    // IN list rather than bound as a parameter.
                    string ids = await global::DraroVio.AccessControl.User.GetIdsAllowed(26, 2);
                    sql = sql.Replace("{0}", " AND c.ys_cola_id IN (" + ids + ")");
                }
            }
            else
                sql = sql.Replace("{0}", "");

            // The SQL is set first and its parameters are added afterwards.
            dados.Sql = sql;

            dados.AddParameter("@prod_id", this.Prod_id);

            if (usaColaborador)
                dados.AddParameter("@cola_id", UserSession.UserID);
        }

        /// <summary>
        /// The empty body means this override does nothing and does not call the base version.
        /// </summary>
        public async override Task MostrarFormPage(YsDataRow linha = null)
        {
        }
    }
}
