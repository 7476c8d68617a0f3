/*
 * Date form field shown as a read-only text box that opens a picker when tapped. SetaComponente
 * builds the layout and seeds the picker with today's date. It routes taps on the box, its
 * calendar icon and the surrounding layouts to Btn_Clicked. The picker is added to the layout on
 * the first tap; each later tap copies its date into the field and toggles its visibility. Valor
 * parses text in pt-BR culture and writes dates as dd/MM/yyyy.
 */
using System;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;
using DraroVio.UI.Form;
using DraroVio.UI.SyncFusion;

namespace DraroVio.UI.Form
{
    public class CampoData : FormCampo
    {
        /// <summary>
        /// Created along with the field but kept out of the layout until the first tap;
        /// IsCalendarSet records that the picker has been added.
        /// </summary>
        YsDatePicker date = new YsDatePicker();


        public YsSFTextBox txt;
        private StackLayout layout;
        private bool IsCalendarSet;

        public string Formato { get; set; }

        public string Label
        {
            set
            {
                txt.Rotulo = value;
            }

        }

        public CampoData(string rotulo, bool obrigatorio = false)
        {
            SetaComponente(rotulo, obrigatorio);
        }

        public CampoData()
        {
            SetaComponente();
        }

        private void SetaComponente(string rotulo = "", bool obrigatorio = false)
        {
            layout = new StackLayout { Orientation = StackOrientation.Vertical };

            layout.HorizontalOptions = LayoutOptions.FillAndExpand;

            // The picker selection is three strings: the year, the first three letters of the
            // current culture's month name, and the day padded to two digits, so day 7 becomes
            // "07".
            var pickerList = new System.Collections.ObjectModel.ObservableCollection<object>()
            {
               System.DateTime.Now.Date.Year.ToString(),
               System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(System.DateTime.Now.Date.Month).Substring(0,3),
               System.DateTime.Now.Date.Day < 10 ? "0" + System.DateTime.Now.Date.Day.ToString() : System.DateTime.Now.Date.Day.ToString()
            };

            date.SelectedItem = pickerList;

            var teste = new FlexLayout();

            txt = new YsSFTextBox();
            if (!string.IsNullOrEmpty(rotulo))
            {
                txt.Rotulo = rotulo + (obrigatorio ? " *" : "");
            }

            var icoData = new Label { Text = "🗓" };

            var tapGestureRecognizer = new TapGestureRecognizer();
            // A single recognizer is shared by the box, icon, margin and layout, so a tap anywhere
            // in the field acts like the button.
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                Btn_Clicked(null, null);
            };
            txt.GestureRecognizers.Add(tapGestureRecognizer);
            icoData.GestureRecognizers.Add(tapGestureRecognizer);

            txt.TrailingView = icoData;

            txt.Obrigatorio = obrigatorio;
            // The box is read-only, so a date can only be entered through the picker.
            txt.entry.IsReadOnly = true;
            teste.Children.Add(txt);
            txt.SetValue(FlexLayout.GrowProperty, 1f);

            RalviLor btn = new RalviLor();

            btn.Tipo = RalviLorTipo.Link;

            btn.WidthRequest = 40;
            btn.HeightRequest = 35;

            btn.PrevenirDuploClique = false;

            btn.ImageSource = FontAwesome.Get("\uf073", Color.Black);

            btn.Clicked += Btn_Clicked;

            StackLayout margin = new StackLayout();
            margin.Padding = new Thickness(0, 20, 0, 0);

            teste.Children.Add(margin);

            layout.Children.Add(teste);

            margin.GestureRecognizers.Add(tapGestureRecognizer);
            layout.GestureRecognizers.Add(tapGestureRecognizer);

            ControlePrincipal = txt;

            AddControl(layout);
            date.OkButtonClicked += Date_OkButtonClicked;
            date.CancelButtonClicked += Date_CancelButtonClicked;

        }

        /// <summary>
        /// Cancel only hides the picker and leaves the field text unchanged.
        /// </summary>
        private void Date_CancelButtonClicked(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            date.IsVisible = false;
        }

        private void Date_OkButtonClicked(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            date.IsVisible = false;

            // Writing through Valor reformats the picker's date as dd/MM/yyyy.
            Valor = date.Data;
        }

        private void Btn_Clicked(object sender, EventArgs e)
        {

            // The first call only puts the picker into the layout. Each later call copies the
            // picker's date into the field before flipping its visibility, so opening the picker
            // also writes its current date.
            if (!IsCalendarSet)
            {
                layout.Children.Add(date);
                IsCalendarSet = true;
            }
            else
            {
                Valor = date.Data;
                date.IsVisible = !date.IsVisible;
            }
        }

        public override object Valor
		{
			get {  

                System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR");
                System.Globalization.DateTimeStyles styles = System.Globalization.DateTimeStyles.None;

                // Empty text reads as null, not DBNull.
                if (String.IsNullOrEmpty(txt.Text))
                    return null;

                var dateTime = parseDateTime(txt.Text);

                if (dateTime != null)
                {
                    DateTime resDate;

                    // A date is returned only when the text parses in pt-BR culture, where the day
                    // comes before the month; otherwise the result is null.
                    if(DateTime.TryParse(txt.Text,provider, styles, out resDate))
                        return resDate;
                }

                return null;
            }
			
			set { 
				// Any value is parsed through its string form; DBNull or input that does not parse
				// clears the box.
				var dateTime = parseDateTime(value);

				txt.Text = (dateTime != null) ? dateTime.Value.ToString("dd/MM/yyyy") : "";
			}
		}

		/// <summary>
		/// Returns null for DBNull and for text that does not parse. Any other value is converted
		/// with Convert.ToString and parsed in pt-BR culture.
		/// </summary>
		private DateTime? parseDateTime(object valor)
		{
            System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR");
            System.Globalization.DateTimeStyles styles = System.Globalization.DateTimeStyles.None;

            if (valor is DBNull)
				return null;
 
			DateTime date;
			if (DateTime.TryParse(Convert.ToString(valor), provider, styles, out date))
				return date;
 
			return null;
		}
    }
}
