/*
 * Models a cart line that reacts to quantity edits and to a removal action, plus the payment
 * record and the payment kinds of a sale. Setting Quantidade raises PropertyChanged and then asks
 * the linked VendaResumo to recompute its totals. The minus command at one unit first flags a
 * stored line as deleted in pedido_item and then removes it from Colecao.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;
using DraroVio.Dados.SQLite;
using IxlaVo.Modulo.Controles;

namespace IxlaVo.Classes
{
    /// <summary>
    /// One product line of the cart (VendaResumo). A change of Quantidade is announced (the cart
    /// saves it) and the cart's totals are shown again; "minus" at one unit takes the line out.
    /// </summary>
    public class VendaItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int IdPedidoItem { get; set; }
        public int IdProduto { get; set; }
        public string NomeProduto { get; set; }
        public decimal ValorUnitario { get; set; }
        public ObservableCollection<VendaItem> Colecao { get; set; }
        public VendaResumo Resumo { get; set; }

        private decimal quantidade;
        public decimal Quantidade
        {
            get => quantidade;
            set
            {
                // Skipping equal values avoids a redundant notification and a recompute of the
                // totals, for example when a binding writes back the same number.
                if (quantidade == value)
                    return;
                quantidade = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Quantidade)));
                Resumo?.RepopularTotais();
            }
        }

        /// <summary>
        /// Each read of the property builds a new Command. The increment goes through the setter,
        /// so it notifies and refreshes the totals like any other edit.
        /// </summary>
        public ICommand ComandoMais => new Command(() => Quantidade += 1);

        public ICommand ComandoMenos => new Command(async () =>
        {
            if (Quantidade > 1)
            {
                Quantidade -= 1;
                return;
            }
            // Only a line that is already stored (IdPedidoItem above zero) has a row to flag. A
            // new line is just dropped from the collection.
            if (IdPedidoItem > 0)
            {
                using (Data dados = new Data())
                {
                    dados.Sql = "UPDATE pedido_item SET excluido=1 WHERE peit_id=@peit_id";
                    dados.AddParameter("@peit_id", IdPedidoItem);
                    await dados.ExecuteQuery();
                }
            }
            Colecao?.Remove(this);
        });
    }

    /// <summary>One payment of the sale (pedido_parcelas).</summary>
    public class VendaParcela
    {
        public int IdPedidoParcela { get; set; }
        public TipoPagamento Tipo { get; set; }
        public decimal ValorPago { get; set; }
        public DateTime DataPagamento { get; set; }
        public string NumeroDocumento { get; set; }
        public string CvNumber { get; set; }
    }

    public enum TipoPagamento
    {
        Dinheiro = 0,
        CartaoCredito = 1,
        CartaoDebito = 2
    }
}
