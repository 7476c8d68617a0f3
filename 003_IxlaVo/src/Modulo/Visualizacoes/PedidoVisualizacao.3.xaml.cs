using Xamarin.Forms;
using DraroVio.Persistencia.Pedido;
using Xamarin.Forms.Xaml;
using IxlaVo.Classes;
using IxlaVo.Modulo.Atualiza;
using DraroVio.UI;
using Syncfusion.Compression;
using IxlaVo.Modulo.Login;
using DraroVio.Testes;
using DraroVio.Excepections;
using IxlaVo.Util;
using IxlaVo.Classes.Vendas.Pedido.DtoToSend;
using DraroVio;
using IxlaVo.Mock;
using IxlaVo.Modulo.Vendas;
using OblaTra.Common;
using DraroVio.Persistencia.Clientes;
using IxlaVo.PopUp;
using System.Linq.Expressions;

namespace IxlaVo.Modulo.Visualizacoes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PedidoVisualizacao : YsPage
    {
    }

    public class MyLabel : Label
    {

        public string Valor{
            set
            {
                // Null and empty values both display as "---", so the getter never returns null or
                // empty after this setter runs; reading Valor back gives "---", not the original
                // value.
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
        

        /// <summary>
        /// Every label is centred with black text; head only adds bold and size 20 on top of those
        /// defaults.
        /// </summary>
        public MyLabel(bool head=false)
        {
            HorizontalOptions = LayoutOptions.Center;
            TextColor = Color.Black;

            if (head)
            {
                // Repeats the default alignment and colour, so removing these two lines leaves a
                // heading unchanged.
                HorizontalOptions = LayoutOptions.Center;
                FontAttributes = FontAttributes.Bold;
                FontSize = 20;
                TextColor = Color.Black;
            }
        }
    }
}
