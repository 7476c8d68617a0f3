/*
 * Shows a popup with a subject and a message, and adds a labelled order or quote number row only
 * when an id is given.
 */
using Rg.Plugins.Popup.Pages;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CRMdetalhePopup : PopupPage
    {
        public CRMdetalhePopup(string msg, string assunto, string pedido_id = null)
        {
            InitializeComponent();

            assuntoTime.Text = assunto;
            mensagemTime.Text = msg;

            // Both id fields start hidden, so they stay hidden whenever pedido_id is null or
            // empty.
            PedidoTimeTitulo.IsVisible = false;
            PedidoTime.IsVisible = false;

            // The label reads "Orçamento" if the message contains that word, otherwise "Pedido";
            // msg must not be null here.
            PedidoTimeTitulo.Text = msg.Contains("Orçamento") ? "Orçamento" : "Pedido";

            if (!string.IsNullOrEmpty(pedido_id))
            {
                PedidoTimeTitulo.IsVisible = true;
                PedidoTime.IsVisible = true;
                PedidoTime.Text = pedido_id;
            }
        }
    }
}
