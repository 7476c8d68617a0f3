/*
 * Shows a map page where the user views a client's stored location and can pick a new one by
 * tapping the map. The constructor centres the map on fixed coordinates and pins the client's
 * stored position. It also starts a device GPS lookup in the background that recentres the map
 * when it finishes, and fills the search bar with the address found for the stored position. A tap
 * goes through two confirmations, then writes the coordinates to the conta table, adds a CRM note
 * over the same Data connection, asks ClienteCheck to reload and leaves the page. Searching an
 * address in the bar only recentres the map.
 */
using IxlaVo.Classes;
using Plugin.Geolocator;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using System.Threading.Tasks;
using System.Linq;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DefinirMapa : ContentPage
    {
        public decimal Mylatitude { get; set; }
        public decimal Mylongitude { get; set; }
        public Cliente Cliente { get; set; }
        public ClienteCheck ClienteCheck { get; set; }

        public DefinirMapa(Cliente cliente, ClienteCheck clienteCheck)
        {
            ClienteCheck = clienteCheck;

            // Passing 1 suppresses the GPS alert, so a failed lookup here stays silent. The call
            // is async void and not awaited, so the constructor carries on while the position is
            // fetched.
            CarregarLocalizacao(1);
            Cliente = cliente;

            InitializeComponent();

            // This starting view has a one-mile radius and lasts until the GPS lookup succeeds and
            // replaces it with a half-mile view.
            MapConteirner.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(Convert.ToDouble(-16.6981782), Convert.ToDouble(-49.2245288)), Distance.FromMiles(1)));

            // This must come after Cliente is assigned and InitializeComponent runs, because it
            // reads Cliente and writes to MapConteirner and Endereco.
            LocalizacaoCliente();
        }

        /// <summary>
        /// Exceptions from the geocoder are not caught here, and as an async void method none reach
        /// the caller.
        /// </summary>
        public async void LocalizacaoCliente()
        {
            Pin pinCliente = new Pin
            {
                Type = PinType.Place,
                Position = new Position(Cliente.Latitude, Cliente.Longitude),
                Label = Cliente.Nome,
                Address = Cliente.Email
            };

            MapConteirner.Pins.Add(pinCliente);

            Endereco.Text = await EnderecoViaGeo(Cliente.Latitude, Cliente.Longitude);
        }

        public async void CarregarLocalizacao(int tipo = 0)
        {
            try
            {
                var locator = CrossGeolocator.Current;
                // Requests accuracy of 50 metres from the plugin.
                locator.DesiredAccuracy = 50;

                // Waits at most 10 seconds; a timeout or disabled GPS throws and ends in the catch
                // below.
                var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(10));
                Mylatitude = Convert.ToDecimal(position.Latitude);
                Mylongitude = Convert.ToDecimal(position.Longitude);

                MapConteirner.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(Convert.ToDouble(Mylatitude), Convert.ToDouble(Mylongitude)), Distance.FromMiles(.5)));
            }
            catch (Exception)
            {
                // Only the default tipo of 0 shows the alert; any other value swallows the
                // failure.
                if (tipo == 0)
                    await DisplayAlert("Habilite o GPS", "Verifique se o GPS do dispositivo está habilitado e se há rede de internet", "Ok");
            }
        }

        private async void MapConteirner_MapClicked(object sender, MapClickedEventArgs e)
        {
            var latitude = e.Position.Latitude;
            var logintude = e.Position.Longitude;

            // The pins are cleared before the prompt, so answering No leaves the map with no pins,
            // not even the original client pin.
            MapConteirner.Pins.Clear();

            var definirComoNovoEndereco = await DisplayAlert("Definir Localização do Cliente", "Definir esse local como nova localização do cliente?", "Sim", "Não");

            if (definirComoNovoEndereco)
            {
                Pin pinCliente = new Pin
                {
                    Type = PinType.SearchResult,
                    Position = new Position(latitude, logintude),
                    Label = Cliente.Nome,
                    Address = Cliente.Email
                };

                MapConteirner.Pins.Add(pinCliente);

                var endereco = await EnderecoViaGeo(latitude, logintude);

                // The message of this second prompt is the address found for the tapped point.
                var mudarParaEndereco = await DisplayAlert("Definir Localização como Edereço?", endereco, "Sim", "Não");

                if (mudarParaEndereco)
                {
                    // The in-memory Cliente changes only after both confirmations. The page is
                    // popped whatever MudarGeolocalizacao returns.
                    Cliente.Latitude = latitude;
                    Cliente.Longitude = logintude;

                    await MudarGeolocalizacao();
                    Navigation.PopAsync();
                }
            }
            
        }

        public async Task<string> EnderecoViaGeo(double latitude, double logintude)
        {
            Geocoder geoCoder = new Geocoder();
            Position position = new Position(latitude, logintude);

            // Returns the first address found, or null when the geocoder returns none.
            return (await geoCoder.GetAddressesForPositionAsync(position)).FirstOrDefault();
        }

        /// <summary>
        /// Returns the result of the UPDATE. The CRM note and the ClienteCheck refresh happen only
        /// when it is true, and the note reuses the same Data instance.
        /// </summary>
        public async Task<bool> MudarGeolocalizacao()
        {
            using (Data data = new Data())
            {
                data.Sql = "UPDATE conta SET cont_latitude = @latitude, cont_longitude = @longitude WHERE cont_id = @cont_id";
                data.AddParameter("@latitude", Cliente.Latitude);
                data.AddParameter("@longitude", Cliente.Longitude);
                data.AddParameter("@cont_id", Cliente.Id);

                var DadosCampo = await data.ExecuteQuery();

                if (DadosCampo == true)
                {
                    CRM crm = new CRM();
                    crm.cli_id = Cliente.Id;
                    crm.time_assunto = "Definir Localização do Cliente";
                    // Replace swaps decimal commas for dots, so a latitude that prints as
                    // -16,6981782 under a comma culture is logged as -16.6981782.
                    crm.time_mensagem = "Localização do cliente " + Cliente.Nome + " definida para GEO: " + Cliente.Latitude.ToString().Replace(",", ".") + ", " + Cliente.Longitude.ToString().Replace(",", ".") + " às " + DateTime.Now.ToString("HH:mm:ss") + " do dia " + DateTime.Now.ToString("dd/MM/yyyy");
                    crm.cola_id = UserSession.UserID.Value;

                    await crm.InserirCRM("Móvel", data);

                    this.ClienteCheck.CarregarLocalizacao(Cliente, false);
                }

                 return DadosCampo;
            }
        }

        private async void Endereco_SearchButtonPressed(object sender, EventArgs e)
        {
            try
            {
                Geocoder geoCoder = new Geocoder();
                // Position is a struct, so when no match is found FirstOrDefault yields (0, 0) and
                // the latitude check skips the move. Any exception, including an empty search, is
                // swallowed with no message.
                Position position = (await geoCoder.GetPositionsForAddressAsync(Endereco.Text.ToString())).FirstOrDefault();
                if (position.Latitude != 0)
                {
                    MapConteirner.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(Convert.ToDouble(position.Latitude), Convert.ToDouble(position.Longitude)), Distance.FromMiles(1)));
                }
            }
            catch (Xamarin.Essentials.FeatureNotSupportedException)
            {
            }
            catch (Exception)
            {
            }
        }
    }
}
