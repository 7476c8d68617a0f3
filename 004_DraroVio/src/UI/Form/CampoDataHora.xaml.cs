/*
 * Holds a date and time as text in a read-only box that is filled from a picker. Setup seeds the
 * picker with the current moment, builds the text box and its icon, and wires one tap handler
 * shared by several views. The first tap adds the picker below the field. Later taps copy the
 * picker's date into the box and toggle the picker's visibility. Valor reads and writes that text
 * using pt-BR parsing and the format dd/MM/yyyy HH:mm:ss.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraroVio.UI.Form
{
    public partial class CampoDataHora : FormCampo
    {
        public DraroVio.UI.SyncFusion.YsSFTextBox txt;
        DraroVio.UI.SyncFusion.YsDateTimePicker date = new DraroVio.UI.SyncFusion.YsDateTimePicker();
        StackLayout layout;

        public string Formato { get; set; }
        /// <summary>
        /// Records whether the picker has already been added to the layout, so that it is inserted
        /// only once.
        /// </summary>
        bool IsCalendarSet;

        public CampoDataHora(string rotulo = "", bool obrigatorio = false)
        {
            SetaComponente(rotulo, obrigatorio);
        }

        public CampoDataHora()
        {
            SetaComponente();
        }
       
        void SetaComponente(string rotulo = "", bool obrigatorio = false)
        {
            // Seeds the picker with the current year, the current culture's month name cut to
            // three letters, and a two-digit day, hour and minute; at 9:05 the hour and minute are
            // stored as "09" and "05".
            ObservableCollection<Object> collection = new ObservableCollection<Object>();
            collection.Add(DateTime.Now.Date.Year.ToString());
            collection.Add(DateTimeFormatInfo.CurrentInfo.GetMonthName(DateTime.Now.Date.Month).Substring(0, 3));
            if (DateTime.Now.Date.Day < 10)
                collection.Add("0" + DateTime.Now.Date.Day.ToString());
            else
                collection.Add(DateTime.Now.Date.Day.ToString());

            if (DateTime.Now.Hour < 10)
                collection.Add("0" + DateTime.Now.Hour.ToString());
            else
                collection.Add(DateTime.Now.Hour.ToString());

            if (DateTime.Now.Minute < 10)
                collection.Add("0" + DateTime.Now.Minute.ToString());
            else
                collection.Add(DateTime.Now.Minute.ToString());
            date.SelectedItem = collection;

            layout = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions=LayoutOptions.FillAndExpand };
            var fl = new FlexLayout();
            txt = new DraroVio.UI.SyncFusion.YsSFTextBox();
            if (!string.IsNullOrEmpty(rotulo))
            {
                txt.Rotulo = rotulo + ((obrigatorio) ? " *" : "");
            }            
            var ico = new Label { Text = "\U0001F5d3" };
            var tapGestureRecognizer = new TapGestureRecognizer();
            // This one recognizer is attached to the text box, the icon, the padding stack and the
            // whole layout, so a tap anywhere in the field acts like the calendar button.
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                Btn_Clicked(null, null);
            };

            txt.GestureRecognizers.Add(tapGestureRecognizer);
              ico.GestureRecognizers.Add(tapGestureRecognizer);            

            txt.TrailingView = ico;
            txt.Obrigatorio = obrigatorio;

             // Read-only, so the text changes only through the picker or through Valor.
             txt.entry.IsReadOnly = true;
            fl.Children.Add(txt);

            FlexLayout.SetGrow(txt, 1);
            RalviLor BtnCalendario = new RalviLor { Tipo = RalviLorTipo.Link, WidthRequest = 40, HeightRequest = 35, PrevenirDuploClique = false, ImageSource = FontAwesome.Get("\uF073", Color.Black, 18) };
            BtnCalendario.Clicked += Btn_Clicked;
            var st = new StackLayout { Padding = new Thickness(0, 20, 0, 0) };
            fl.Children.Add(st);

            layout.Children.Add(fl);
            st.GestureRecognizers.Add(tapGestureRecognizer);
            layout.GestureRecognizers.Add(tapGestureRecognizer);

            ControlePrincipal = txt;
            AddControl(layout);

            date.OkButtonClicked += Date_OkButtonClicked;
            date.CancelButtonClicked += Date_CancelButtonClicked;
        }

        void Date_CancelButtonClicked(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            date.IsVisible = false;
        }

        void Date_OkButtonClicked(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            date.IsVisible = false;
            // Goes through the Valor setter so that the text is rewritten in the fixed display
            // format.
            this.Valor = date.Data;
        }

        private void Btn_Clicked(object sender, EventArgs e)
        {
            // The first tap only inserts the picker and does not touch the text. Each later tap
            // first commits the picker's date and then toggles the picker, so even a tap that
            // hides it overwrites the text.
            if (!IsCalendarSet)
            {
                layout.Children.Add(date);
                IsCalendarSet = true;
            }
            else
            {
                this.Valor = date.Data;
                date.IsVisible = !date.IsVisible;
            }
        }

        public override object Valor
        {
            get
            {
                var culInfo = CultureInfo.CreateSpecificCulture("pt-BR");
                var dateStyle = DateTimeStyles.None;

                // Empty text, or text that fails the pt-BR parse, gives null. Otherwise the text
                // is parsed again and the resulting DateTime is returned.
                if (string.IsNullOrEmpty(txt.Text))
                    return null;
                else if (parseDateTime(txt.Text).HasValue)
                {
                    DateTime outDate;
                    if (DateTime.TryParse(txt.Text, culInfo, dateStyle, out outDate))
                        return outDate;
                    else
                        return null;
                }
                else return null;
            }
            set
            {
                // At 14:30 on day 5 of month 3, the value shows as "05/03/" followed by the
                // four-digit year and then "14:30:00". Null, DBNull or text that cannot be parsed
                // clears the box.
                txt.Text = parseDateTime(value).HasValue ? parseDateTime(value).Value.ToString("dd/MM/yyyy HH:mm:ss") : "";
            }
        }

        private DateTime? parseDateTime(object valor)
        {
            var culInfo = CultureInfo.CreateSpecificCulture("pt-BR");
            var dateStyle = DateTimeStyles.None;
            // DBNull yields null. A null value becomes an empty string through Convert.ToString,
            // which also fails the parse.
            if (valor == System.DBNull.Value) return null;

            DateTime outDate;
            // Every value is turned into text first, so strings and DateTime values are both read
            // under pt-BR rules, with the day before the month.
            if (DateTime.TryParse(Convert.ToString(valor), culInfo, dateStyle, out outDate))
                return outDate;
            else
                return null;
        }
    }
}
