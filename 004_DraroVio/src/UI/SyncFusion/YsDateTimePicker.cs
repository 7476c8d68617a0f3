using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.SfPicker.XForms;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using OblaTra.Common;
using Xamarin.Forms;

namespace DraroVio.UI.SyncFusion
{
    /// <summary>
    /// Classe de Datetime
    /// </summary>
    public class YsDateTimePicker : SfPicker
    {
        /// <summary>
        /// Interface para definir o idioma
        /// </summary>
        public interface ILocalize
        {
            void SetLocale(string language);
        }

        /// <summary>
        /// Construtor da classe
        /// </summary>
        public YsDateTimePicker()
        {

            // The picker culture is set before anything else because PopulateDateCollection reads
            // month names from CultureInfo.CurrentCulture. Under pt-BR those are Portuguese names
            // such as "março", and the Months and Meses lookups are keyed on those names.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-BR");
            CultureInfo.CurrentCulture = CultureInfo.CreateSpecificCulture("pt-BR");

            // Points the Syncfusion picker at a resource set in this assembly, so it takes its own
            // UI strings from there instead of from its built-in resources.
            PickerResourceManager.Manager = new ResourceManager("RallaDexMovel.Resources.Syncfusion.SfPicker.XForms", GetType().GetTypeInfo().Assembly);

            // Meses maps each full pt-BR month name to its English name, because UpdateDays parses
            // the month with InvariantCulture and "MMMM". Each key must match GetMonthName
            // exactly, including lower case and accents. For example, "março" maps to "march",
            // which gives month 3.
            Meses.Add("janeiro", "january");
            Meses.Add("fevereiro", "february");
            Meses.Add("março", "march");
            Meses.Add("abril", "april");
            Meses.Add("maio", "may");
            Meses.Add("junho", "june");
            Meses.Add("julho", "july");
            Meses.Add("agosto", "august");
            Meses.Add("setembro", "september");
            Meses.Add("outubro", "october");
            Meses.Add("novembro", "november");
            Meses.Add("dezembro", "december");

            // Months maps the three-letter column text, such as "mar", to the full name, such as
            // "março". It is filled in PopulateDateCollection.
            Months = new Dictionary<string, string>();

            Date = new ObservableCollection<object>();
            Day = new ObservableCollection<object>();
            Month = new ObservableCollection<object>();
            Year = new ObservableCollection<object>();
            Hour = new ObservableCollection<object>();
            Minute = new ObservableCollection<object>();
            // Header order must match the column order built in PopulateDateCollection: year,
            // month, day, hour, minute.
            Headers = new ObservableCollection<string>();
            Headers.Add("Ano");
            Headers.Add("Mês");
            Headers.Add("Dia");
            Headers.Add("Hora");
            Headers.Add("Minutos");

            HeaderText = "Data e Hora";
            HeaderTextColor = Color.White;
            PopulateDateCollection();
            ItemsSource = Date;
            ColumnHeaderText = Headers;
            // Each wheel change goes through UpdateDays, which rebuilds the day column and
            // refreshes Data.
            SelectionChanged += CustomDatePicker_SelectionChanged;
            ShowFooter = true;
            ShowHeader = true;
            ShowColumnHeader = true;
            HeaderBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["CorPrimaria"];
            OKButtonTextColor = (Color)Xamarin.Forms.Application.Current.Resources["CorPrimaria"];
            CancelButtonTextColor = (Color)Xamarin.Forms.Application.Current.Resources["CorPrimaria"];
            SelectedItemTextColor = (Color)Xamarin.Forms.Application.Current.Resources["CorPrimaria"];
        }

        private Dictionary<string, string> Meses = new Dictionary<string, string>();

        /// <summary>
        /// Propriedade do tipo dicionário contendo os meses
        /// </summary>
        internal Dictionary<string, string> Months { get; set; }

        /// <summary>
        /// Propriedade do tipo cabeçalho
        /// </summary>
        public ObservableCollection<string> Headers { get; set; }

        /// <summary>
        /// Propriedade do tipo dia
        /// </summary>
        internal ObservableCollection<object> Day { get; set; }

        /// <summary>
        /// Propriedade do tipo mês
        /// </summary>
        internal ObservableCollection<object> Month { get; set; }

        /// <summary>
        /// Propriedade do tipo ano
        /// </summary>
        internal ObservableCollection<object> Year { get; set; }

        /// <summary>
        /// Propriedade do tipo data
        /// </summary>
        public ObservableCollection<object> Date { get; set; }

        /// <summary>
        /// Propriedade do tipo hora
        /// </summary>
        internal ObservableCollection<object> Hour { get; set; }

        /// <summary>
        /// Propriedade do tipo minuto
        /// </summary>
        internal ObservableCollection<object> Minute { get; set; }

        /// <summary>
        /// Propriedade do tipo data
        /// </summary>
        public DateTime Data;

        /// <summary>
        /// Evento que dispara alterações de valores nas propriedades de data.
        /// </summary>
        /// <param name="sender">Objeto que faz o envio da chamada do evento</param>
        /// <param name="e">Evento de Change</param>
        private void CustomDatePicker_SelectionChanged(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            UpdateDays(Date, e);
        }

        /// <summary>
        /// Atualiza os dias.
        /// </summary>
        /// <param name="Date">Data no formato ObservableCollection</param>
        /// <param name="e">Argumentos do evento do tipo CustomDatePicker_SelectionChanged</param>
        public void UpdateDays(ObservableCollection<object> Date, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            // All work is posted to the main thread, so Data is updated after this handler
            // returns, not during it.
            Device.BeginInvokeOnMainThread(() =>
            {
                // The day column is rebuilt only when all five columns are present. Indexes 0, 1
                // and 2 below are year, month and day.
                if (Date.Count == 5)
                {
                    var ischanged = false;
                    // On the first selection, or when the old value is not a filled collection,
                    // ischanged stays false and the day column is left as it is.
                    if (e.OldValue != null && e.NewValue != null)
                    {
                        if (e.OldValue is System.Collections.ObjectModel.ObservableCollection<object> && (e.OldValue as ObservableCollection<Object>).Count > 0)
                        {
                            // The day list is recomputed only when the month or the year changes.
                            // A change of day, hour or minute needs no rebuild.
                            if (!object.Equals((e.OldValue as IList)[1], (e.NewValue as IList)[1]))
                                ischanged = true;
                            if (!object.Equals((e.OldValue as IList)[0], (e.NewValue as IList)[0]))
                                ischanged = true;
                        }
                    }

                    if (ischanged)
                    {
                        var yearDays = new ObservableCollection<object>();
                        // The shown text goes "fev" to "fevereiro" through Months, then to
                        // "february" through Meses, and ParseExact gives month 2. An abbreviation
                        // missing from either dictionary throws KeyNotFoundException.
                        var vMonth = Months[(e.NewValue as IList)[1].ToString()];
                        var month1 = DateTime.ParseExact(Meses[vMonth], "MMMM", System.Globalization.CultureInfo.InvariantCulture).Month;

                        var year = int.Parse((e.NewValue as IList)[0].ToString());
                        // The day count follows the year, so February 2024 gives 29 entries and
                        // February 2023 gives 28. Days are zero-padded to match the initial
                        // column, as in "01" to "09".
                        for (int day = 1; day <= DateTime.DaysInMonth(year, month1); day++)
                        {
                            if (day < 10)
                            {
                                yearDays.Add("0" + day.ToString());
                            }
                            else
                            {
                                yearDays.Add(day.ToString());
                            }
                        }

                        // The new selection is copied so the day can be corrected without changing
                        // e.NewValue.
                        var selectedDate = new ObservableCollection<object>();
                        foreach (var item in e.NewValue as IList)
                        {
                            selectedDate.Add(item);
                        }

                        if (yearDays.Count > 0)
                        {
                            // The day column is replaced in place at index 2 so the wheel shows
                            // the new length.
                            Date.RemoveAt(2);
                            Date.Insert(2, yearDays);
                        }

                        // If the day is still valid it is kept. Otherwise it is clamped to the
                        // last day, so day 31 becomes 30 in April.
                        if ((Date[2] as IList).Contains(selectedDate[2]))
                        {
                            SelectedItem = selectedDate;
                        }
                        else
                        {
                            // If selected day is 31 but yearDays contain only 30 days then set Selecteditem last day
                            selectedDate[2] = (Date[2] as IList)[(Date[2] as IList).Count - 1];
                            // Setting SelectedItem raises SelectionChanged again. On that pass
                            // year and month are the same, so no rebuild happens.
                            SelectedItem = selectedDate;
                        }
                    }
                }

                // This runs whether or not the day column was rebuilt, so Data follows every
                // change of selection.
                var SelecionadoCompleto = (e.NewValue as IList);
                if (SelecionadoCompleto.Count > 4)
                {
                    // This builds text such as "2024/março/05 14:30", the month's full name through
                    // Months. Convert.ToDateTime parses it with the current culture, which the
                    // constructor set to pt-BR.
                    var concatenado = SelecionadoCompleto[0] + "/" + Months[SelecionadoCompleto[1].ToString()] + "/" + SelecionadoCompleto[2] + " " + SelecionadoCompleto[3] + ":" + SelecionadoCompleto[4];
                    try
                    {
                        Data = Convert.ToDateTime(concatenado);
                    }
                    catch (Exception)
                    {
                        // If the text cannot be parsed, Data falls back to the current time
                        // instead of throwing.
                        Data = DateTime.Now;
                    }
                }
            });
        }

        /// <summary>
        /// Método que popula os dias do Ano
        /// </summary>
        private void PopulateDateCollection()
        {
            // The initial day column has the length of the current month. UpdateDays adjusts it
            // once the year or month changes.
            for (int day = 1; day <= DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month); day++)
            {
                if (day < 10)
                {
                    Day.Add("0" + day.ToString());
                }
                else
                {
                    Day.Add(day.ToString());
                }
            }

            // The years offered are 1900 through 2049. The upper bound is exclusive.
            for (int year = 1900; year < 2050; year++)
            {
                Year.Add(year.ToString());
            }

            for (int month = 1; month < 13; month++)
            {
                // Keys are the first three letters of each month name. The ContainsKey check is
                // there because Dictionary.Add throws on a duplicate key.
                if (!Months.ContainsKey(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month).Substring(0, 3)))
                {
                    Months.Add(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month).Substring(0, 3), CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month));
                }

                Month.Add(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month).Substring(0, 3));
            }

            // Column indexes 0, 1 and 2 are relied on by UpdateDays. Hour and minute are appended
            // after them as indexes 3 and 4.
            Date.Add(Year);
            Date.Add(Month);
            Date.Add(Day);
            for (int hour = 0; hour < 24; hour++)
            {
                if (hour < 10)
                {
                    Hour.Add("0" + hour.ToString());
                }
                else
                {
                    Hour.Add(hour.ToString());
                }
            }

            for (int minute = 0; minute < 60; minute++)
            {
                if (minute < 10)
                {
                    Minute.Add("0" + minute.ToString());
                }
                else
                {
                    Minute.Add(minute.ToString());
                }
            }

            Date.Add(Hour);
            Date.Add(Minute);
        }
    }

    /// <summary>
    /// This class wraps either an SfAutoComplete or an SfComboBox inside a text input layout, and
    /// TipoCombo decides which one every member forwards to.
    /// </summary>
    public class YsSFAutoComplete : SfTextInputLayout
    {
        /// <summary>
        /// The constructor that takes a tipo creates only the control of that type and leaves the
        /// other field null. Members that touch the other control, such as Modo when the type is
        /// Combobox, then throw NullReferenceException.
        /// </summary>
        public SfAutoComplete autoComplete;
        public SfComboBox comboBox;

        /// <summary>
        /// Propriedade do tipo string que representa o nome do componente
        /// </summary>
        public string Nome { get; set; }

        /// <summary>
        /// Propriedade do tipo string que retorna o texto do item selecionado
        /// </summary>
        public string Text
        {
            get
            {
                // SelectedItem must be non-null here, because ToString is called on it directly.
                if (TipoCombo == Tipo.Autocomplete)
                    return autoComplete.SelectedItem.ToString();
                else
                    return comboBox.SelectedItem.ToString();
            }
        }

        /// <summary>
        /// Enumerador do tipo <see cref="Tipo"/> que representa o tipo de uma combo (Combobox ou Autocomplete)
        /// </summary>
        public enum Tipo
        {
            Combobox, Autocomplete,
            // Other names the callers use for the same two kinds.
            ComboBox = Combobox, Selecao = Combobox, TODOS_DADOS_LOCAL = Combobox,
            Auto = Autocomplete
        }

        /// <summary>
        /// Propriedade do tipo <see cref="Tipo"/> Retorna ou seta o tipo <see cref="Tipo"/> da combo
        /// </summary>
        public Tipo TipoCombo { get; set; }

        /// <summary>
        /// Propriedade do tipo AutoCompleteMode que retorna ou seta o modo de busca do a combobox autocomplete
        /// </summary>
        public Syncfusion.SfAutoComplete.XForms.AutoCompleteMode Modo { get { return autoComplete.AutoCompleteMode; } set { autoComplete.AutoCompleteMode = value; } }

        /// <summary>
        /// Propriedade do tipo IEnumerable com os itens do datasource
        /// </summary>
        public IEnumerable<object> DataSource
        {
            get
            {
                if (TipoCombo == Tipo.Autocomplete)
                    return autoComplete.DataSource;
                else
                    return comboBox.DataSource;
            }
            set
            {
                if (TipoCombo == Tipo.Autocomplete)
                    autoComplete.DataSource = value;
                else
                    comboBox.DataSource = value;
            }
        }

        /// <summary>
        /// Propriedade do tipo int que retorna o item selecionado
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                if (TipoCombo == Tipo.Autocomplete)
                    return autoComplete.SelectedIndex;
                else
                    return comboBox.SelectedIndex;
            }
            set
            {
                if (TipoCombo == Tipo.Autocomplete)
                    autoComplete.SelectedIndex = value;
                else
                    comboBox.SelectedIndex = value;
            }
        }

        /// <summary>
        /// Returns null when nothing is selected or when the selected item is not a
        /// CampoComboBoxItem.
        /// </summary>
        public DraroVio.UI.Form.CampoComboBoxItem ItemSelecionado
        {
            get
            {
                if (TipoCombo == Tipo.Autocomplete)
                {
                    if ((autoComplete.SelectedItem != null) && (autoComplete.SelectedItem is DraroVio.UI.Form.CampoComboBoxItem))
                        return (DraroVio.UI.Form.CampoComboBoxItem)autoComplete.SelectedItem;
                    return null;
                }
                else
                {
                    if ((comboBox.SelectedItem != null) && (comboBox.SelectedItem is DraroVio.UI.Form.CampoComboBoxItem))
                        return (DraroVio.UI.Form.CampoComboBoxItem)comboBox.SelectedItem;
                    return null;
                }
            }
            set
            {
                if (TipoCombo == Tipo.Autocomplete)
                {
                    if (autoComplete.DataSource != null)
                    {
                        // DataSource must be a List<CampoComboBoxItem>, or the cast throws. Items
                        // are matched on Id compared as strings, and value must not be null. When
                        // no item matches, the current selection stays unchanged.
                        DraroVio.UI.Form.CampoComboBoxItem produto = ((List<DraroVio.UI.Form.CampoComboBoxItem>)autoComplete.DataSource).AsEnumerable().Where(x => x.Id.ToString() == value.Id.ToString()).FirstOrDefault();
                        if (produto != null)
                            autoComplete.SelectedItem = produto;
                    }
                }
                else
                {
                    if (comboBox.DataSource != null)
                    {
                        DraroVio.UI.Form.CampoComboBoxItem produto = ((List<DraroVio.UI.Form.CampoComboBoxItem>)comboBox.DataSource).AsEnumerable().Where(x => x.Id.ToString() == value.Id.ToString()).FirstOrDefault();
                        if (produto != null)
                            comboBox.SelectedItem = produto;
                    }
                }
            }
        }

        /// <summary>
        /// Propriedade do tipo object que retorna o item selecionado
        /// </summary>
        public object SelectedItem
        {
            get
            {
                if (TipoCombo == Tipo.Autocomplete)
                    return autoComplete.SelectedItem;
                else
                    return comboBox.SelectedItem;
            }
            set
            {
                if (TipoCombo == Tipo.Autocomplete)
                    autoComplete.SelectedItem = value;
                else
                    comboBox.SelectedItem = value;
            }
        }

        /// <summary>
        /// Propriedade do tipo string que representa o campo que aparecerá para o usuário na lista de items
        /// </summary>
        public string ItemDisplayBinding
        {
            set
            {
                if (TipoCombo == Tipo.Autocomplete)
                {
                    // The same member path is used for both the text shown and the selected value.
                    autoComplete.DisplayMemberPath = value;
                    autoComplete.SelectedValuePath = value;
                }
                else
                {
                    comboBox.DisplayMemberPath = value;
                    comboBox.SelectedValuePath = value;
                }
            }
        }

        /// <summary>
        /// Propriedade do tipo ComboSelectionChanged  que representa o chamado ao evento de seleção.
        /// </summary>
        public SfComboBox.SelectionChangedEventHandler ComboSelectionChanged
        {
            // This setter only adds a handler. Each assignment adds another one, and none is ever
            // removed.
            set { comboBox.SelectionChanged += value; }
        }

        /// <summary>
        /// Propriedade do tipo ACSelectionChanged  que representa o chamado ao evento de seleção.
        /// </summary>
        public SfAutoComplete.SelectionChangedEventHandler ACSelectionChanged
        {
            set { autoComplete.SelectionChanged += value; }
        }

        /// <summary>
        /// propriedade do tipo string que representa o rotulo
        /// </summary>
        public string Rotulo
        {
            get { return this.Hint; }
            set { this.Hint = value; }
        }

        /// <summary>
        /// propriedade do tipo booleana que indica se o campo é obrigatório
        /// </summary>
        public bool Obrigatorio { get; set; }

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="tipo">Tipo da combo; autocomplete ou combobox</param>
        public YsSFAutoComplete(Tipo tipo = Tipo.Combobox)
        {
            this.ContainerType = ContainerType.Filled;
            this.TipoCombo = tipo;
            if (tipo == Tipo.Autocomplete)
            {
                autoComplete = new SfAutoComplete();
                autoComplete.ShowClearButton = false;
                autoComplete.MaximumDropDownHeight = 300;
                this.InputView = autoComplete;
                // The platforms get different heights: 23 on iOS and 55 elsewhere.
                if (Device.RuntimePlatform == Device.iOS)
                    autoComplete.HeightRequest = 23;
                else
                    autoComplete.HeightRequest = 55;
                autoComplete.SelectionChanged += AutoComplete_SelectionChanged;
            }
            else
            {
                comboBox = new SfComboBox();
                comboBox.ShowClearButton = false;
                comboBox.MaximumDropDownHeight = 300;
                this.InputView = comboBox;
                if (Device.RuntimePlatform == Device.iOS)
                    comboBox.HeightRequest = 23;
                else
                    comboBox.HeightRequest = 55;
                comboBox.SelectionChanged += ComboBox_SelectionChanged; ;
            }
        }

        private void AutoComplete_SelectionChanged(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
        {
        }

        public void ComboBox_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Construtor padrão da classe.
        /// </summary>
        public YsSFAutoComplete()
        {
            // The parameterless constructor creates both controls but shows only the combo box.
            // The auto-complete control gets no height and no selection handler.
            this.ContainerType = ContainerType.Filled;
            this.TipoCombo = Tipo.Combobox;
            comboBox = new SfComboBox();
            autoComplete = new SfAutoComplete();
            this.InputView = comboBox;
            autoComplete.ShowClearButton = false;
            comboBox.ShowClearButton = false;
            if (Device.RuntimePlatform == Device.iOS)
                comboBox.HeightRequest = 23;
            else
                comboBox.HeightRequest = 55;
        }
    }

    /// <summary>
    /// Classe que representa campos de CEP em telas XAMARIN
    /// </summary>
    public class YsSFCep : YsSFNumericBox
    {
        /// <summary>
        /// Construtor da composição
        /// </summary>
        public YsSFCep()
        {
            // On leaving the field, the CEP is formatted with a hyphen. On entering it, the hyphen
            // is removed so only digits are edited.
            this.entry.Unfocused += async (sender, e) =>
            {
                await AjustarCampo(this);
            };

            this.entry.Focused += Entry_Focused;
        }

        /// <summary>
        /// Ajusta o componente ao atribuição do parent
        /// </summary>
        protected async override void OnParentSet()
        {
            base.OnParentSet();
            // Formats the value once the field is attached, so a value set in code appears already
            // formatted.
            await AjustarCampo(this);
        }

        /// <summary>
        /// Método para lidar com o autopreenchimento do componente
        /// </summary>
        /// <param name="sender">Tipo de evento</param>
        /// <param name="e">Argumentos do evento</param>
        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            // While editing, the field allows only the 8 digits. The formatted value needs 9
            // characters and is allowed in AjustarCampo.
            this.MaxLength = 8;
            var textBox = ((Entry)sender).Text;
            if (!string.IsNullOrWhiteSpace(textBox) && textBox.Contains("-"))
            {
                textBox = textBox.Replace("-", "").Replace("(", "").Replace(")", "").Replace("+", "").Replace(" ", "").Replace("*", "");
                ((Entry)sender).Text = textBox;
            }
        }

        /// <summary>
        /// Método que faz o ajuste do campo baseado nas propriedades do componente
        /// </summary>
        /// <param name="sender">Tipo de evento</param>
        private async Task AjustarCampo(object sender)
        {
            // MaxLength is raised to 9 before the text is set, so that the hyphen fits.
            this.MaxLength = 9;
            var textBox = ((YsSFTextBox)sender).Text;
            if (!string.IsNullOrWhiteSpace(textBox))
            {
                if (textBox.Contains("-") || textBox.Contains(" ") || textBox.Contains("*") || textBox.Contains("#") || textBox.Contains("+") || textBox.Contains("(") || textBox.Contains(")"))
                {
                    // Masking and separator characters are stripped so that only the digits are
                    // counted.
                    textBox = textBox.Replace("-", "").Replace("(", "").Replace(")", "").Replace("+", "").Replace(" ", "").Replace("*", "");
                    ((YsSFTextBox)sender).Text = textBox;
                }
            }

            if (!string.IsNullOrWhiteSpace(textBox))
            {
                // Exactly 8 digits become "01310-100" from "01310100". Any other length clears the
                // field.
                if (textBox.Length == 8 && !textBox.Contains("-"))
                    textBox = textBox.Insert(5, "-");
                else
                    textBox = "";

                ((YsSFTextBox)sender).Text = textBox;
            }
        }
    }

    /// <summary>
    /// Classe que representa campos de CPF em telas XAMARIN
    /// </summary>
    public class YsSFCnpjCpf : YsSFNumericBox
    {
        /// <summary>
        /// Construtor padrão da classe.
        /// </summary>
        public YsSFCnpjCpf()
        {
            // On leaving the field the number is masked as CPF or CNPJ. On entering it, the mask
            // is removed.
            this.entry.Unfocused += async (sender, e) =>
            {
                await ajustarCampo(this);
            };

            this.entry.Focused += Entry_Focused;

            this.entry.TextChanged += YsCpf_TextChanged;
        }

        /// <summary>
        /// Ajustador do componente ao Parent set. Chama a ajustarCampo
        /// </summary>
        protected async override void OnParentSet()
        {
            base.OnParentSet();
            await ajustarCampo(this);
        }

        /// <summary>
        /// Propriedade do tipo PlaceHolder
        /// </summary>
        public string PlaceHolder { get; set; }

        /// <summary>
        /// Método que faz o ajuste do campo baseado nas propriedades do componente
        /// </summary>
        /// <param name="sender">Tipo de evento</param>
        private void YsCpf_TextChanged(object sender, TextChangedEventArgs e)
        {
            string cpfCnpj = ((Entry)sender).Text;

            // Validações de entrada
            cpfCnpj = cpfCnpj.Replace("-", "").Replace("/", "").Replace(".", "");

            // Máximo de 14 cracteres
            if (cpfCnpj.Length > 14)
            {
                // Writing Text back raises TextChanged again. By then the value is within the
                // limit, so nothing else changes.
                cpfCnpj = cpfCnpj.Remove(14);
                ((Entry)sender).Text = cpfCnpj;
            }
        }

        /// <summary>
        /// Método para lidar com o autopreenchimento do componente
        /// </summary>
        /// <param name="sender">Tipo de evento</param>
        /// <param name="e">Argumentos do evento</param>
        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            var cpfCnpj = ((Entry)sender).Text;
            if (!string.IsNullOrWhiteSpace(cpfCnpj) && cpfCnpj.Contains("."))
            {
                cpfCnpj = cpfCnpj.Replace(".", "").Replace("/", "").Replace("-", "");
                ((Entry)sender).Text = cpfCnpj;
            }
        }

        /// <summary>
        /// Método que faz o ajuste do campo baseado nas propriedades do componente
        /// </summary>
        /// <param name="sender">Tipo de evento</param>
        public async Task ajustarCampo(object sender)
        {
            // The placeholder is saved and restored around the reformatting.
            PlaceHolder = ((YsSFCnpjCpf)sender).Placeholder;
            string cpfCnpj = ((YsSFCnpjCpf)sender).Text;
            if (!string.IsNullOrWhiteSpace(cpfCnpj) && cpfCnpj.Contains("."))
            {
                cpfCnpj = cpfCnpj.Replace(".", "").Replace("/", "").Replace("-", "");
                ((YsSFCnpjCpf)sender).Text = cpfCnpj;
            }


            if (!string.IsNullOrWhiteSpace(cpfCnpj))
            {
                // 11 digits are formatted as CPF. Inserting from the right keeps the earlier
                // indexes valid: "12345678901" becomes "123.456.789-01".
                if (cpfCnpj.Length == 11 && !cpfCnpj.Contains("."))
                {
                    cpfCnpj = cpfCnpj.Insert(9, "-").Insert(6, ".").Insert(3, ".");
                    ((YsSFCnpjCpf)sender).Placeholder = PlaceHolder;
                }
                else
                if (cpfCnpj.Length == 14 && !cpfCnpj.Contains("."))
                {
                    // 14 digits are formatted as CNPJ: "12345678000195" becomes
                    // "12.345.678/0001-95". Any other length is left unformatted.
                    cpfCnpj = cpfCnpj.Insert(12, "-").Insert(8, "/").Insert(5, ".").Insert(2, ".");
                    ((YsSFCnpjCpf)sender).Placeholder = PlaceHolder;
                }

                ((YsSFCnpjCpf)sender).Text = cpfCnpj;
            }
        }
    }

    /// <summary>
    /// Classe que representa edição de campos como monetários em telas XAMARIN
    /// </summary>
    public class YsSFCurrencyBox : YsSFTextBox
    {
        /// <summary>
        /// Construtor padrão da classe.
        /// </summary>
        public YsSFCurrencyBox()
        {
            entry.Keyboard = Keyboard.Numeric;
            entry.TextChanged += YsCurrencyBox_TextChanged;
            entry.Focused += Entry_Focused;
            entry.Unfocused += Entry_Unfocused;
        }

        /// <summary>
        /// Evento de alteração de focagem do Leave
        /// </summary>
        /// <param name="sender">Tipo de evento</param>
        /// <param name="e">argumento do evento</param>
        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            focado = false;
        }

        /// <summary>
        /// Evento de alteração de focagem do Enter
        /// </summary>
        /// <param name="sender">Tipo de evento</param>
        /// <param name="e">argumento do evento</param>
        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            focado = true;
        }

        /// <summary>
        /// Ajustador do componente ao Parent set
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // The value is rendered only on the first parent set, so the field starts at "0,00" or
            // at the value set in code before it was attached.
            if (!valorPreenchidoPrimaraVez)
            {
                valorPreenchidoPrimaraVez = true;
                preencherValor();
            }
        }

        /// <summary>
        /// Propriedade do tipo booleana que indica se o valor já foi preenchido pela primeira vez
        /// </summary>
        private bool valorPreenchidoPrimaraVez;

        /// <summary>
        /// Propriedade do tipo booleana que retorna se o campo está sendo ajustado ou não
        /// </summary>
        private bool ajustandoValor;

        /// <summary>
        /// Propriedade do tipo booleana que retorna se o campo foi focado ou não
        /// </summary>
        private bool focado;

        /// <summary>
        /// Método que faz o ajuste do campo baseado nas propriedades do componente
        /// </summary>
        /// <param name="sender">Tipo de evento</param>
        /// <param name="e">argumentos do evento</param>
        private void YsCurrencyBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // TextChanged events caused by preencherValor are skipped through this flag.
                // Without it, each re-render would shift the value again.
                if (ajustandoValor)
                {
                    ajustandoValor = false;
                    return;
                }

                // Typing a digit shifts the value up one place. "12,34" plus "5" reads as 12.345,
                // times 10 gives 123.45, shown as "123,45".
                if (e.NewTextValue.Length > e.OldTextValue.Length && focado)
                {
                    if (decimal.TryParse(Text, NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands, ptBr, out decimal novo))
                    {
                        novo = novo * (decimal)10;
                        valorAtual = novo;
                        preencherValor();
                    }
                }
                else if (e.NewTextValue.Length < e.OldTextValue.Length && focado && decimal.TryParse(e.NewTextValue, NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands, ptBr, out decimal novo2))
                {
                    // Deleting shifts the value down one place. "12,3" reads as 12.3, divided by
                    // 10 gives 1.23, shown as "1,23".
                    novo2 = novo2 / (decimal)10;
                    valorAtual = novo2;
                    preencherValor();
                }
            }
            catch (Exception)
            {
                // If the handling above throws, such as on a null old text, the new text is parsed
                // and used as it is, without shifting.
                if (e.NewTextValue.Length > (e.OldTextValue ?? string.Empty).Length && decimal.TryParse(e.NewTextValue, NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands, ptBr, out decimal novo))
                {
                    valorAtual = novo;
                    preencherValor();
                }
            }
        }

        /// <summary>
        /// Propriedade do tipo decimal que retorna o valor atual
        /// </summary>
        private decimal valorAtual;
        public int CasasDecimais { get; set; } = 2;
        /// <summary>
        /// pt-BR is fixed here, so the comma is the decimal separator and the point groups
        /// thousands, whatever the device culture.
        /// </summary>
        CultureInfo ptBr = new CultureInfo("pt-BR");

        /// <summary>
        /// Método que preenche o valor do campo
        /// </summary>
        private void preencherValor()
        {
            var novoTexto = valorAtual.ToString(string.Format("F{0}", this.CasasDecimais), ptBr);
            ajustandoValor = Text != novoTexto;

            // With CasasDecimais = 2, the value 1234.5 is shown as "1234,50".
            Text = novoTexto;
        }

        /// <summary>
        /// Propriedade do tipo decimal que retorna ou seta o valor atual
        /// </summary>
        public decimal? Valor
        {
            get { return valorAtual; }
            set
            {
                // Null is stored as zero, so the getter never returns null.
                if (value != null)
                    valorAtual = (decimal)value;
                else
                    valorAtual = (decimal)0;

                preencherValor();
            }
        }
    }

    /// <summary>
    /// Classe que representa campos tipo data em telas XAMARIN
    /// </summary>
    public class YsSFDateBox : YsSFTextBox
    {
        /// <summary>
        /// Construtor padrão da classe
        /// </summary>
        public YsSFDateBox()
        {
            picker = new DatePicker();
            // The date picker is given a height request of 500.
            picker.HeightRequest = 500;
            this.InputView = picker;
            this.LeadingViewPosition = ViewPosition.Outside;
            this.LeadingView = new Label
            {
                Text = "🗓",
            };
        }

        private DatePicker picker;

        /// <summary>
        /// Propriedade do tipo data que retorna ou seta a data
        /// </summary>
        public DateTime Data { get { return this.picker.Date; } set { this.picker.Date = value; } }

        /// <summary>
        /// Propriedade do tipo data máxima que retorna ou seta a data máxima
        /// </summary>
        public DateTime DataMax { get { return this.picker.MaximumDate; } set { this.picker.MaximumDate = value; } }

        /// <summary>
        /// Propriedade do tipo data mínima que retorna ou seta a data mínima
        /// </summary>
        public DateTime DataMin { get { return this.picker.MinimumDate; } set { this.picker.MinimumDate = value; } }
    }

    /// <summary>
    /// Classe que representa campos tipo "Edição de texto" em telas XAMARIN
    /// </summary>
    public class YsSFEditor : YsSFTextBox
    {
        /// <summary>
        /// Construtor padrão da classe
        /// </summary>
        public YsSFEditor()
        {
            Editor = new Editor();
            this.InputView = Editor;
        }

        /// <summary>
        /// Propriedade do tipo "Editor" Que represente o campo de texto em formato de blocket de notas
        /// </summary>
        private Editor Editor;

        /// <summary>
        /// Propriedade do tipo double que retorna ou seta a altura do Editor
        /// </summary>
        public double Altura { get { return this.Editor.HeightRequest; } set { this.Editor.HeightRequest = value; } }
    }

    /// <summary>
    /// Classe que representa campos tipo numéricos em telas XAMARIN
    /// </summary>
    public class YsSFNumericBox : YsSFTextBox
    {
        /// <summary>
        /// Construtor padrão da classe
        /// </summary>
        public YsSFNumericBox()
        {
            this.Keyboard = Keyboard.Numeric;
        }

        /// <summary>
        /// Propriedade do tipo decimal? que retorna o valor numérico do campo
        /// </summary>
        public decimal? Valor
        {
            get
            {
                string texto = Text;

                // The text is accepted only as digits with at most one comma that is followed by
                // at least one digit, such as "12,5". Convert.ToDecimal then reads it as pt-BR,
                // so "12,5" gives 12.5. Anything else gives null.
                if (!string.IsNullOrWhiteSpace(texto) && System.Text.RegularExpressions.Regex.IsMatch(texto, @"^\d*\,?\d+$"))
                    return Convert.ToDecimal(Text, new CultureInfo("pt-BR"));
                return null;
            }
        }
    }
}
