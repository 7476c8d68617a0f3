/*
 * Popup that changes the status of one order, or of a quote when the orcamento flag is set. The
 * constructor adds a status combo box to the layout. On appearing, the combo is filled from the
 * pedido_status table, filtered by type, and preselected with the order's current status id.
 * Confirming saves the chosen status through Pedido.Atualizar and closes the popup. Each
 * disappearance reloads the dashboard panel that was passed in.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using IxlaVo.Classes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.UI;
using DraroVio.UI.Form;
using DraroVio.UI.SyncFusion;


namespace IxlaVo.Modulo.DashBoardPedido
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PedidoStatus : Rg.Plugins.Popup.Pages.PopupPage
	{
		int Idpedido { get; set; }
		public YsSFAutoComplete cbb;
		private Classes.Pedido Pedido { get; set; }
		Classes.PedidoStatus pedidoStatus { get; set; } = new Classes.PedidoStatus();
		DashBoardPainel page;
		bool Orcamento;
		public PedidoStatus(int pedido, DashBoardPainel page, bool orcamento = false)
		{
			Idpedido = pedido;
			InitializeComponent();

			Orcamento = orcamento;
			this.page = page;

			cbb = new YsSFAutoComplete(YsSFAutoComplete.Tipo.ComboBox);
			cbb.Rotulo = "Status";
			layMain.Children.Add(cbb);

			if (Orcamento) {
				Titulo.Text = "Alterar Status do Orçamento";
			}
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// Orders also match status rows whose type is null, while quotes match only rows typed
			// 'orcamento'.
			string where = "(pest_tipo='pedido' OR pest_tipo is null)";
			if (Orcamento) {
				where = "pest_tipo='orcamento'";
			}
			cbb.DataSource = await DataSourceUtil.ObterDataSource("SQL=SELECT pest_id, pest_nome FROM pedido_status WHERE " + where + " AND excluido=0", false, "[NENHUM]");
			cbb.ItemDisplayBinding = "Descricao";

			// A returned id of 0 is treated as no current status, so the combo stays unselected.
			int pest_id = await pedidoStatus.SelecionaStatusIdPedido(Idpedido);
			if (pest_id != 0) {
				cbb.ItemSelecionado = new CampoComboBoxItem() { Descricao = string.Empty, Id = pest_id };
			}
		}

		protected override async void OnDisappearing()
		{
			base.OnDisappearing();

			await page.Recarrega();
		}

		private async void RalviLor_Clicked(object sender, EventArgs e)
		{
			using (UserDialogs.Instance.Loading("Aguarde..."))
			{
				await Task.Delay(30);
				Pedido = new Classes.Pedido();
				CampoComboBoxItem item = (CampoComboBoxItem)cbb.SelectedItem;
				if (item != null)
				{
					// An item flagged Default clears the status by storing null rather than its
					// id.
					Pedido.Pedi_pest_id = item.Default ? new int?() : Convert.ToInt32(item.Id);
					Pedido.Pedi_id = Idpedido;
					if (await Pedido.Atualizar(Pedido))
					{
						YsToast.Toast("Status alterado com sucesso!", 5, ToastPosition.Top);
						await PopupNavigation.Instance.PopAsync(true);
					}
					else
					{
						await DisplayAlert(AppInfo.Name, "Houve um erro ao alterar o status do pedido.", "OK");
					}
				}
				else
					await DisplayAlert(AppInfo.Name, "Selecione um status!", "OK");
			}
		}

		/// <summary>
		/// Closes without saving, but OnDisappearing still reloads the dashboard.
		/// </summary>
		private async void RalviLor_Clicked_1(object sender, EventArgs e)
		{
			await PopupNavigation.Instance.PopAsync(true);
		}
	}
}
