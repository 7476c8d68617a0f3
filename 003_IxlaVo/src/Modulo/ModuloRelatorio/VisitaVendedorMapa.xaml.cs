/*
 * Shows the visits fetched for the last 24 hours on a map, with one pin per visit labelled with
 * the client name and visit time. The constructor loads the pins once. A filter button opens a
 * popup that is given this page, and LimparMapa and AdicionarPins let other code swap the pins
 * without reloading.
 */
using Rg.Plugins.Popup.Extensions;
using IxlaVo.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.AccessControl;
using DraroVio.UI;
using DraroVio.Dados.SQLite;
using Xamarin.Forms.Maps;

namespace IxlaVo.Modulo.ModuloRelatorio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitaVendedorMapa : ContentPage
    {
        public int Id_vendedor { get; set; }

        public VisitaVendedorMapa()
        {
            Id_vendedor = Convert.ToInt32(UserSession.UserID);

            InitializeComponent();
            Circulo.Source = FontAwesome.Get("\uF073", Color.Black, 25);

            // Vendedor is not awaited, so the constructor returns before the visits load and the
            // pins appear.
            Vendedor();
        }

        public async void Vendedor()
        {
            Data dados = new Data();
            Visita visita = new Visita();
            List<Visita> lstVisita;
            // Passes the current time and the time 24 hours earlier, both as strings in the
            // current culture's format.
            lstVisita = await visita.BuscarVisitaFiltro(DateTime.Now.ToString(), DateTime.Now.AddHours(-24).ToString());

            if (lstVisita.Count() != 0)
            {
                // Centres the 2 km view on the last entry of the returned list.
                Visita UltimaVisita = lstVisita[lstVisita.Count() - 1];
                double Lat = Convert.ToDouble(UltimaVisita.Latitude);
                double Long = Convert.ToDouble(UltimaVisita.Longitude);
                MapConteirner.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(Lat, Long), Distance.FromKilometers(2)));
                foreach (Visita v in lstVisita)
                {
                    Pin pinMap = new Pin
                    {
                        Type = PinType.Place,
                        Position = new Position(v.Latitude, v.Longitude),
                        Label = v.NomeCliente,
                        Address = v.DataVisita.ToString("dd/MM/yyyy HH:mm"),

                    };

                    MapConteirner.Pins.Add(pinMap);
                }
            }
            else
            {
                // With no visits, centres the map on a fixed position with a 3 km radius and adds
                // no pins.
                MapConteirner.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(-16.6992171, -49.2271081), Distance.FromKilometers(3)));
            }
        }

        public void LimparMapa()
        {
            MapConteirner.Pins.Clear();
        }

        /// <summary>
        /// Appends to any pins already shown, so call LimparMapa first to replace them.
        /// </summary>
        public void AdicionarPins(List<Pin> ListaPin)
        {
            foreach (Pin p in ListaPin)
            {
                MapConteirner.Pins.Add(p);
            }
        }

        async void Filtro(System.Object sender, System.EventArgs e)
        {
            await Navigation.PushPopupAsync(new FiltroMapaPopUp(this));
        }
    }
}
