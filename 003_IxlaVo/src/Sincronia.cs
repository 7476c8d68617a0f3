/*
 * Runs the account synchronization screen. When it appears it starts either a first full sync
 * using the entered credentials or an incremental sync, chosen by TipoSincronia, and moves a
 * progress bar according to the status label's text. Both sync paths retry once after a
 * lost-connection message, and on other failures they show an alert and pop the page. Both end in
 * sincroniaSucesso, which plays the success animation and pushes MasterPage. Callers must set
 * TipoSincronia, and for the first sync also Schema, Email and Senha, before the page appears.
 */
namespace IxlaVo
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Threading.Tasks;
	using Acr.UserDialogs;
	using Xamarin.Essentials;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using DraroVio;
	using DraroVio.AccessControl;
	using DraroVio.Dados.SQLite;
	using DraroVio.Logs;
	using DraroVio.UI;
	using DraroVio.UI.Extensions;
	using DraroVio.UI.Form;
	using OblaTra.Common;
	using Application = Xamarin.Forms.Application;

	[global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class Sincronia : YsPage
	{
		public Sincronia()
		{
			this.InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
			this.lblStatusGrande.FontSize = 30.0;
			// Both labels share one handler. lblStatus is also passed into the sync calls, so any
			// text set on it there reaches this handler too.
			this.lblStatus.PropertyChanged += this.LblStatus_PropertyChanged;
			this.lblStatusGrande.PropertyChanged += this.LblStatus_PropertyChanged;
		}

		public string Schema { get; set; }

		public string Email { get; set; }

		public string Senha { get; set; }

		public TipoSincronia TipoSincronia { get; set; }

		/// <summary>
		/// Maps exact status strings to progress targets and durations, and any other text leaves
		/// the bar alone. For example, "Buscando seus dados." with a period animates to 0.88 over
		/// 35 seconds, while the same text without a period goes to 0.5 over 3 seconds. The last
		/// check reads lblStatusGrande, so the bar hides once sincroniaSucesso sets "Pronto 😉".
		/// </summary>
		private async void LblStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (this.lblStatus.Text == "Iniciando" || this.lblStatus.Text == "Autenticando")
			{
				await this.progressBar.ProgressTo(0.2, 2000U, Easing.Linear);
			}
			if (this.lblStatus.Text == "Buscando seus dados")
			{
				await this.progressBar.ProgressTo(0.5, 3000U, Easing.Linear);
			}
			if (this.lblStatus.Text == "Buscando seus dados.")
			{
				await this.progressBar.ProgressTo(0.88, 35000U, Easing.Linear);
			}
			if (this.lblStatus.Text == "Instalando seus dados.")
			{
				await this.progressBar.ProgressTo(1.0, 700U, Easing.Linear);
			}
			if (this.lblStatus.Text == "Buscando suas imagens.")
			{
				await this.progressBar.ProgressTo(1.0, 10U, Easing.Linear);
			}
			if (this.lblStatusGrande.Text == "Pronto 😉")
			{
				this.progressBar.IsVisible = false;
			}
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
			this.actMain.Loop = true;
			this.actMain.Play();
			// With Nenhum or any other value no sync starts, and the page only plays its
			// animation.
			if (this.TipoSincronia == TipoSincronia.PrimeiraSincronia)
			{
				await this.progressBar.FadeTo(1.0, 250U, null);
				await this.primeiraSicronia();
			}
			else if (this.TipoSincronia == TipoSincronia.SincroniaParcial)
			{
				await this.sincroniaParcial();
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Because the type is reset here, coming back to this page does not start another sync
			// unless the caller sets the type again.
			this.TipoSincronia = TipoSincronia.Nenhum;
		}

		/// <summary>
		/// Returns true after an incremental sync, or a "Not Modified" response, reaches the
		/// success screen. Returns false on every path that shows an alert and pops the page or
		/// opens the password popup.
		/// </summary>
		private async Task<bool> sincroniaParcial()
		{
			this.lblStatusGrande.Text = "Sincronizando";
			this.lblStatus.Text = "Iniciando";
			this.lblStatus.IsVisible = true;
			// Counts lost-connection errors. The first one makes the loop retry, and the second
			// one (attempts == 2) gives up.
			int attempts = 0;
			while (true)
			{
				try
				{
					await global::OblaTra.Client.Mobile.Sync.IncrementalSync(Reg.AuthInfo, Reg.CaminhoXSD, Reg.DiretorioSincronia, Reg.DiretorioCacheImagens, Reg.Sistema, this.lblStatus, false, null);
					this.VerificaDataVencimento();
					break;
				}
				catch (YsHttpClientBadRequestException e)
				{
					await this.DisplayAlert(AppInfo.Name, e.Message, "Tentar Novamente");
					await base.Navigation.PopAsync();
					return false;
				}
				catch (Exception ex)
				{
					if (ex.Message == "Token expirado.")
					{
						// The popup's handler re-authenticates and calls this method again, so
						// this call returns false and leaves the page open.
						await base.DisplayAlert("Sua sessão expirou, por favor digite sua senha para prosseguirmos.", "OK");
						this.Validar = new global::IxlaVo.Modulo.SenhaAuthPopUp(Reg.AuthInfo);
						this.Validar.OnValidateClicked += this.Validar_OnValidateClicked;
						await global::Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(this.Validar, true);
						return false;
					}
					if (ex.Message == "A conexão de rede foi perdida.")
					{
						attempts++;
						if (attempts > 1)
						{
							SystemLog.Write(ex);
							await this.DisplayAlert(AppInfo.Name, "A conexão de rede foi perdida. Tente manter seu aplicativo aberto durante a sincronia.", "Tentar Novamente");
							await base.Navigation.PopAsync();
							return false;
						}
						continue;
					}
					// A message containing "Not Modified" counts as success: it reaches the break
					// and continues to cache clearing like a normal completion.
					if (!ex.Message.Contains("Not Modified"))
					{
						SystemLog.Write(ex);
						await this.DisplayAlert(AppInfo.Name, "Ocorreu um erro geral. Por favor, entre em contato com nossa equipe e avise sobre o ocorrido.", "Tentar Novamente");
						await base.Navigation.PopAsync();
						return false;
					}
					break;
				}
			}
			// Reached only when the loop exits by success or "Not Modified".
			User.ClearCache();
			Formularios.ClearCache(0);
			await this.sincroniaSucesso(true);
			return true;
		}

		/// <summary>
		/// Raised by SenhaAuthPopUp with the entered password. It re-authenticates with the stored
		/// email and schema, closes the popup and reruns sincroniaParcial. On a bad request the
		/// popup stays open with the message so the user can try again. Any other error closes both
		/// the popup and this page.
		/// </summary>
		private async void Validar_OnValidateClicked(object sender, string senha)
		{
			try
			{
				using (UserDialogs.Instance.Loading("Aguarde...", null, null, true, null))
				{
					// Yields to the UI thread before the authentication call starts.
					await Task.Delay(10);
					Reg.AuthInfo = await global::OblaTra.Client.Auth.Authenticate(Reg.AuthInfo.UserEmail, senha, Reg.Sistema, Reg.AuthInfo.Schema, true, new DateTime?(DateTime.Now.AddMonths(6)));
					await global::Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
				}
				await this.sincroniaParcial();
			}
			catch (YsHttpClientBadRequestException ex)
			{
				await this.DisplayAlert(AppInfo.Name, ex.Message, "Tentar Novamente");
			}
			catch (Exception ex2)
			{
				SystemLog.Write(ex2);
				await this.DisplayAlert(AppInfo.Name, "Ocorreu um erro geral. Por favor, entre em contato com nossa equipe e avise sobre o ocorrido.", "Tentar Novamente");
				await global::Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
				await base.Navigation.PopAsync();
			}
		}

		/// <summary>
		/// Returns true when the success screen is reached, either after FullSync or by resuming an
		/// old session. It returns false when the user cancels, the account is refused, FullSync
		/// fails or an error is shown.
		/// </summary>
		private async Task<bool> primeiraSicronia()
		{
			Reg.Logado = false;
			// The hash is stored before authentication, so it is set even if authentication then
			// fails.
			global::IxlaVo.Classes.MovelReg.senhaUsuario = global::OblaTra.Client.Mobile.Utilities.ToSHA512Hash(this.Senha);
			this.lblStatusGrande.Text = "Preparando sua Conta";
			this.lblStatus.Text = "Autenticando";
			int attempts = 0;
			while (true)
			{
				try
				{
					Reg.AuthInfo = await global::OblaTra.Client.Auth.Authenticate(this.Email, this.Senha, Reg.Sistema, this.Schema, true, new DateTime?(DateTime.Now.AddMonths(6)));
					// This UserId is refused: the auth info is discarded and the page closes.
					if (Reg.AuthInfo.UserId == 666666666)
					{
						await base.DisplayAlert("Não é possível entrar com esse usuário.", "Ok");
						Reg.AuthInfo = null;
						await base.Navigation.PopAsync();
						return false;
					}
					this.VerificaDataVencimento();
					// Unsynced data is counted only if the per-customer, per-user database file
					// exists, so flag ends true only when the file exists and its count is
					// positive.
					bool flag = System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + string.Format("/{0}_{1}/db.db3", UserSession.CustomerID, UserSession.UserID));
					if (flag)
					{
						flag = (await global::IxlaVo.Classes.Sincronia.CheckUnsyncedData() > 0);
					}
					if (flag)
					{
						// "Retomar Acesso" skips FullSync and goes straight to the success screen
						// with the existing local data. "Novo Acesso" asks for confirmation and
						// then falls through to FullSync, which the dialog warns will erase
						// unsynced local data.
						bool flag2 = await base.DisplayAlert("Acessar", "Um acesso antigo com dados não sincronizados foi encontrado. \n\nDeseja retomá-lo ou fazer um novo acesso?", "Retomar Acesso", "Novo Acesso");
						if (flag2)
						{
							this.lblStatus.Text = "Retomando acesso";
							await this.progressBar.ProgressTo(1.0, 2500U, Easing.Linear);
							await this.sincroniaSucesso(false);
							return true;
						}
						flag2 = await base.DisplayAlert("Novo Acesso", "Um novo acesso irá apagar dados ainda não sincronizados que estão salvos apenas no seu dispositivo.", "Prosseguir", "Cancelar");
						if (!flag2)
						{
							Reg.AuthInfo = null;
							await base.Navigation.PopAsync();
							return false;
						}
					}
					this.lblStatus.Text = "Buscando seus dados";
					// If FullSync returns false, the page pops without an alert.
					if (await global::OblaTra.Client.Mobile.Sync.FullSync(Reg.AuthInfo, Reg.CaminhoArquivoSincroniaTotal, Reg.CaminhoXSD, Reg.DiretorioCacheImagens, Reg.DiretorioUsuario, this.lblStatus))
					{
						using (Data dados = new Data())
						{
							dados.Sql = "SELECT clie_caminho_logo_relatorio FROM public.cliente WHERE clie_id=@clie_id";
							dados.AddParameter("@clie_id", UserSession.CustomerID);
							string s = await dados.GetString();
							global::IxlaVo.Classes.LogoGerenciar logo = new global::IxlaVo.Classes.LogoGerenciar();
							// Falls back to the default logo when the customer has no logo path or
							// its download returns false. The fallback's own result is not
							// checked.
							if (string.IsNullOrEmpty(s) || !await logo.BaixarLogo(s))
							{
								await logo.BaixarLogo(global::IxlaVo.Classes.LogoGerenciar.UrlLogoPadrao);
							}
						}
						await this.sincroniaSucesso(false);
						return true;
					}
					await base.Navigation.PopAsync();
					return false;
				}
				catch (YsHttpClientBadRequestException e)
				{
					await this.DisplayAlert(AppInfo.Name, e.Message, "Tentar Novamente");
					await base.Navigation.PopAsync();
					return false;
				}
				catch (Exception ex)
				{
					// Only the lost-connection message is retried. The retry repeats the whole
					// authentication and sync from the start.
					if (ex.Message != "A conexão de rede foi perdida.")
					{
						SystemLog.Write(ex);
						await this.DisplayAlert(AppInfo.Name, "Ocorreu um erro geral. Por favor, entre em contato com nossa equipe e avise sobre o ocorrido.", "Tentar Novamente");
						await base.Navigation.PopAsync();
						return false;
					}
					attempts++;
					if (attempts > 1)
					{
						SystemLog.Write(ex);
						await this.DisplayAlert(AppInfo.Name, "A conexão de rede foi perdida. Tente manter seu aplicativo aberto durante a sincronia.", "Tentar Novamente");
						await base.Navigation.PopAsync();
						return false;
					}
				}
			}
		}

		/// <summary>
		/// parcial is true only when called from the incremental path. It adds a short delay and
		/// decides between sending the email and setting Reg.Logado.
		/// </summary>
		private async Task sincroniaSucesso(bool parcial)
		{
			this.lblStatusGrande.Text = "Pronto 😉";
			this.actMain.IsVisible = false;
			this.lblStatus.IsVisible = false;
			this.lotMain.IsVisible = true;
			this.lotMain.Loop = false;
			this.lotMain.Play();
			Vibration.Vibrate(1000.0);
			if (parcial)
			{
				await Task.Delay(10);
			}
			await this.ColorTo((Color)Application.Current.Resources["CorPrimaria"], (Color)Application.Current.Resources["Success"], delegate(Color c)
			{
				this.layMain.BackgroundColor = c;
			}, 1000U, null);
			// After an incremental sync with notification on and an address set, the notice email
			// is sent. Reg.Logado is set only in the else branch, so it is left unchanged when the
			// email is sent.
			if (parcial && global::IxlaVo.Classes.MovelReg.notificacaoSincronia && !string.IsNullOrEmpty(global::IxlaVo.Classes.MovelReg.emailSincronia))
			{
				global::IxlaVo.Classes.SendEmail sendEmail = new global::IxlaVo.Classes.SendEmail();
				sendEmail.SendingEmail("Aviso de Sincronia", "Sincronizado em: " + DateTime.Now.ToString(), global::IxlaVo.Classes.MovelReg.emailSincronia);
			}
			else
			{
				Reg.Logado = true;
			}
			await base.Navigation.PushAsync(new MasterPage());
		}

		/// <summary>
		/// Replaces the stored expiration date when it is earlier than a fixed cutoff. A null date
		/// compares as false, so nothing happens. If the status query returns an "erro" key, it
		/// shows a welcome toast, makes MasterPage the main page and returns without updating.
		/// </summary>
		private void VerificaDataVencimento()
		{
			DateTime? expirationDate = Reg.AuthInfo.ExpirationDate;
			DateTime t = new DateTime(2005, 1, 1);
			if (expirationDate < t)
			{
				Dictionary<string, string> dictionary = global::DraroVio.Utilities.ConsultarStatusDoCliente();
				if (dictionary.ContainsKey("erro"))
				{
					YsToast.Toast("Bem-vindo " + UserSession.UserName, 3, ToastPosition.Top);
					Application.Current.MainPage = new MasterPage();
					return;
				}
				// Reads, updates and reassigns Reg.AuthInfo so the setter receives the new date
				// parsed from "proximoVencimento".
				AuthInfo authInfo = Reg.AuthInfo;
				authInfo.ExpirationDate = new DateTime?(Convert.ToDateTime(dictionary["proximoVencimento"]));
				Reg.AuthInfo = authInfo;
			}
		}

		/// <summary>
		/// Returning true consumes the hardware back button, so the user cannot leave this page
		/// that way during a sync.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			return true;
		}

		/// <summary>
		/// Holds the password popup opened on token expiry. A new one is created, and its handler
		/// attached, each time that happens.
		/// </summary>
		private global::IxlaVo.Modulo.SenhaAuthPopUp Validar;
	}
}
