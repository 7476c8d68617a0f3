/*
 * Popup that reads a start and end date and fetches the visits in that range. It turns each visit
 * into a place pin labelled with the client name and visit time, then puts the pins on the
 * VisitaVendedorMapa it was opened from. The two date fields are built as field initializers and
 * added to StackMap after InitializeComponent. Every outcome of a valid save closes all open
 * popups.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using IxlaVo.Classes;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using DraroVio.UI.Form;

namespace IxlaVo.Modulo.ModuloRelatorio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FiltroMapaPopUp : PopupPage
    {
        private VisitaVendedorMapa VisitaMapa;
        CampoData data_ini = new CampoData("Data Inicio", false);
        CampoData data_fim = new CampoData("Data Fim", false);
        List<Pin> ListaPin = new List<Pin>();
        List<Visita> ListaVisita = new List<Visita>();
        Visita visita = new Visita();
        public FiltroMapaPopUp(VisitaVendedorMapa visitaMapa)
        {
            InitializeComponent();
            VisitaMapa = visitaMapa;

            data_ini.BackgroundColor = Color.White;
            data_fim.BackgroundColor = Color.White;

            StackMap.Children.Add(data_ini);
            StackMap.Children.Add(data_fim);
        }

        async void SalvarCmd(object sender, EventArgs e)
        {
            if (ValidacaoData())
            {
                // The range reaches BuscarVisitaFiltro as the string form of each field's Valor,
                // not as dates.
                ListaVisita = await visita.BuscarVisitaFiltro(data_ini.Valor.ToString(), data_fim.Valor.ToString());
                if (ListaVisita.Count() != 0)
                {
                    foreach (var item in ListaVisita)
                    {
                        var pin = new Pin
                        {
                            Type = PinType.Place,
                            Position = new Position(item.Latitude, item.Longitude),
                            Label = item.NomeCliente,
                            Address = item.DataVisita.ToString("dd/MM/yyyy HH:mm")
                        };
                        // ListaPin is a field that is never cleared, so pins from an earlier save
                        // on this popup are added to the map again.
                        ListaPin.Add(pin);
                    }
                    // Clearing first leaves the map with only the pins from ListaPin.
                    VisitaMapa.LimparMapa();
                    VisitaMapa.AdicionarPins(ListaPin);
                    await Navigation.PopAllPopupAsync();
                }
                else
                {
                    // When no visits are found, the popups close and the map keeps its previous
                    // pins.
                    await Navigation.PopAllPopupAsync();
                }
            }
        }



        private bool ValidacaoData()
        {
            if (data_ini.Valor != null && data_fim.Valor != null)
            {
                DateTime dataI = Convert.ToDateTime(data_ini.Valor);
                DateTime dataF = Convert.ToDateTime(data_fim.Valor);

                // The comparison is strict, so a start equal to the end fails, for example both
                // set to the same instant.
                if (dataI < dataF)
                {
                    return true;
                }
                else
                {
                    // The alert task is not awaited, so false returns while the alert is still
                    // open.
                    _ = DisplayAlert("Data Inválida", "A data de inicio não pode ser depois da data de fim", "ok");
                    return false;
                }
            }
            else
            {
                _ = DisplayAlert("Data Invalida", "Selecione uma data valida", "ok");
            }

            return false;
        }
    }
}
