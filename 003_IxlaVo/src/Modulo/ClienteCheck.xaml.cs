/*
 * Runs a customer visit page: it loads the customer's coordinates and last visit check from the
 * local database, pins the customer on a map, and records a check-in or check-out only when the
 * device's GPS position is close enough to the customer. The label held in checkViewModel.Checkin
 * chooses the next action, and each successful action flips it. A check-in creates a visit-check
 * record and a visit. A check-out creates an out record, links it to the visit opened by the last
 * check-in, and asks for a no-sale reason when no order was placed since that check. OnAppearing
 * reloads the data whenever the page is shown again and, after Agenda, links the newest agenda row
 * to the visit.
 */
using System;
using System.Collections.Generic;
using IxlaVo.Classes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Acr.UserDialogs;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Maps;
using DraroVio.Dados.SQLite;
using IxlaVo.ViewModel;
using Xamarin.Essentials;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClienteCheck : ContentPage
    {
        public Usuario User { get; set; } = new Usuario();
        public Cliente Cliente { get; set; } = new Cliente();
        /// <summary>
        /// Account id (cont_id) passed in by the caller; every query on this page uses it as the
        /// customer id.
        /// </summary>
        public int RegistroId { get; set; }
        /// <summary>
        /// Set only by the check-out branch of ChekInOut, and stays 0 until a check-out has run on
        /// this page instance; UpdateAgenda and the no-sale popup read it afterwards.
        /// </summary>
        public int VisitaId { get; set; }
        public VisitaCheck visitaCheck { get; set; } = new VisitaCheck();
        public Visita visita { get; set; } = new Visita();
        public string MotivoNaoVenda { get; set; }
        public DateTime DataAtual { get; set; }
        private CheckinViewModel checkViewModel { get; set; }
        /// <summary>
        /// Set while the Checkin handler is running, so repeated taps return at once instead of
        /// recording two checks.
        /// </summary>
        public bool CheckinClicked { get; private set; }
        /// <summary>
        /// Makes the automatic push to DefinirMapa happen once per page instance, because
        /// OnAppearing calls CarregarDados again when that page is popped.
        /// </summary>
        private bool mapaSolicitado;
        /// <summary>
        /// Set by Agenda before opening the scheduling form, so the next OnAppearing (on return)
        /// runs UpdateAgenda exactly once.
        /// </summary>
        private bool agendaPendente;
        public ClienteCheck(int id)
        {
            // The view model gets the same Navigation, User and Cliente references; it becomes the
            // binding context only in OnAppearing.
            checkViewModel = new CheckinViewModel(Navigation, User, Cliente);
            RegistroId = id;

            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            BindingContext = checkViewModel;
            // Runs on every appearance, including returns from DefinirMapa and AgendaForm, so
            // coordinates saved there are picked up here.
            CarregarDados();
            if (agendaPendente)
            {
                agendaPendente = false;
                UpdateAgenda();
            }
        }

        public async void CarregarDados()
        {

            Data data = new Data();

            // When a last check exists, Check 0 means it was a check-in, so the next action
            // offered is check-out. With no last check, the label is left as the view model set
            // it.
            if (await visitaCheck.UltimaVisitaCheck(RegistroId))
            {
                if (visitaCheck.Check == 0)
                {
                    checkViewModel.Checkin = "Check-out";
                }
                else
                {
                    checkViewModel.Checkin = "Check-in";
                }
            }

            data.Sql = $@"SELECT c.cont_longitude , " +
                $"c.cont_latitude, c.cont_id, " +
                $"c.cont_nome_fantasia, c.cont_email FROM conta as c " +
                $"WHERE c.cont_id=@focm_id";

            // The parameter name differs from the column, but it is bound to RegistroId and
            // matched against cont_id.
            data.AddParameter("@focm_id", RegistroId);
            Dictionary<string, object> linha = await data.GetFirstRow();

            if (linha != null)
            {
                linha.TryGetValue("cont_latitude", out object Latitude);
                linha.TryGetValue("cont_longitude", out object Longitude);
                linha.TryGetValue("cont_nome_fantasia", out object Nome);
                linha.TryGetValue("cont_email", out object Email);
                Cliente.Id = RegistroId;
                Cliente.Nome = Nome.ToString();
                Cliente.Email = Email.ToString();



                // A customer without coordinates is sent to DefinirMapa once to set them, and the map
                // is not loaded here.
                if (string.IsNullOrEmpty(Latitude.ToString()) || string.IsNullOrEmpty(Longitude.ToString()))
                {
                    if (!mapaSolicitado)
                    {
                        mapaSolicitado = true;
                        await Navigation.PushAsync(new DefinirMapa(Cliente, this));
                    }
                    return;
                }
                else
                {

                    Cliente.Latitude = Convert.ToDouble(Latitude.ToString());
                    Cliente.Longitude = Convert.ToDouble(Longitude.ToString());
                    CarregarLocalizacao(Cliente);

                }
            }
        }
        public void CarregarLocalizacao(Cliente cliente, bool myLocalizacao = true)
        {
            // Centres the map on the customer with a 0.5 km radius.
            MapConteirner.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(cliente.Latitude, cliente.Longitude), Distance.FromKilometers(.5)));
            var pin = new Pin
            {
                Type = PinType.Place,
                Position = new Position(cliente.Latitude, cliente.Longitude),
                Label = Cliente.Nome,
                Address = Cliente.Email
            };
            if (myLocalizacao == true)
            {
                // The location request is discarded rather than awaited. User.Mylatitude can still
                // be 0 afterwards, which Checkin treats as having no fix yet.
                _ = User.MyLocalization();

            }
            // Clearing first keeps one pin when the location is loaded again on later appearances.
            MapConteirner.Pins.Clear();
            MapConteirner.Pins.Add(pin);

        }

        public async Task<bool> Vendas()
        {
            // A null DataCheck means the last check has not been loaded yet on this instance.
            if (visitaCheck.DataCheck == null)
            {
                await visitaCheck.UltimaVisitaCheck(RegistroId);
            }
            Data data = new Data();
            data.Sql = $@"SELECT pedi_id , pedi_data_cadastro FROM pedido WHERE pedi_data_cadastro >= @data and pedi_cont_id = @cont_id";
            // Any order for this account dated at or after the last check counts as a sale. For
            // example, a check-in at 10:00 and an order at 10:30 make this return true.
            data.AddParameter("@data", DateTime.Parse(visitaCheck.DataCheck));
            data.AddParameter("@cont_id", RegistroId);

            if (await data.GetFirstRow() != null)
            {
                return true;
            }
            return false;

        }

        private async Task check()
        {
            // The label shows the action to perform, so "Check-in" here means the customer is
            // currently checked out.
            if (checkViewModel.Checkin == "Check-in")
            {
                using (UserDialogs.Instance.Loading("Aguarde", maskType: MaskType.Black))
                {
                    // The short delay lets the loading dialog render before the database work
                    // starts.
                    await Task.Delay(10);
                    await ChekInOut(0);
                    checkViewModel.Check("Check-out");
                    if (Cliente != null)
                    {
                        CRM visita = new CRM()
                        {
                            clie = Cliente
                        };
                        visita.VisitaCheckin(visita.clie.Id);
                    }
                    await DisplayAlert("Check-in", "Check-in realizado com sucesso", "Ok");
                    return;
                }
            }
            else
            {
                // The sale check runs before ChekInOut(1), while DataCheck still holds the
                // check-in time.
                if (await Vendas())
                {
                    await ChekInOut(1);
                    if (Cliente != null)
                    {
                        CRM visita = new CRM()
                        {
                            clie = Cliente
                        };
                        visita.VisitaCheckout(visita.clie.Id, null);
                    }
                    checkViewModel.Check("Check-in");
                }
                else
                {
                    await ChekInOut(1);
                    // ChekInOut(1) must run first because it sets VisitaId, which the no-sale
                    // reason popup receives.
                    await PopupNavigation.Instance.PushAsync(new MotivoVendaPopUp(VisitaId, Cliente, this));
                    checkViewModel.Check("Check-in");
                }

            }
        }

        public async void Agenda()
        {
            if (await DisplayAlert("Agendar a proxima visita", "Deseja agendar a proxima visita?", "Sim", "Não"))
            {
                // The flag is set before pushing, so it is already true when this page reappears.
                agendaPendente = true;
                await Navigation.PushAsync(new AgendaForm(RegistroId));
            }

        }
        private async void UpdateAgenda()
        {
            Data data = new Data();
            // Takes the first agenda row inserted at or after DataAtual; there is no ORDER BY, so
            // when several rows match, the one returned is up to the database.
            data.Sql = $@"SELECT agen_id " +
             $" FROM agenda Where ys_datahora_insercao >= @data ";

            data.AddParameter("@data", DataAtual);
            Dictionary<string, object> linha = await data.GetFirstRow();
            if (linha != null)
            {
                linha.TryGetValue("agen_id", out object id);
                // The same Data object is reused for the update, with new SQL and parameters.
                data.Sql = $@"UPDATE visita SET visi_agen_id = @agendaid WHERE visi_id = @visi_cont_id;";
                data.AddParameter("@visi_cont_id", VisitaId);
                data.AddParameter("@agendaid", id);
                data.ExecuteQuery();

            }

        }
        private async Task ChekInOut(int optionCheck)
        {
            
            Data data = new Data();
            // 0 records a check-in; any other value records a check-out.
            if (optionCheck == 0)
            {
                // optionCheck 0 check-in 
                int visitaCheckId = await visitaCheck.CriarVisitaCheck(optionCheck, User, RegistroId);
                // The new visit stores the id of the check-in record as its in-check.
                await visita.CriarVisitaIn(RegistroId, visitaCheckId);


            }
            else
            {
                // The last check is refreshed and the visit lookup runs before the out record is
                // created below, so VisitaCheckId still refers to the check-in that opened the
                // visit.
                await visitaCheck.UltimaVisitaCheck(RegistroId);
                //Verificar o ultimo check e pegar o ID
                data.Sql = "SELECT visi_id, visi_vich_id_in , visi_vich_id_out " +
                    " FROM visita WHERE visi_cont_id = @visi_cont_id AND visi_vich_id_in = @visi_vich_id_in ";
                data.AddParameter("@visi_cont_id", RegistroId);
                int idVisi = Convert.ToInt32(visitaCheck.VisitaCheckId);
                data.AddParameter("@visi_vich_id_in", idVisi);
                Dictionary<string, object> visitaFileds = await data.GetFirstRow();

                // The check-out record is created here; its id is written into visi_vich_id_out of
                // the visit found above.
                int visitaCheckIdout = await visitaCheck.CriarVisitaCheck(optionCheck, User, RegistroId);

                visitaFileds.TryGetValue("visi_id", out object visi_id);
                VisitaId = Convert.ToInt32(visi_id.ToString());


                data.Sql = $"UPDATE visita SET visi_vich_id_out = @visi_vich_id_out WHERE visi_id = @visi_cont_id;";
                data.AddParameter("@visi_cont_id", VisitaId);
                data.AddParameter("@visi_vich_id_out", visitaCheckIdout);
                await data.ExecuteQuery();
               
            }
        }

        private async Task<bool> VerificarLocalizacao()
        {
            // The allowed radius is in metres and defaults to 250 when no value comes back.
            string Distancia = await Cliente.DistanciaCheckin();
            if (string.IsNullOrEmpty(Distancia))
            {
                Distancia = "250";
            }

            Location from = new Location(User.Mylatitude, User.Mylongitude);

            Location to = new Location(Cliente.Latitude, Cliente.Longitude);

            // The result is in kilometres multiplied by 1000, so it holds metres despite the name.
            // For example, 0.18 km becomes 180, which is under 250, so the check is allowed.
            var milesDistance = Location.CalculateDistance(from, to, DistanceUnits.Kilometers) * 1000;

            // The radius string is converted with Convert.ToInt32, so a non-numeric value throws
            // instead of returning false.
            if (milesDistance < Convert.ToInt32(Distancia))
            {
                return true;
            }


            return false;
        }
        private async void Checkin(object sender, EventArgs e)
        {
            if (CheckinClicked)
                return;

            CheckinClicked = true;
            using (UserDialogs.Instance.Loading("Aguarde"))
            {
                // Waits one second under the loading dialog before the location checks begin.
                await Task.Delay(1000);
                var locator = CrossGeolocator.Current;
                if (locator.IsGeolocationAvailable)
                {
                    bool localization = true;
                    // A latitude of 0 is treated as no position yet, so a fresh location is
                    // requested only in that case.
                    if (User.Mylatitude == 0)
                    {
                        localization = await User.MyLocalization();

                        if (localization == false)
                        {
                            await DisplayAlert("Ative o GPS", "Verifique se o GPS do dispositivo está habilitado e se há rede de internet", "Ok");
                        }
                    }

                    if (localization)
                    {
                        // Only a position inside the radius reaches check(); otherwise the user is
                        // asked to move closer.
                        if (await VerificarLocalizacao())
                        {
                            await check();
                        }
                        else
                        {
                            await DisplayAlert("Muito distante da localização ", "Por favor chegar mais proximo do endereço do cliente", "Ok");
                        }
                    }

                }
                else
                {
                    await DisplayAlert("Ative o GPS", "Verifique se o GPS do dispositivo está habilitado e se há rede de internet", "Ok");
                }
            }
            // The flag is reset after the loading dialog is disposed, so another tap is accepted
            // only after every alert has been dismissed.
            CheckinClicked = false;
        }

        public async void Navegar(object sender, EventArgs e)
        {
            var locator = CrossGeolocator.Current;

            if (locator.IsGeolocationEnabled)
            {

                if (User.Mylatitude == 0)
                {
                    await User.MyLocalization();
                }
                // Commas are replaced with dots so a culture with decimal commas still yields
                // valid coordinates, for example -23,55 becomes -23.55. Each pair is wrapped in
                // single quotes.
                String uri = "'" + $"{User.Mylatitude}".Replace(",", ".") + "," + $"{User.Mylongitude}".Replace(",", ".") + "'";

                string urlcliente = "'" + $"{Cliente.Latitude}".Replace(",", ".") + "," + $"{Cliente.Longitude}".Replace(",", ".") + "'";

                if (Device.RuntimePlatform == "iOS")
                {
                    // iOS opens Apple Maps and Android opens Google Maps directions; on any other
                    // platform nothing is launched.
                    await Launcher.OpenAsync("http://maps.apple.com/?daddr=" + uri + ",+CA&saddr=" + urlcliente);
                }
                else if (Device.RuntimePlatform == "Android")
                {
                    await Launcher.OpenAsync("https://www.google.es/maps/dir/" + uri + "/" + urlcliente);
                }
            }
            else
            {
                await DisplayAlert("Ative o GPS", "Verifique se o GPS do dispositivo está habilitado e se há rede de internet", "Ok");
            }
        }
        /// <summary>
        /// Opens the map definition page on request, independent of the one-time automatic push in
        /// CarregarDados.
        /// </summary>
        private async void DefinirMapa(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Aguarde"))
            {
                await Task.Delay(1);
                var DefinirMapa = new DefinirMapa(Cliente, this)
                {
                    Title = "Definir Mapa"
                };
                await Navigation.PushAsync(DefinirMapa);
            }

        }

        /// <summary>
        /// Opens the scheduling form without setting agendaPendente, so an appointment made here is
        /// not linked to the visit.
        /// </summary>
        private async void NovoCompromisso(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Aguarde"))
            {
                await Task.Delay(1);
                var agendaForm = new AgendaForm(RegistroId)
                {
                    Title = "Novo Compromisso"
                };
                await Navigation.PushAsync(agendaForm);
            }

        }

        private async void NovoPedido(object sender, EventArgs e)
        {
        }
    }
}
