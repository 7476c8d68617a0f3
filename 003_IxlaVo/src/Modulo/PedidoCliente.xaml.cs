/*
 * Lists a customer's orders in the grid registered as 11, with the base "new", "delete" and
 * selection turned off. AoPopularColuna styles each row: an icon for cancelled orders and grey
 * text for blocked ones. Tapping a row builds an action sheet from the user's permissions and then
 * views, edits, deletes or duplicates the order. ManipularConsulta adds the customer filter to the
 * base SQL.
 */
using IxlaVo.YSPages;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.UI;
using DraroVio.UI.GridViewColumns;
using System;
using System.Collections.Generic;
using System.Data;
using DraroVio.Dados;
using DraroVio.AccessControl;
using Acr.UserDialogs;
using DraroVio.Dados.SQLite;
using IxlaVo.Modulo.Visualizacoes;
using IxlaVo.Util;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PedidoCliente : SVGridPage
    {
        private string painel;
        private bool isBloqueado;
        public int IdCliente { get; set; }
        DataTable dataTable;
        public PedidoCliente(int id) : base(11)
        {
            IdCliente = id;

            InitializeComponent();

            MostrarBotaoNovo = false;
            BtnExcluir.IsVisible = false;
            MensagemNenhumRegistroTitulo = "O cliente selecionado não possui pedidos.";
            MensagemNenhumRegistroSubTitulo = "";
            SelecionarItens = false;
        }

        /// <summary>
        /// Both states are set explicitly for every row, to the icon or null and to grey or black.
        /// A view styled for an earlier row therefore carries nothing over. Columns that are not
        /// ColunaSimples are left alone.
        /// </summary>
        public override async Task AoPopularColuna(YsDataRow linha, ColunaBaseView coluna)
        {
            if (linha != null)
            {
                // A row without the column skips styling, but a row with it must hold a value that
                // Convert.ToBoolean accepts.
                if (linha.ContainsKey("pedi_cancelado"))
                {
                    if (Convert.ToBoolean(linha["pedi_cancelado"]))
                    {
                        if (coluna is ColunaSimples campo)
                        {
                            campo.Icone.Source = FontAwesome.Get("\uF05E", Color.Black, 15);
                        }
                    }
                    else
                    {
                        if (coluna is ColunaSimples campo)
                        {
                            campo.Icone.Source = null;
                        }
                    }
                }

                if (linha.ContainsKey("pedi_bloqueado"))
                {
                    if (Convert.ToBoolean(linha["pedi_bloqueado"]))
                    {
                        if (coluna is ColunaSimples campo)
                        {
                            campo.Label1.TextColor = Color.FromHex("#AAAAAA");
                            campo.Label2.TextColor = Color.FromHex("#AAAAAA");
                            campo.Label3.TextColor = Color.FromHex("#AAAAAA");
                            campo.Label4.TextColor = Color.FromHex("#AAAAAA");
                            campo.Label5.TextColor = Color.FromHex("#AAAAAA");
                        }

                    }
                    else
                    {
                        if (coluna is ColunaSimples campo)
                        {
                            campo.Label1.TextColor = Color.Black;
                            campo.Label2.TextColor = Color.Black;
                            campo.Label3.TextColor = Color.Black;
                            campo.Label4.TextColor = Color.Black;
                            campo.Label5.TextColor = Color.Black;
                        }
                    }
                }


            }
        }

        public override async Task MostrarFormPage(YsDataRow linha = null)
        {
            if (linha != null)
            {
                var podeExcluir = true;
                var podeEditar = true;

                // Duplicate, delete and edit are checked against permission codes 3, 5 and 4 of
                // the grid's module. Only the options that pass are offered.
                var podeDuplicar = await User.CheckPermission(ModuleId, 3);

                if (!await User.CheckPermission(ModuleId, 5))
                {
                    podeExcluir = false;
                }

                if (!await User.CheckPermission(ModuleId, 4))
                {
                    podeEditar = false;
                }

                // Read before the menu opens, so a row missing pedi_bloqueado fails here even if
                // the user picks "Visualizar".
                isBloqueado = Convert.ToBoolean(linha["pedi_bloqueado"]);
                var opcoes = new List<string>();
                if (podeDuplicar)
                    opcoes.Add("Duplicar");
                if (podeEditar)
                    opcoes.Add("Editar");
                // "Visualizar" is always offered. Picking "Cancelar" or dismissing the sheet
                // matches no branch below, so nothing happens.
                opcoes.Add("Visualizar");
                if (podeExcluir)
                    opcoes.Add("Excluir");
                var opcao = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, opcoes.ToArray());
                if (opcao == "Visualizar")
                {
                    using (UserDialogs.Instance.Loading("Abrindo..."))
                    {
                        // The short delay lets the loading dialog appear before the view page is
                        // built.
                        await Task.Delay(15);


                        var pedido = new PedidoVisualizacao("Pedido", Convert.ToInt32(linha["pedi_id"]),false);
                        await Navigation.PushAsync(pedido);
                    }
                }
                else if (opcao == "Editar")
                {
                    using (UserDialogs.Instance.Loading("Aguarde..."))
                    {
                        await Task.Delay(10);
                        // A blocked order shows a toast and returns. The return leaves the using
                        // block, so the loading dialog is disposed too.
                        if (isBloqueado)
                        {
                            UserDialogs.Instance.Toast("Pedido bloqueado para edição.", TimeSpan.FromSeconds(3));
                            return;
                        }
                        var pedido = new PedidoForm();

                        pedido.Operacao = DraroVio.UI.Form.FormOperacao.Editar;
                        pedido.RegistroId = Convert.ToInt32(linha["pedi_id"]);
                        // Gives the form a reference back to this grid, and Popular loads the
                        // order before the form is shown.
                        pedido.GridPage = this;
                        await pedido.Popular();
                        await Navigation.PushAsync(pedido);
                    }
                }
                else if (opcao == "Excluir")
                {
                    var confirma = await DisplayAlert("Pedido", "Tem certeza que deseja excluir o pedido?", "Sim", "Não");
                    if (confirma)
                        await ExcluirRegistro(Convert.ToInt32(linha["pedi_id"]));
                }
                else if (opcao == "Duplicar")
                {
                    // DuplicarOPedido is async void and is not awaited. The action sheet handler
                    // returns while the duplication is still running.
                    DuplicarOPedido(linha);
                }
            }
        }
        private async void DashPedido_OnOpenForm(object sender, PedidoForm e)
        {
            await Navigation.PushAsync(e);
        }

        /// <summary>
        /// Duplicates the order behind a loading dialog. Any returned id other than 0 counts as
        /// success, which reloads the grid and shows a toast; 0 counts as failure.
        /// </summary>
        private async void DuplicarOPedido(YsDataRow dados)
        {
            int idRetorno = 0;

            using (UserDialogs.Instance.Loading("Aguarde..."))
            {
                await Task.Delay(10);
                idRetorno = await PedidoUtil.DuplicarPedidoAsync(Convert.ToInt32(dados["pedi_id"]));
            }
            if (idRetorno != 0)
            {
                await Popular(true);
                UserDialogs.Instance.Toast("Pedido duplicado com sucesso.", TimeSpan.FromSeconds(3));
            }
            else
            {
                UserDialogs.Instance.Toast("Falha ao duplicar o pedido.", TimeSpan.FromSeconds(3));
            }
        }
        public override void ManipularConsulta(Data dados)
        {
            // The clause is placed before a new "{0}", so the placeholder stays in the SQL for any
            // later replacement.
            dados.Sql = dados.Sql.Replace("{0}", "AND pedido.pedi_cont_id=@pedi_cont_id {0}");
            dados.AddParameter("@pedi_cont_id", IdCliente);
            // @clie_id takes the session's CustomerID, not this page's customer.
            dados.AddParameter("@clie_id", UserSession.CustomerID);
        }
    }
}
