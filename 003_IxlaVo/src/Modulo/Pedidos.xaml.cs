/*
 * Shows the order list, builds the per-order menu and opens the order screens. Each grid cell is
 * styled from its row: a cancelled row gets an icon and a blocked row gets grey text. Tapping a
 * row calls MostrarFormPage, which checks permissions, offers Detalhar, Editar or Visualizar, and
 * then opens a tabbed dashboard, an edit form or a simplified view. Calling it with no row opens
 * an empty PedidoForm. A footer is created on the first appearance and refilled from the filtered
 * data each time the page appears.
 */
using Rg.Plugins.Popup.Extensions;
using IxlaVo.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.AccessControl;
using DraroVio.Dados;
using DraroVio.Dados.SQLite;
using DraroVio.UI;
using DraroVio.UI.Dashboard;
using DraroVio.UI.Form;
using OblaTra.Client;
using Acr.UserDialogs;
using DraroVio.UI.GridViewColumns;
using Newtonsoft.Json;
using IxlaVo.Modulo.DashBoardPedido;
using IxlaVo.YSPages;

namespace IxlaVo.Modulo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Pedidos : SVGridPage
	{
		/// <summary>
		/// Stays null until OnPostAppearing first runs, so any code that reads it before the page
		/// has appeared gets null.
		/// </summary>
		public PedidoOrcamentoRodape Rodape { get; set; }

		/// <summary>
		/// Makes sure the footer is built and added to LayoutInferior only once, even though the
		/// page can appear many times.
		/// </summary>
		private bool FirstOpen = true;
		/// <summary>
		/// JSON of the single panel summary built in the Detalhar branch, which is passed to
		/// DashboradPedido.
		/// </summary>
		private string painel;
		/// <summary>
		/// Holds the blocked flag of the row last opened in MostrarFormPage, and the Editar branch
		/// reads it.
		/// </summary>
		private bool isBloqueado;

		public bool todasvendas = false;

		/// <summary>
		/// Full result of the Detalhar dashboard query, which DashboradPedido receives together
		/// with the serialized panel.
		/// </summary>
		private System.Data.DataTable dataTable;

		public Pedidos() : base(79)
		{
			InitializeComponent();

			MostrarBotaoNovo = false;
			SelecionarItens = false;
			MensagemNenhumRegistroSubTitulo = "";
		}


		/// <summary>
		/// Both branches set explicit values, clearing the icon and resetting the text to black, so
		/// a cell shown for a cancelled or blocked row does not keep that look when it shows a
		/// normal row. A row without these columns is left unchanged.
		/// </summary>
		public override async Task AoPopularColuna(YsDataRow linha, ColunaBaseView coluna)
		{
			//Abaixo estamos alterando no caso do bloqueio do pedido
			if (linha != null)
			{
				if (linha.ContainsKey("pedi_cancelado"))
				{
					if (Convert.ToBoolean(linha["pedi_cancelado"]))
					{
						if (coluna is ColunaSimples col)
						{
							col.Icone.Source = FontAwesome.Get("\uF05E", Color.Black, 15);
						}
					}
					else if (coluna != null)
					{
						if (coluna is ColunaSimples col)
							col.Icone.Source = null;
					}
				}

				if (linha.ContainsKey("pedi_bloqueado"))
				{
					if (Convert.ToBoolean(linha["pedi_bloqueado"]))
					{
						if (coluna != null)
						{
							if (coluna is ColunaSimples col)
							{
								col.Label1.TextColor = Color.FromHex("#AAAAAA");
								col.Label2.TextColor = Color.FromHex("#AAAAAA");
								col.Label3.TextColor = Color.FromHex("#AAAAAA");
								col.Label4.TextColor = Color.FromHex("#AAAAAA");
								col.Label5.TextColor = Color.FromHex("#AAAAAA");
							}
						}
					}
					else if (coluna != null)
					{
						if (coluna is ColunaSimples col)
						{
							col.Label1.TextColor = Color.Black;
							col.Label2.TextColor = Color.Black;
							col.Label3.TextColor = Color.Black;
							col.Label4.TextColor = Color.Black;
							col.Label5.TextColor = Color.Black;
						}
					}
				}
			}
		}

		/// <summary>
		/// The footer is refilled on every appearance, so returning from a form shows values for
		/// the current DataSourceFiltrado.
		/// </summary>
		protected override async Task OnPostAppearing()
		{
			if (FirstOpen)
			{
				Rodape = new PedidoOrcamentoRodape();
				Rodape.Pagina = this;
				LayoutInferior.Children.Add(Rodape);
				FirstOpen = false;
			}
			Rodape.PopularValor(DataSourceFiltrado);
		}

		/// <summary>
		/// Chamado quando o form for ser aberto
		/// </summary>
		/// <param name="linha">Parâmetro com os dados do registro, para quando estiver alterando</param>
		/// <returns></returns>
		public override async Task MostrarFormPage(YsDataRow linha = null)
		{
			// With a row, this builds a menu based on the user's permissions. With no row, it goes
			// straight to an empty order form.
			Acr.UserDialogs.IProgressDialog dialog;
			if (linha != null)
			{
				//Aqui define se o usuário tem restrição para a edição do registro
				bool podeEditar = true;

				Boolean permitir = await User.CheckPermission(this.ModuleId, 3);

				var (permitirRestrict1, todosrestrict1) = await User.CheckPermissionRestrict(this.ModuleId, 5);

				if (permitirRestrict1 && todosrestrict1)
				{
					using (Data dados = new Data())
					{
						dados.Sql = "select ys_cola_id from pedido where pedi_id=@pedi_id";
						dados.AddParameter("@pedi_id", linha["pedi_id"]);

						if (UserSession.UserID == await dados.GetInteger())
						{

						}
					}
				}

				// The outcome of this check replaces the earlier permission result. If it is not
				// granted, Editar is hidden. If it is granted and its second flag is true, only
				// the user whose id matches the order's ys_cola_id may edit.
				var (permitirRestrict2, todosrestrict2) = await User.CheckPermissionRestrict(this.ModuleId, 4);

				permitir = permitirRestrict2;

				if (!permitir)
				{
					podeEditar = false;
				}
				// Example: session user 12 opening an order whose ys_cola_id is 30 gets podeEditar
				// false, so the menu shows only Detalhar and Visualizar.
				if (permitir && todosrestrict2)
				{
					//usado quando tipo da permissão é apenas alterar
					using (Data dados = new Data())
					{
						dados.Sql = "select ys_cola_id from pedido where pedi_id=@pedi_id";
						dados.AddParameter("@pedi_id", linha["pedi_id"]);

						if (UserSession.UserID != await dados.GetInteger())
						{
							podeEditar = false;
						}
					}
				}

				isBloqueado = Convert.ToBoolean(linha["pedi_bloqueado"]);

				// Buttons are filled in order, with count pointing at the next free slot. With
				// edit rights the array is Detalhar, Editar, Visualizar, and the remaining slots
				// stay null.
				string[] buttons = new string[7];

				buttons[0] = "Detalhar";

				//Adiciona a opção de editar apenas se tiver permissão
				int count = 1;

				if (podeEditar)
				{
					buttons[count] = "Editar";
					count++;
				}

				buttons[count] = "Visualizar";
				count++;

				// Choosing Cancelar matches no case, so nothing is opened.
				string action = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, buttons);

				switch (action)
				{
					case "Detalhar":
						{
							// Disposing at the end of the using block closes the loading dialog.
							// The short delay lets the dialog draw before the database work
							// starts.
							using (dialog = UserDialogs.Instance.Loading("Aguarde...", null, null, true))
							{
								await Task.Delay(10);

								using (Data dados = new Data())
								{
									dados.Sql = "SELECT * FROM mobile.dashboard_resumo\n\t                        INNER JOIN mobile.dashboard_grupo ON (dare_dagr_id=dagr_id)\n" +
										"                            INNER JOIN mobile.dashboard_painel ON (dagr_dapa_id=dapa_id)\n" +
										"                            INNER JOIN mobile.dashboard ON (dapa_dash_id=dash_id)\n" +
										"                            WHERE dash_id=@dash_id and dapa_id=7\n" +
										"                            ORDER BY dapa_ordem,dagr_ordem,dare_ordem";

									dados.AddParameter("@dash_id", 7);

									dataTable = await dados.GetDataTable();

									// The query already limits dapa_id to 7, so at most one group
									// comes out. Max just picks one value per column from that
									// group's rows. If the query returns no rows, the array is
									// empty and list[0] throws IndexOutOfRangeException.
									var list = dataTable
									   .AsEnumerable()
									   .GroupBy(l => l["dapa_id"])
									   .OrderBy(g => g.Max(x => Convert.ToInt32(x["dapa_id"])))
									   .Select(g => new
									   {
										   dapa_id = g.Max(x => Convert.ToInt32(x["dapa_id"])),
										   dapa_titulo = g.Max(x => x["dapa_titulo"].ToString()),
										   dapa_icone = g.Max(x => x["dapa_icone"].ToString()),
										   dapa_sql = g.Max(x => x["dapa_sql"].ToString()),
										   dapa_sql_exclusao = g.Max(x => x["dapa_sql_exclusao"].ToString()),
										   dapa_campo_telefone = g.Max(x => x["dapa_campo_telefone"].ToString()),
										   dapa_campo_email = g.Max(x => x["dapa_campo_email"].ToString()),
										   dapa_campo_titulo = g.Max(x => x["dapa_campo_titulo"].ToString()),
										   dapa_campo_subtitulo = g.Max(x => x["dapa_campo_subtitulo"].ToString()),
										   dapa_principal = g.Max(x => Convert.ToBoolean(x["dapa_principal"]))
									   }).ToArray();


									painel = JsonConvert.SerializeObject(list[0]);
								}

								int idContatoInt = 0;

								// When cont_id is DBNull, ToString gives an empty string, so the
								// contact id stays 0.
								if (!string.IsNullOrEmpty(linha["cont_id"].ToString()))
								{
									idContatoInt = Convert.ToInt32(linha["cont_id"]);
									string pessoa = Convert.ToString(linha["cont_pessoa"]);
								}

								List<DashboardPage> DashboadList = new List<DashboardPage>();

								DashboradPedido pedidoDash = new DashboradPedido(painel, 0, dataTable, Convert.ToInt32(linha["pedi_id"]), idContatoInt, Convert.ToString(linha["cont_pessoa"]));
								// Lets the dashboard open a PedidoForm by pushing it onto this
								// page's navigation stack.
								pedidoDash.OnOpenForm += DashPedido_OnOpenForm;
								DashboardPage dashboardPagePedido = new DashboardPage();
								dashboardPagePedido.Pagina = pedidoDash;
								dashboardPagePedido.RegistroId = Convert.ToInt32(linha["pedi_id"]);
								dashboardPagePedido.Titulo = "Pedido";
								dashboardPagePedido.Icone = "ShoppingBag";
								DashboadList.Add(dashboardPagePedido);

								//aqui começa o detalhamento nas abas
								GruposPedidos dashboardAtendimento = new GruposPedidos(Convert.ToInt32(linha["pedi_id"]));
								DashboardPage dashboardPageAtendimento = new DashboardPage();
								dashboardPageAtendimento.Pagina = dashboardAtendimento;
								dashboardPageAtendimento.Titulo = "Informações";
								dashboardPageAtendimento.RegistroId = Convert.ToInt32(linha["pedi_id"]);
								dashboardPageAtendimento.Icone = "MoneyCheckAlt";
								DashboadList.Add(dashboardPageAtendimento);


								PedidoItem itemAtendimento = new PedidoItem(Convert.ToInt32(linha["pedi_id"]));
								DashboardPage dashboardPageItem = new DashboardPage();
								dashboardPageItem.Pagina = itemAtendimento;
								dashboardPageItem.Titulo = "Produtos";
								dashboardPageItem.RegistroId = Convert.ToInt32(linha["pedi_id"]);
								dashboardPageItem.Icone = "BoxHeart";
								DashboadList.Add(dashboardPageItem);

								PedidoParcela parcelas = new PedidoParcela(Convert.ToInt32(linha["pedi_id"]));
								DashboardPage dashboardPageParcela = new DashboardPage();
								dashboardPageParcela.Pagina = parcelas;
								dashboardPageParcela.Titulo = "Parcelas";
								dashboardPageParcela.RegistroId = Convert.ToInt32(linha["pedi_id"]);
								dashboardPageParcela.Icone = "Folders";
								DashboadList.Add(dashboardPageParcela);

								// The Anexos tab is added only when CheckPermission(124, 1)
								// passes. Otherwise the dashboard has four tabs.
								if (await User.CheckPermission(124, 1))
								{
									PedidoSVdrive anexosAtendimento = new PedidoSVdrive(Convert.ToInt32(linha["pedi_id"]));
									DashboardPage dashboardpageAnexos = new DashboardPage();
									dashboardpageAnexos.Pagina = anexosAtendimento;
									dashboardpageAnexos.Titulo = "Anexos";
									dashboardpageAnexos.RegistroId = Convert.ToInt32(linha["pedi_id"]);
									dashboardpageAnexos.Icone = "Cloud";
									DashboadList.Add(dashboardpageAnexos);
								}

								// Tabs appear in the order they were added to DashboadList. The
								// dashboard is shown modally.
								DashBoard dashboardPedido = new DashBoard(7, Convert.ToInt32(linha["pedi_id"]), DashboadList, this);

								await Navigation.PushModalAsync(dashboardPedido);
							}
						}
						break;
					case "Visualizar":
						{
							using (dialog = UserDialogs.Instance.Loading("Abrindo...", null, null, true))
							{
								await Task.Delay(15);

								// A DBNull id counts as 0, and 0 means the sale did not come from
								// the storefront.
								int pediVitrId = 0;
								if (linha["pedi_vitr_id"] != DBNull.Value)
								{
									pediVitrId = Convert.ToInt32(linha["pedi_vitr_id"]);
								}

								int pediViceId = 0;
								if (linha["pedi_vice_id"] != DBNull.Value)
								{
									pediViceId = Convert.ToInt32(linha["pedi_vice_id"]);
								}

								// Both ids must be non-zero. For example, vitr 5 with vice 0 shows
								// the toast instead of the view.
								if (pediVitrId != 0 && pediViceId != 0)
								{
									await Navigation.PushAsync(new Visualizacao.VisualizacaoSimplificada(Convert.ToInt32(linha["pedi_id"])));
								}
								else
								{
									UserDialogs.Instance.Toast("Só é possível visualizar uma venda da vitrine.", TimeSpan.FromSeconds(3));
								}
							}
						}
						break;
					case "Editar":
						using (dialog = UserDialogs.Instance.Loading("Aguarde...", null, null, true))
						{
							await Task.Delay(10);

							// The break leaves the switch, and the using block disposes the
							// loading dialog on the way out.
							if (isBloqueado)
							{
								UserDialogs.Instance.Toast("Pedido bloqueado para edição.", TimeSpan.FromSeconds(3));
								break;
							}

							else
							{
								int pediVitrId = 0;
								if (linha["pedi_vitr_id"] != DBNull.Value)
								{
									pediVitrId = Convert.ToInt32(linha["pedi_vitr_id"]);
								}
								int pediViceId = 0;
								if (linha["pedi_vice_id"] != DBNull.Value)
								{
									pediViceId = Convert.ToInt32(linha["pedi_vice_id"]);
								}

								// The form receives the storefront ids and is set to Update for
								// this pedi_id.
								PedidoForm pedidoForm = new PedidoForm(pediVitrId, pediViceId, false)
								{
									Operacao = FormOperacao.Update,
									RegistroId = Convert.ToInt32(linha["pedi_id"]),
									Titulo = "Venda (Alterando)",
									GridPage = this
								};

								// Popular is awaited before the push, so the form has its data
								// loaded while the loading dialog is still showing.
								await pedidoForm.Popular();

								await Navigation.PushAsync(pedidoForm);
							}
						}
						break;

				}
			}

			else
			{
				using (dialog = UserDialogs.Instance.Loading("Aguarde...", null, null, true))
				{
					await Task.Delay(10);

					// Zero storefront ids and no RegistroId start a brand-new order.
					PedidoForm pedidoForm = new PedidoForm(0, 0, false);
					pedidoForm.Title = "Novo Pedido";
					pedidoForm.GridPage = this;
					await Navigation.PushAsync(pedidoForm, true);
				}
			}

		}

		public override void ManipularConsulta(Data dados)
		{
			dados.AddParameter("@clie_id", UserSession.CustomerID);
		}

		/// <summary>
		/// Pushes the form raised by the dashboard onto this page's navigation stack.
		/// </summary>
		private async void DashPedido_OnOpenForm(object sender, PedidoForm e)
		{
			await Navigation.PushAsync(e);
		}

		/// <summary>
		/// An id of 0 from DuplicarPedidoAsync counts as failure. On success the grid is reloaded
		/// with Popular(true) so the copy appears. As an async void method, callers cannot await it
		/// or catch its exceptions.
		/// </summary>
		private async void DuplicarOPedido(YsDataRow dados)
		{
			int idPedidoCopia = 0;

			using (Acr.UserDialogs.UserDialogs.Instance.Loading("Aguarde...", null, null, true))
			{
				await Task.Delay(10);

				idPedidoCopia = await PedidoUtil.DuplicarPedidoAsync(Convert.ToInt32(dados["pedi_id"]), false);

			}
			if (idPedidoCopia != 0)
			{
				await Popular(true);

				UserDialogs.Instance.Toast("Pedido duplicado com sucesso.", TimeSpan.FromSeconds(3));
			}
			else
			{
				UserDialogs.Instance.Toast("Falha ao duplicar o pedido.", TimeSpan.FromSeconds(3));
			}

		}

		/// <summary>
		/// Sets pedi_bloqueado to TRUE. After a reload, AoPopularColuna greys the row and the
		/// Editar branch refuses it.
		/// </summary>
		private async void BloquearPedido(int id)
		{
			using (Data dados = new Data())
			{
				dados.Sql = "UPDATE pedido SET pedi_bloqueado=TRUE WHERE pedi_id=@pedi_id";
				dados.AddParameter("@pedi_id", id);

				await dados.ExecuteQuery();
			}
		}

		/// <summary>
		/// Sets pedi_status_envio to 'S' for the order. As async void, the caller gets control back
		/// before the update finishes.
		/// </summary>
		private async void MarcarEnviado(int id)
		{
			using (Data dados = new Data())
			{
				dados.Sql = "UPDATE pedido SET pedi_status_envio='S' WHERE pedi_id=@pedi_id";
				dados.AddParameter("@pedi_id", id);

				await dados.ExecuteQuery();
			}
		}
	}
}
