/*
 * Shows the products linked to one showcase as cards, using the grid page base for the listing,
 * deletion and the empty-list messages. The toolbar plus button collects the ids of products
 * already in the showcase and opens the Produtos page with them. Tapping a card offers to remove
 * the link or share a product URL built from VitrineUrl. ManipularConsulta supplies the listing
 * query, filtered by VitrineId.
 */
using Plugin.Media.Abstractions;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.Dados;
using DraroVio.Dados.SQLite;
using DraroVio.UI;
using IxlaVo.YSPages;
using System.Data.Common;
using OblaTra.Common;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VitrineProdutos : SVGridPage
    {
        public int VitrineId { get; set; }
        public string VitrineUrl { get; set; }
        public bool IsFirstOpen { get; set; } = true;
        /// <summary>
        /// Comma-separated ids of products already in the showcase, rebuilt on each plus click;
        /// rows 5 and 9 give "5,9".
        /// </summary>
        public string IdsProdutosVitrine = string.Empty;

        public VitrineProdutos(int vitrineId=0, string vitrineUrl="") : base(87)
        {
            InitializeComponent();
            MostrarBotaoNovo = false;
            VitrineId = vitrineId;
            VitrineUrl = vitrineUrl;
            Titulo.FontSize = 16;

            ModoExibicao = GridPageModoExibicao.CardFlow;
            MsgExcluidoOverride = "Produto excluído da vitrine com sucesso!";
            MensagemNenhumRegistroTitulo = "Nenhum produto foi adicinado na Vitrine ainda.";
            MensagemNenhumRegistroSubTitulo = "Clique no (+) para adicionar um produto.";
            ToolbarItem fotoItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 0,
                IconImageSource = FontAwesome.Get("\uF067",Color.White)
            };
            // The plus item opens the product picker for this showcase.
            fotoItem.Clicked += AddProdutoVitrine_Clicked;
            ToolbarItems.Add(fotoItem);

        }

        private async void AddProdutoVitrine_Clicked(object sender, EventArgs e)
        {
            //pegar produto vitrine existente
            using (Data dados = new Data())
            {
                // GROUP BY returns each product id once, even if several live link rows point to
                // it.
                dados.Sql = "select vipr_prod_id from vitrine_produto where excluido = 0 and vipr_vitr_id=@vitr_id group by vipr_prod_id";
                dados.AddParameter("vitr_id", VitrineId);
                var dt = await dados.GetDataTable();
                // Cleared first so ids from an earlier click do not pile up.
                IdsProdutosVitrine = string.Empty;
                foreach (DataRow row in dt.AsEnumerable())
                {
                    IdsProdutosVitrine += row["vipr_prod_id"].ToString() + ",";
                }
                // Drops the trailing comma; with no rows the string stays empty and Substring is
                // skipped, since length minus one would be negative there.
                if (!String.IsNullOrEmpty(IdsProdutosVitrine))
                {
                    IdsProdutosVitrine = IdsProdutosVitrine.Substring(0, IdsProdutosVitrine.Length - 1);
                }
            }
            // The page passes itself along with the showcase id and the id list.
            Produtos frm = new Produtos(this,VitrineId, IdsProdutosVitrine);
            await Navigation.PushAsync(frm, true);


        }
        protected override void OnDisappearing()
        {

            base.OnDisappearing();
            IsFirstOpen = false;

        }
        protected async override Task OnPostAppearing()
        {
            // Appends the filtered record count in parentheses, so three cards give the original
            // title followed by "(3)".
            Titulo.Text = $"{tituloOriginal}({DataSourceFiltrado.Count()})";
        }

        public async override Task MostrarFormPage(YsDataRow linha = null)
        {


            // A null row does nothing, so no new-record form opens from here.
            if (linha != null)
            {
                String acao = await base.DisplayActionSheet("O que deseja fazer?", "Cancelar", null,
                    "Remover produto da Vitrine",
                    "Compartilhar produto da Vitrine");

                // Cancel or dismissing the sheet matches no case and nothing happens.
                switch (acao)
                {
                    case "Remover produto da Vitrine":
                        {
                            if (await DisplayAlert("Produto Vitrine", "Tem certeza que deseja excluir o produto da vitrine?", "Sim", "Não"))
                            {
                                // Deletes by vipr_id, the showcase-product link, not by the
                                // product id.
                                await base.ExcluirRegistro(Convert.ToInt32(linha["vipr_id"]));

                            }
                        }
                        break;

                    case "Compartilhar produto da Vitrine":
                        {
                            // The path segment is the link id vipr_id, so link 12 yields
                            // VitrineUrl followed by "/produto/12".
                            String url = $"{VitrineUrl}/produto/{linha["vipr_id"]}";
                            await Share.RequestAsync(new ShareTextRequest
                            {
                                Title = "Compartilhando Produto",
                                Text = $"Conheça e compre nossos produtos através da nossa SV.Vitrine: {url} \n" +
                                       $"Não precisa baixar App ou fazer cadastro."
                            });
                        }
                        break;
                }


            }




        }

        public override void ManipularConsulta(Data dados)
        {
            // One row per product, with all its photo URLs joined by commas; the doubled braces
            // leave a literal {0} placeholder in the SQL text.
            dados.Sql = $@"SELECT vipr_preco,vipr_id,vipr_prod_id,vipr_vitr_id,GROUP_CONCAT(prfo_url,',') as prfo_url, prod_descricao, IFNULL(vipr_descricao,'') as prod_detalhes1
                        FROM vitrine_produto
                        LEFT JOIN produto ON (prod_id=vipr_prod_id)
                        LEFT JOIN produto_foto ON (prfo_prod_id=prod_id)
                        WHERE vitrine_produto.excluido=0 AND vipr_vitr_id=@vitr_id AND produto.excluido=0 {{0}}
                        GROUP BY prod_id";

            dados.AddParameter("@vitr_id", VitrineId);
            // Wraps the query to add an unselected flag and the display mode as its integer value
            // in text.
            dados.Sql = $"SELECT 'false' " +
                        $"AS selecionado, '{(int)ModoExibicao}' AS modo_exibicao, * FROM ({dados.Sql})";
        }
    }
}
