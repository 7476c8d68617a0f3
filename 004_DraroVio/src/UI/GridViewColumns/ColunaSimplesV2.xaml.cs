/*
 * Shows one data row as up to five labels, each bound through the row's indexer to a field name
 * given to the constructor, with an optional format string. Containers whose label text is empty
 * or blank are hidden. The embedded colSel control gets the page, this column, a two-way binding
 * to the row's "selecionado" field, and one of a word, icon, colour or photo binding. Selection
 * changes recolour layMain after a one-shot 100 ms timer and then raise OnSelecaoAlterada. Taps
 * animate, then pass the row to the page's ColunaSelecionada and then its ColunaTapped.
 */
using System.ComponentModel;
using DraroVio.Dados;
using DraroVio.UI.GridViewColumns.Componentes;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.Neo.Dados;
using Xamarin.Essentials;
using DraroVio.Common.Servicos;

namespace DraroVio.UI.GridViewColumns
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColunaSimplesV2 : ColunaBaseViewV2
    {
        /// <summary>
        /// The setter assigns the base first and then copies the same page into colSel, so the
        /// column and its selection control always share one page.
        /// </summary>
        public override GridPageV2 Pagina
        {
            get => base.Pagina;
            set
            {
                base.Pagina = value;
                colSel.Pagina = value;
            }
        }

        /// <summary>
        /// Background restored on deselection; when null, ColSel_SelecaoAlterada falls back to
        /// Color.Transparent.
        /// </summary>
        public Color? MyColor { get; set; }

        public StackLayout LayMain => layMain;

        public BoxView Linha => linha;

        public StackLayout SL1 => sl1;

        public StackLayout SL2 => sl2;

        public StackLayout SL3 => sl3;

        public StackLayout SL4 => sl4;

        public StackLayout SL5 => sl5;

        public Label Label1 => lbl1;
        public Label Label2 => lbl2;
        public Label Label3 => lbl3;
        public Label Label4 => lbl4;
        public Label Label5 => lbl5;
        /// <summary>
        /// These hold the raw field names, not Binding objects, and stay null for any slot whose
        /// field argument was null.
        /// </summary>
        public string Binding1 { get; set; }
        public string Binding2 { get; set; }
        public string Binding3 { get; set; }
        public string Binding4 { get; set; }
        public string Binding5 { get; set; }

        public Image IconeSync => IconSync;

        public Image Icone => Icon;

        /// <summary>
        /// Every argument may be null. A null field for slots 2 to 5 hides that slot. Slot 1 is
        /// never hidden here and only disappears later through Lbl_PropertyChanged.
        /// </summary>
        public ColunaSimplesV2(string coluna1Campo
                               , string coluna2Campo
                               , string coluna3Campo
                               , string coluna4Campo
                               , string coluna5Campo
                               , string coluna1CampoFormato
                               , string coluna2CampoFormato
                               , string coluna3CampoFormato
                               , string coluna4CampoFormato
                               , string coluna5CampoFormato
                               , string colunaIcone
                               , string colunaCor
                               , string colunaFoto)
        {
            InitializeComponent();

            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                // On iOS the separator line is requested two units tall.
                linha.HeightRequest = 2;
            }

            // The selection control is given a reference back to this column before any of its
            // bindings are set.
            colSel.Coluna = this;

            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                YsToast.Toast("Esse registro não está sincronizado com o servidor.", 6, Acr.UserDialogs.ToastPosition.Top);
                return;
            };

            // Only the sync icon gets this recognizer, so the toast appears only when that icon is
            // tapped.
            IconSync.GestureRecognizers.Add(tap);

            if (coluna1Campo != null)
            {
                // The path "[" + field + "]" binds to the BindingContext's indexer; for example,
                // field "nome" gives "[nome]", which reads row["nome"].
                Binding b1 = new Binding("[" + coluna1Campo + "]");

                if (coluna1CampoFormato != null)
                {
                    b1.StringFormat = coluna1CampoFormato;
                }

                Binding1 = coluna1Campo;

                lbl1.SetBinding(Label.TextProperty, b1);

                // These branches run only when coluna1Campo is set, and exactly one of them binds.
                // With all three null, colSel shows the first field as a word. A photo field wins
                // over everything else. A colour field wins over an icon. An icon is used only
                // when both colour and photo are null.
                if (colunaIcone == null && colunaCor == null && colunaFoto == null)
                {
                    colSel.SetBinding(ColunaSimplesSelecaoV2.PalavraProperty, new Binding("[" + coluna1Campo + "]"));
                }
                else if (colunaCor == null && colunaIcone != null && colunaFoto == null)
                {
                    colSel.SetBinding(ColunaSimplesSelecaoV2.IconProperty, new Binding("[" + colunaIcone + "]"));
                }
                else if (colunaCor != null && colunaFoto == null)
                {
                    colSel.SetBinding(ColunaSimplesSelecaoV2.ColunaCorProperty, new Binding("[" + colunaCor + "]"));
                }
                else if (colunaFoto != null)
                {
                    colSel.SetBinding(ColunaSimplesSelecaoV2.FotoProperty, new Binding("[" + colunaFoto + "]"));
                }

            }

            if (coluna2Campo != null)
            {
                Binding b2 = new Binding("[" + coluna2Campo + "]");

                if (coluna2CampoFormato != null)
                {
                    b2.StringFormat = coluna2CampoFormato;
                }

                Binding2 = coluna2Campo;

                lbl2.SetBinding(Label.TextProperty, b2);
            }
            else
            {
                // Both the container and the label are hidden. Lbl_PropertyChanged only toggles
                // containers, so the label itself stays hidden.
                sl2.IsVisible = false;
                lbl2.IsVisible = false;
            }

            if (coluna3Campo != null)
            {
                Binding b3 = new Binding("[" + coluna3Campo + "]");

                if (coluna3CampoFormato != null)
                {
                    b3.StringFormat = coluna3CampoFormato;
                }

                Binding3 = coluna3Campo;

                lbl3.SetBinding(Label.TextProperty, b3);
            }
            else
            {
                sl3.IsVisible = false;
                lbl3.IsVisible = false;
            }

            if (coluna4Campo != null)
            {
                Binding b4 = new Binding("[" + coluna4Campo + "]");

                if (coluna4CampoFormato != null)
                {
                    b4.StringFormat = coluna4CampoFormato;
                }

                Binding4 = coluna4Campo;

                lbl4.SetBinding(Label.TextProperty, b4);
            }
            else
            {
                sl4.IsVisible = false;
                lbl4.IsVisible = false;
            }

            if (coluna5Campo != null)
            {
                Binding b5 = new Binding("[" + coluna5Campo + "]");

                if (coluna5CampoFormato != null)
                {
                    b5.StringFormat = coluna5CampoFormato;
                }

                Binding5 = coluna5Campo;

                lbl5.SetBinding(Label.TextProperty, b5);
            }
            else
            {
                sl5.IsVisible = false;
                lbl5.IsVisible = false;
            }

            // Two-way, so a selection made in colSel is written back to row["selecionado"].
            colSel.SetBinding(ColunaSimplesSelecaoV2.SelecionadoProperty, new Binding("[selecionado]", BindingMode.TwoWay));

            BackgroundColor = Color.White;

            // Any property change on any of the five labels re-evaluates the visibility of all
            // five containers.
            lbl1.PropertyChanged += Lbl_PropertyChanged;
            lbl2.PropertyChanged += Lbl_PropertyChanged;
            lbl3.PropertyChanged += Lbl_PropertyChanged;
            lbl4.PropertyChanged += Lbl_PropertyChanged;
            lbl5.PropertyChanged += Lbl_PropertyChanged;
        }

        void Lbl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Null, empty and whitespace-only text all count as empty; for example, text "  "
            // hides sl1, and "R$ 5" shows it.
            if (String.IsNullOrEmpty(lbl1.Text) || String.IsNullOrWhiteSpace(lbl1.Text))
            {
                sl1.IsVisible = false;
            }
            else
            {
                sl1.IsVisible = true;
            }

            if (String.IsNullOrEmpty(lbl2.Text) || String.IsNullOrWhiteSpace(lbl2.Text))
            {
                sl2.IsVisible = false;
            }
            else
            {
                sl2.IsVisible = true;
            }

            if (String.IsNullOrEmpty(lbl3.Text) || String.IsNullOrWhiteSpace(lbl3.Text))
            {
                sl3.IsVisible = false;
            }
            else
            {
                sl3.IsVisible = true;
            }

            if (String.IsNullOrEmpty(lbl4.Text) || String.IsNullOrWhiteSpace(lbl4.Text))
            {
                sl4.IsVisible = false;
            }
            else
            {
                sl4.IsVisible = true;
            }

            if (String.IsNullOrEmpty(lbl5.Text) || String.IsNullOrWhiteSpace(lbl5.Text))
            {
                sl5.IsVisible = false;
            }
            else
            {
                sl5.IsVisible = true;
            }
        }

        void ColSel_SelecaoAlterada(object sender, ColunaSimplesSelecaoAlteradaEventArgsV2 e)
        {
            // If the BindingContext is not a YsDataRow, nothing happens: no colour change, no
            // haptic feedback and no OnSelecaoAlterada.
            var coluna = BindingContext as YsDataRow;

            if (coluna != null)
            {
                // The value is compared as text against exactly "true". Any other text, for
                // example "false", takes the deselected branch.
                if (coluna["selecionado"].ToString() == "true")
                {
                    // The callback returns false, so the timer fires only once, 100 ms after the
                    // change, and applies the grid's "CorSelecaoGrid" resource colour.
                    Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                    {
                        layMain.BackgroundColor = (Color)Application.Current.Resources["CorSelecaoGrid"];
                        return false;
                    });
                }
                else
                {
                    Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                    {
                        layMain.BackgroundColor = MyColor ?? Color.Transparent;
                        return false;
                    });
                }

                // Haptic feedback is given only when the selection event reports that it came from
                // a click.
                if (e.FoiClique)
                {
                    Utilities.FeedbackDeImpacto();
                }

                // Raised on every selection change for a YsDataRow context, whether or not it came
                // from a click.
                OnSelecaoAlterada();
            }

        }

        /// <summary>
        /// Because this is async void, callers cannot await it, and exceptions from the awaited
        /// page calls are not returned to the caller.
        /// </summary>
        protected override async void ColunaTapped(object sender, EventArgs e)
        {
            var coluna = BindingContext as YsDataRow;

            if (coluna != null)
            {
                // If any row in the page's DataSource is already selected, colSel is flagged with
                // CliqueEfetuado before the animation starts.
                if (Pagina.DataSource.Where(l => l["selecionado"].ToString() == "true").Count() > 0)
                {
                    colSel.CliqueEfetuado = true;
                }

                // These steps run in sequence: the white tap animation finishes first, then the
                // page records the selected column, then it handles the tap.
                await AnimateOnTapped(Color.White);
                await Pagina.ColunaSelecionada(coluna, this);
                await Pagina.ColunaTapped(coluna);
            }
        }
    }
}
