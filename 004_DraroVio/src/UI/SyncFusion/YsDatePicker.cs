/*
 * Builds a three-column year/month/day picker on the Syncfusion SfPicker and fixes it to pt-BR.
 * The constructor switches the thread culture, fills the Year, Month and Day columns into Date,
 * and binds Date as ItemsSource. Each SelectionChanged calls UpdateDays on the main thread.
 * UpdateDays rebuilds the day column when the year or month changed, keeps the chosen day inside
 * the new month, and parses the selection into the public Data field. Months turns the abbreviated
 * month back into the culture's full name, and Meses turns that name into English so it can be
 * parsed with the invariant culture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;

namespace DraroVio.UI.SyncFusion
{
    public class YsDatePicker : SfPicker
    {
        #region Variavel

       /// <summary>
       /// Holds the last date that UpdateDays parsed from the selection: DateTime.MinValue until
       /// the first selection change, and DateTime.Now after a failed parse.
       /// </summary>
       public DateTime Data = new DateTime();
        
        #endregion

        #region Properties...
        /// <summary>
        /// Maps the three-letter month shown in the Month column to the current culture's full
        /// month name; PopulateDateCollection fills it once.
        /// </summary>
        internal Dictionary<string, string> Months { get; set; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>The date.</value>
	    public ObservableCollection<Object> Date { get; set; }

        /// <summary>
        /// Gets or sets the day.
        /// </summary>
        /// <value>The day.</value>
        internal ObservableCollection<Object> Day { get; set; }

        /// <summary>
        /// Gets or sets the month.
        /// </summary>
        /// <value>The month.</value>
        internal ObservableCollection<Object> Month { get; set; }

        /// <summary>
        /// Gets or sets the year.
		/// </summary>
        /// <value>The year.</value>
        internal ObservableCollection<Object> Year { get; set; }

        /// <summary>
        /// Gets or sets the headers.
        /// </summary>
        /// <value>The headers.</value>
        public ObservableCollection<string> Headers { get; set; }

        /// <summary>
        /// Maps lowercase Portuguese month names to English ones so UpdateDays can get the month
        /// number with the invariant culture; a full name missing from here makes that lookup
        /// throw.
        /// </summary>
        private Dictionary<string, string> Meses = new Dictionary<string, string>();

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DraroVio.UI.SyncFusion.YsDatePicker"/> class.
		/// </summary>
        public YsDatePicker()
        {
            // Both the UI and formatting cultures of the calling thread are set before the columns
            // are filled, because month names come from CurrentCulture and must match the keys of
            // Meses; the change also applies to every later culture-dependent call on this thread.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-BR");
			Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("pt-BR");

            // Assigns the static PickerResourceManager.Manager, so the setting affects every
            // SfPicker and is repeated by each new instance.
            PickerResourceManager.Manager = new ResourceManager
                ("RallaDexMovel.Resources.Syncfusion.SfPicker.XForms",
                 Application.Current.GetType().GetTypeInfo().Assembly);

            this.Meses.Add("janeiro", "january");
            this.Meses.Add("fevereiro", "february");
            this.Meses.Add("março", "march");
            this.Meses.Add("abril", "april");
            this.Meses.Add("maio", "may");
            this.Meses.Add("junho", "june");
            this.Meses.Add("julho", "july");
            this.Meses.Add("agosto", "august");
            this.Meses.Add("setembro", "september");
            this.Meses.Add("outubro", "october");
            this.Meses.Add("novembro", "november");
            this.Meses.Add("dezembro", "december");
            this.Months = new Dictionary<string, string>();
			this.Date = new ObservableCollection<Object>();
			this.Day = new ObservableCollection<Object>();
            this.Month = new ObservableCollection<Object>();
			this.Year = new ObservableCollection<Object>();
            this.Headers = new ObservableCollection<string>();
            // The header order matches the column order that PopulateDateCollection adds: year,
            // month, day.
            this.Headers.Add("Ano");
            this.Headers.Add("Mês");
            this.Headers.Add("Dia");
            this.HeaderText = "Data";
            // Has to run after the culture switch above and before ItemsSource is bound.
            PopulateDateCollection();
            this.ItemsSource = Date;
            this.ColumnHeaderText = Headers;
            this.SelectionChanged += CustomDatePicker_SelectionChanged;

            this.ShowFooter = true;
            this.ShowHeader = true;
            this.ShowColumnHeader = true;
            this.HeaderTextColor = Color.White;
            // Indexes the application resources and unboxes directly, so a missing CorPrimaria
            // entry, or one that is not a Color, throws here.
            this.HeaderBackgroundColor = (Color)Application.Current.Resources["CorPrimaria"];
            this.OKButtonTextColor    = (Color)Application.Current.Resources["CorPrimaria"];
            this.CancelButtonTextColor = (Color)Application.Current.Resources["CorPrimaria"];
            this.SelectedItemTextColor = (Color)Application.Current.Resources["CorPrimaria"];

        }

        /// <summary>
        /// Always passes the picker's own Date collection, so UpdateDays edits the same columns
        /// that are bound as ItemsSource.
        /// </summary>
        void CustomDatePicker_SelectionChanged(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {

            UpdateDays(Date, e);
		}

        /// <summary>
        /// Updates the days.
        /// </summary>
        /// <param name="Date">Date.</param>
        /// <param name="e">E.</param>
        public void UpdateDays(ObservableCollection<Object> Date, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            // All the work is queued to the main thread, so Data and the day column change after
            // this call returns, not during it.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Only the three-column layout from PopulateDateCollection is adjusted: index 0 is
                // the year, 1 the month and 2 the day.
                if (Date.Count == 3)
                {
                    bool flag = false;
                    // The day column is rebuilt only when the year or month differs between the
                    // old and new selection; a day-only change, or a selection with no old value,
                    // leaves it alone.
                    if (e.OldValue != null && e.NewValue != null && e.OldValue is ObservableCollection<Object> && (e.OldValue as ObservableCollection<Object>).Count > 0)
                    {
                        if (!object.Equals((e.OldValue as IList)[1], (e.NewValue as IList)[1]))
                            flag = true;
                        if (!object.Equals((e.OldValue as IList)[0], (e.NewValue as IList)[0]))
                            flag = true;
                    }

                    if (flag)
                    {
                        ObservableCollection<Object> days = new ObservableCollection<Object>();

                        // Example: the month column shows "fev", Months gives "fevereiro", Meses
                        // gives "february", and parsing that with MMMM in the invariant culture
                        // yields 2.
                        string x = Months[(e.NewValue as IList)[1].ToString()];

                        int monthNumber = DateTime.ParseExact(this.Meses[x], "MMMM", CultureInfo.InvariantCulture).Month;
                        int currentyear = int.Parse((e.NewValue as IList)[0].ToString());

                        // Day strings are zero-padded to two digits like the first column; for
                        // 2024 and month 2 this gives "01" to "29".
                        for (int i = 1; i <= DateTime.DaysInMonth(currentyear, monthNumber); i++)
                        {
                            if (i < 10)
                                days.Add("0" + i.ToString());
                            else
                                days.Add(i.ToString());

                        }
                        // Copies the new selection so the day entry can change without altering
                        // the event's list.
                        ObservableCollection<Object> select = new ObservableCollection<Object>();
                        foreach (var value in e.NewValue as IList)
                        {
                            select.Add(value);
                        }
                        if (days.Count > 0)
                        {
                            // Replaces index 2 in place so the bound ItemsSource sees the new day
                            // list.
                            Date.RemoveAt(2);
                            Date.Insert(2, days);                            
                        }

                        if ((Date[2] as IList).Contains(select[2]))
                        {
                            this.SelectedItem = select;
                        }
                        else
                        {
                            // A day that no longer exists is moved to the month's last day; for
                            // example, 31 with the month switched to April becomes "30".
                            select[2] = (Date[2] as IList)[(Date[2] as IList).Count - 1];
                            this.SelectedItem = select;
                        }
                    }
                }
                // Runs for every selection change, whether or not the day column was rebuilt, and
                // reads its values from the event.
                IList list = e.NewValue as IList;

                if(list.Count > 2)
                {
                    // Builds "year/month-name/day", e.g. "2024/março/05" (the full name through
                    // Months), and parses it with the current culture.
                    String data = list[0]?.ToString() + "/" + Months[list[1]?.ToString()] + "/" + list[2]?.ToString();

                    // On any parse failure, Data is set to the current moment instead of keeping
                    // its previous value.
                    try
                    {
                        Data = Convert.ToDateTime(data);
                    }
                    catch (Exception)
                    {
                        Data = DateTime.Now;
                    }
                }
                
                
            });
        }

        /// <summary>
        /// Populates the date collection.
        /// </summary>
		private void PopulateDateCollection()
        {

            // The day column starts with the current month's length, for example 30 entries in
            // April, until a selection changes it.
            for (int i = 1; i <= DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month); i++)
            {
                if (i < 10)
                    Day.Add("0" + i.ToString());
                else
                    Day.Add(i.ToString());
            }

            // Covers the years 1900 through 2049, because the upper bound is exclusive.
            for (int i = 1900; i < 2050; i++)
            {
                Year.Add(i.ToString());
            }
            for (int i = 1; i < 13; i++)
            {
                // ContainsKey prevents an ArgumentException from Add when two month names share a
                // three-letter prefix; the Month column still gets all twelve entries.
                if(!Months.ContainsKey(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(i).Substring(0, 3)))
                    Months.Add(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(i).Substring(0, 3),
                           CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(i));
                
                Month.Add(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(i).Substring(0, 3));
            }

            //Set data to collection
            Date.Add(Year);
            // Year was added first, so the columns run year, month, day, which matches the indexes
            // UpdateDays uses and the order of Headers.
            Date.Add(Month);
            Date.Add(Day);
        }

        public interface ILocalize
        {
            void SetLocale(string language);
        }
    }
}
