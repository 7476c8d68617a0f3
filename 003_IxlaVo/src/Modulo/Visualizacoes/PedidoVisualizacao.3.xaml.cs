/*
 * Holds the state of the order view page and a label type for showing values. The constructor
 * records the document type, the order id and the settings flag, and builds a PedidoLayout for
 * that id. The other fields keep their defaults, with montar starting as true. MyLabel shows "---"
 * in place of a null or empty value, and its constructor centres black text, adding bold 20-point
 * text for headers.
 */
using System.Data;
using Acr.UserDialogs;
using Xamarin.Forms;
using IxlaVo.Classes;
using DraroVio.UI;

namespace IxlaVo.Modulo.Visualizacoes
{
    public partial class PedidoVisualizacao : YsPage
    {
        private int PediId;
        private string Tipo;
        private Cliente cliente;
        private Pedido pedidoTeste = new Pedido();
        private PedidoLayout Config;
        private PDF pdf;
        private DataTable _Table;
        private IProgressDialog dialogItem;
        private int coluna;
        private int qtdeGrade;
        private int _CasasDecimais;
        private int _IdFornecedor;
        private decimal _CotacaoDolar;
        private bool configuracoes;
        private bool montar = true;
        private bool TemSuframa;
        private bool CheckinClickedCompartilhar;
        private bool CheckinClickedGerarPDF;

        /// <summary>
        /// The view of an order or quote (tipo "Pedido" or "Orçamento"); configuracoes true skips
        /// loading its layout and building the item columns.
        /// </summary>
        public PedidoVisualizacao(string tipo, int pediId, bool configuracoes)
        {
            InitializeComponent();
            Tipo = tipo;
            PediId = pediId;
            this.configuracoes = configuracoes;
            // Built with the same id stored in PediId, so the layout and the order refer to the
            // same record.
            Config = new PedidoLayout(pediId);
        }
    }

    public class MyLabel : Label
    {

        public string Valor{
            set
            {
                // Valor reads back Text, so after setting null or "" it returns "---", not the
                // value that was given.
                if (string.IsNullOrEmpty(value))
                {
                    Text = "---";
                    return;
                }

                Text = value;
            }
            get
            {
                return Text;
            }
        }
        

        public MyLabel(bool head=false)
        {
            HorizontalOptions = LayoutOptions.Center;
            TextColor = Color.Black;

            // head only adds bold and size 20; the centring and colour set again here match the
            // defaults above.
            if (head)
            {
                HorizontalOptions = LayoutOptions.Center;
                FontAttributes = FontAttributes.Bold;
                FontSize = 20;
                TextColor = Color.Black;
            }
        }
    }
}
