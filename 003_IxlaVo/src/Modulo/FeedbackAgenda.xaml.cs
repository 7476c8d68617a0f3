/*
 * Shows one agenda appointment with its follow-up notes, lets the user add notes, and saves the
 * chosen status when the page goes away. The constructor stores the appointment and sizes the
 * title for the platform. OnAppearing fills the labels, the status combo box and the notes list on
 * the first appearance only. OnDisappearing writes the selected status to the agenda table. The
 * add button stores a note in agenda_followup, reloads the list through popularDados, and also
 * sends the note to the CRM when the appointment has a client.
 */
using Acr.UserDialogs;
using DLToolkit.Forms.Controls;
using Syncfusion.SfCarousel.XForms;
using IxlaVo.Classes;
using IxlaVo.Modulo;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using DraroVio;
using DraroVio.Dados;
using DraroVio.Dados.SQLite;
using DraroVio.UI;
using DraroVio.UI.Form;
using DraroVio.UI.SyncFusion;

namespace IxlaVo.Modulo
{
    public partial class FeedbackAgenda : ContentPage
    {
        public AgendaModel Appoitment { get; set; }
        /// <summary>
        /// OnAppearing runs each time the page becomes visible, so this flag limits loading to the
        /// first run and keeps a changed status selection from being reset.
        /// </summary>
        public bool FirstOpen { get; set; } = true;
        public FeedbackAgenda(AgendaModel appointment)
        {
            this.InitializeComponent();
            this.Appoitment = appointment;

            // Android gets a smaller title with no top margin; every other platform gets size 19
            // and a top margin of 10.
            if (Device.RuntimePlatform == "Android")
            {
                this.title.FontSize = 15;
                this.title.Margin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                this.title.FontSize = 19;
                this.title.Margin = new Thickness(0, 10, 0, 0);
            }

            this.title.Text = $"{Appoitment.Tipo} ({Appoitment.NomeDonoCompromisso})";
        }

        protected override async void OnAppearing()
        {
            if (FirstOpen)
            {
                await popularDados();

                // Each entry is a "label|id" pair separated by semicolons, so "Em aberto" is
                // stored as the id "Emaberto".
                combobox.DataSource = await DataSourceUtil.ObterDataSource("Em aberto|Emaberto;Concluído|Concluído;Cancelado|Cancelado;Pendente|Pendente;Atrasado|Atrasado", true, "[NENHUM]");
                combobox.ItemDisplayBinding = "Descricao";
                // The selection is built from the stored status; only "Emaberto" gets a different
                // label, and any other status is shown as it is stored.
                combobox.SelectedItem = new CampoComboBoxItem()
                {
                    Id = Appoitment.Status,
                    Descricao = Appoitment.Status == "Emaberto" ? "Em aberto" : Appoitment.Status
                };

                lblTituloCompromisso.Text = Appoitment.Titulo;

                // The pt-BR culture gives the weekday name in Portuguese.
                CultureInfo cultureInfoPT = new CultureInfo("pt-BR");
                string semana = cultureInfoPT.DateTimeFormat.GetDayName(Appoitment.From.DayOfWeek);

                // The end part shows only To's hour and minute, so an appointment that ends on a
                // later day still shows just the end time.
                lblQuandoCompromisso.Text = $"{semana}, {Appoitment.From.ToString("dd/MM/yyyy")} das {Appoitment.From.ToString("HH:mm")} até {Appoitment.To.ToString("HH:mm")}";
                lblDescCompromisso.Text = Appoitment.EventDesc;
                lblRepetirCompromisso.Text = Appoitment.Repete;
                // An empty or null contact or client name is shown as "---".
                if (String.IsNullOrEmpty(Appoitment.NomeContato))
                {
                    lblContatoCompromisso.Text = "---";
                }
                else
                {
                    lblContatoCompromisso.Text = Appoitment.NomeContato;
                }
                if (String.IsNullOrEmpty(Appoitment.NomeCliente))
                {
                    lblContaCompromisso.Text = "---";
                }
                else
                {
                    lblContaCompromisso.Text = Appoitment.NomeCliente;
                }

            }
            // This is cleared after every appearance, so later appearances skip the loading above.
            this.FirstOpen = false;
        }
        protected async override void OnDisappearing()
        {
            // Runs on every disappearance and writes the Id of the selected combo box item as
            // agen_status for this appointment's ID.
            using (Data dados = new Data())
            {
                CampoComboBoxItem item = (CampoComboBoxItem)this.combobox.SelectedItem;
                dados.Sql = "update agenda set agen_status=@agen_status where agen_id=@agen_id";
                dados.AddParameter("@agen_status", item.Id);
                dados.AddParameter("@agen_id", Appoitment.ID);
                await dados.ExecuteQuery();
            }
        }

        private async void btnAdicionarFeedback_Clicked(object sender, EventArgs e)
        {
            // Blank or whitespace-only text saves nothing and shows an alert instead.
            if (!string.IsNullOrWhiteSpace(txtFeedback.Text))
            {
                // The loading dialog stays open for the local insert and the list reload only; the
                // CRM call runs after it closes.
                using (UserDialogs.Instance.Loading("Aguarde"))
                {
                    await Task.Delay(10);
                    //inserir localmente
                    using (Data dados = new Data())
                    {
                        dados.Sql = "INSERT INTO agenda_followup (agfo_agen_id,agfo_texto,agfo_datahora) VALUES (@agfo_agen_id, @agfo_texto, @agfo_datahora);";
                        dados.AddParameter("@agfo_agen_id", Appoitment.ID);
                        dados.AddParameter("@agfo_texto", txtFeedback.Text);
                        // The note is stamped with the device's local time.
                        dados.AddParameter("@agfo_datahora", DateTime.Now);
                        await dados.ExecuteQuery();
                    }

                    // Reloads so the new note shows in the list.
                    await popularDados();
                }

                //inserir CRM
                if (Appoitment.ClienteId != 0 && Appoitment.ClienteId != null)
                {
                    CRM crm = new CRM();
                    crm.cli_id = Convert.ToInt32(Appoitment.ClienteId);
                    crm.time_agen_id = Appoitment.ID;
                    crm.time_mensagem = txtFeedback.Text;
                    await crm.InserirCRMFeedback();
                }

                // The box is cleared last because the CRM step above reads the same text.
                txtFeedback.Text = string.Empty;
            }
            else
            {
                await DisplayAlert(AppInfo.Name, "Digite algum feedback antes de salvar", "OK");
            }
        }

        private async void lstUltimosFeedbacks_FlowItemTapped(object sender, ItemTappedEventArgs e)
        {

        }

        /// <summary>
        /// Loads this appointment's notes that are not marked excluido=1. When there are rows, the
        /// frame grows to 450 and the list fades in. When there are none, the frame shrinks to 250
        /// and the empty-state layout fades in.
        /// </summary>
        private async Task popularDados()
        {
            using (Data dados = new Data())
            {
                dados.Sql = @"SELECT agfo_id,agfo_texto,agfo_datahora,agfo_agen_id
                            FROM agenda_followup
                            WHERE excluido!=1 AND agfo_agen_id=@agfo_agen_id";
                dados.AddParameter("@agfo_agen_id", Appoitment.ID);
                var lista = await dados.GetObservableCollection();

                if (lista.Count > 0)
                {
                    frmFeedbacks.HeightRequest = 450;
                    layNenhumItem.IsVisible = false;

                    // Opacity starts at 0 so FadeTo animates from transparent; the items are bound
                    // only after the fade ends.
                    lstUltimosFeedbacks.Opacity = 0;
                    lstUltimosFeedbacks.IsVisible = true;
                    await this.lstUltimosFeedbacks.FadeTo(1, 400, Easing.CubicIn);

                    lstUltimosFeedbacks.FlowItemsSource = lista;
                }
                else
                {
                    frmFeedbacks.HeightRequest = 250;
                    lstUltimosFeedbacks.IsVisible = false;

                    // The empty-state icon is a silver FontAwesome glyph at size 40.
                    imgNenhumaVenda.Source = FontAwesome.Get("\uF583", Color.Silver, 40);
                    this.layNenhumItem.Opacity = 0;
                    this.layNenhumItem.IsVisible = true;
                    await this.layNenhumItem.FadeTo(1, 400, Easing.CubicIn);
                }
            }
        }
    }
}
