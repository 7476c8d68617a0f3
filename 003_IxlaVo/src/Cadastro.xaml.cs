/*
 * Registration screen that collects name, phone, e-mail, password and a plan, validates them,
 * posts them as JSON and opens a success page. The constructor adds the plan radio control and
 * chains each entry's Return key to the next field; Return on the password field submits. Validar
 * rewrites the entry texts before BtnCadastrar_Clicked reads them into the payload. Bad-request
 * messages from the server are shown directly, and any other error is logged and shown as a
 * generic alert.
 */
using System;
using System.Net.Mail;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using DraroVio.Logs;
using DraroVio.UI;
using DraroVio.UI.SyncFusion;
using OblaTra.Common;

namespace IxlaVo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Cadastro : YsPage
	{
		/// <summary>
		/// Plan selector built in code and added to layNomeTipo in the constructor; its selected
		/// Ide chooses the price list id sent on submit.
		/// </summary>
		YsSFRadioButton radio = new YsSFRadioButton(null);

		public Cadastro()
		{
			InitializeComponent();

			Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

			radio.Rotulo = "Escolha seu Plano";
			radio.DataSource = "Representante Comercial|0;Empresa|1";
			radio.IdSelecionado = "0";

			layNomeTipo.Children.Add(radio);

			txtNome.ReturnType = ReturnType.Next;
			txtNome.ReturnCommand = new Command(() => { txtFone.Focus(); });

			txtFone.ReturnType = ReturnType.Next;
			txtFone.ReturnCommand = new Command(() => { txtEmail.Focus(); });

			txtEmail.ReturnType = ReturnType.Next;
			txtEmail.ReturnCommand = new Command(() => { txtSenha.Focus(); });

			txtSenha.ReturnType = ReturnType.Send;
			// Null sender and args are passed because the handler uses neither.
			txtSenha.ReturnCommand = new Command(() => { BtnCadastrar_Clicked(null, null); });
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			//// Define um padding para a tela.
			var safeInsets = On<iOS>().SafeAreaInsets();
			// Recomputed on each appearance so the content clears the iOS safe-area insets.
			slACadastro.Padding = safeInsets;

			// Define o foco no primeiro controle.
			txtNome.Focus();
		}

		private async Task<bool> Validar()
		{
			// Remove espaços no início e final.
			txtEmail.Text = (txtEmail.Text != null) ? txtEmail.Text.Trim().ToLower() : "";
			txtNome.Text = (txtNome.Text != null) ? txtNome.Text.Trim().ToUpper() : "";
			txtFone.Text = (txtFone.Text != null) ? txtFone.Text.Trim() : "";
			txtSenha.Text = (txtSenha.Text != null) ? txtSenha.Text : "";

			// Nome
			if (string.IsNullOrEmpty(txtNome.Text))
			{
				await DisplayAlert(AppInfo.Name, "Preencha seu Nome.", "OK");
				txtNome.Focus();
				return false;
			}

			// Telefone
			if (string.IsNullOrEmpty(txtFone.Text))
			{
				await DisplayAlert(AppInfo.Name, "Preencha seu Telefone ou Celular.", "OK");
				txtFone.Focus();
				return false;
			}

			// E-mail
			if (string.IsNullOrEmpty(txtEmail.Text))
			{
				await DisplayAlert(AppInfo.Name, "Preencha seu e-mail.", "OK");
				txtEmail.Focus();
				return false;
			}
			try
			{
				// The constructor throws on a malformed address, and only whether it throws
				// matters here.
				var testEmail = new MailAddress(txtEmail.Text);
			}
			catch
			{
				await DisplayAlert(AppInfo.Name, "O e-mail informado é inválido.", "OK");
				txtEmail.Focus();
				return false;
			}

			// Senha
			if (string.IsNullOrEmpty(txtSenha.Text))
			{
				await DisplayAlert(AppInfo.Name, "Preencha sua senha.", "OK");
				txtSenha.Focus();
				return false;
			}
			if (!string.IsNullOrEmpty(txtSenha.Text))
			{
				// Only length is enforced: "abcdef" passes, while the five-character "abc12"
				// fails.
				if (txtSenha.Text.Length < 6)
				{
					await DisplayAlert(AppInfo.Name, "Sua senha deve ter no mínimo 6 caracteres com letras e números.", "OK");
					txtSenha.Focus();
					return false;
				}
			}

			return true;
		}

		private async void BtnCadastrar_Clicked(object sender, EventArgs e)
		{
			// Valida os campos.
			if (!await Validar()) return;

			// Montar o plano
			int ideListaPrecoPadrao = 703;
			// A selected Ide of "1" gives 603, and any other selection keeps 703.
			if (radio.ObtemSelecionado().Ide.ToString() == "1") ideListaPrecoPadrao = 603;

			var objeto = new
			{
				Nome = txtNome.Text,
				Fone = txtFone.Text,
				Email = txtEmail.Text,
				Senha = txtSenha.Text,
				IdeListaPrecoPadrao = ideListaPrecoPadrao
			};

			// Online (HTTPS)
			try
			{
				using (var client = new YsHttpClient("https://api.service.example"))
				{
					// The success page opens only if the post completes without throwing, so a
					// failure leaves the typed values on this screen.
					await client.PostAsJSonAsync("api/cadastro", objeto);

					CadastroSucesso page = new CadastroSucesso();
					page.Email = txtEmail.Text;
					page.Senha = txtSenha.Text;
					await Navigation.PushAsync(page);
				}
			}
			catch (YsHttpClientBadRequestException ex)
			{
				await DisplayAlert(AppInfo.Name, ex.Message, "Tentar Novamente");
			}
			catch (Exception ex)
			{
				SystemLog.Write(ex);
				await DisplayAlert(AppInfo.Name, "Ocorreu um erro geral. Por favor, entre em contato com nossa equipe e avise sobre o ocorrido.", "Tentar Novamente");
			}
		}

		private async void BtnVoltar_Clicked(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}
	}
}
