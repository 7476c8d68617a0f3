/*
 * A list cell that shows up to five fields of a row, each bound through an indexer path "[campo]"
 * with an optional StringFormat, plus a selection control, colSel, whose display mode depends on
 * which of the icon, colour and photo columns are given. The constructor builds the bindings and
 * hides unused slots. After that, each label property change re-checks all five slots so that
 * blank values collapse. Selection is stored two-way in the row's "selecionado" entry. When it
 * changes, the main layout background is updated on a 100 ms timer and SelecaoAlterada is raised.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.Dados;
using DraroVio.UI.Extensions;
using DraroVio.UI.GridViewColumns.Componentes;

namespace DraroVio.UI.GridViewColumns
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColunaSimples : ColunaBaseView
    {
        /// <summary>
        /// Keeps colSel's page the same as the cell's, so the selection control talks to the same
        /// page.
        /// </summary>
        public override GridPage Pagina { get => base.Pagina; set
            {
                base.Pagina = value;
                colSel.Pagina = value;
            }
        }

        /// <summary>
        /// Background used when the row is deselected; null falls back to Transparent.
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
        /// Raw field names without brackets, kept for callers; each stays null when its slot is
        /// unused.
        /// </summary>
        public string Binding1 { get; set; }
        public string Binding2 { get; set; }
        public string Binding3 { get; set; }
        public string Binding4 { get; set; }
        public string Binding5 { get; set; }

        public Image IconeSync => IconSync;
        public Image Icone => Icon;

        public ColunaSimples(string coluna1Campo,
                             string coluna2Campo, 
                             string coluna3Campo,
                             string coluna4Campo, 
                             string coluna5Campo, 
                             string coluna1CampoFormato, 
                             string coluna2CampoFormato,
                             string coluna3CampoFormato,
                             string coluna4CampoFormato, 
                             string coluna5CampoFormato,
                             string colunaIcone,
                             string colunaCor,
                             string colunaFoto)
        {
            InitializeComponent();
            // Only iOS gets the thicker separator line.
            if (Device.RuntimePlatform == "iOS")
            {
                linha.HeightRequest = 2;
            }
            colSel.Coluna = this;

            // Tapping the sync icon shows a fixed message as a toast for six seconds at the bottom
            // of the screen.
            var noSyncTapped = new TapGestureRecognizer();
            noSyncTapped.Tapped += (s, e) =>
            {
                YsToast.Toast("Esse registro não está sincronizado com o servidor.", 6, ToastPosition.Bottom);
            };
            IconeSync.GestureRecognizers.Add(noSyncTapped);


            // Slot 1 has no else branch, so sl1 stays visible until Lbl_PropertyChanged runs. The
            // colSel display mode is chosen only inside this block, so with no field 1 none of
            // these bindings is made.
            if (coluna1Campo != null)
            {
                // For example, coluna1Campo "nome" gives the path "[nome]", which reads the row
                // through its string indexer.
                var b1 = new Binding($"[{coluna1Campo}]");

                if (coluna1CampoFormato != null)
                {
                    b1.StringFormat = coluna1CampoFormato;
                }

                Binding1 = coluna1Campo;

                lbl1.SetBinding(Label.TextProperty, b1);
                
                // Mode choice, for example: only an icon column "ic" binds IconProperty to "[ic]".
                // If a colour and a photo are both given, the photo wins because the colour branch
                // requires colunaFoto to be null. If all three are null, colSel shows field 1's
                // value as its word.
                if (colunaIcone == null && colunaCor == null && colunaFoto == null)
                {
                    colSel.SetBinding(ColunaSimplesSelecao.PalavraProperty, new Binding($"[{coluna1Campo}]"));
                }
                else if(colunaCor == null && colunaIcone != null && colunaFoto == null)
                {
                    colSel.SetBinding(ColunaSimplesSelecao.IconProperty, new Binding($"[{colunaIcone}]"));
                }
                else if (colunaCor != null && colunaFoto == null)
                {
                    colSel.SetBinding(ColunaSimplesSelecao.ColunaCorProperty, new Binding($"[{colunaCor}]"));
                }
                else if(colunaFoto != null)
                {
                    colSel.SetBinding(ColunaSimplesSelecao.FotoProperty, new Binding($"[{colunaFoto}]"));
                }
            }

            if (coluna2Campo != null)
            {
                var b2 = new Binding($"[{coluna2Campo}]");

                if (coluna2CampoFormato != null)
                {
                    b2.StringFormat = coluna2CampoFormato;
                }

                Binding2 = coluna2Campo;

                lbl2.SetBinding(Label.TextProperty, b2);
            }
            else
            {
                // Both the container and the label are hidden, so an unused slot takes no space.
                sl2.IsVisible = false;
                lbl2.IsVisible = false;
            }

            if (coluna3Campo != null)
            {
                var b3 = new Binding($"[{coluna3Campo}]");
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
                var b4 = new Binding($"[{coluna4Campo}]");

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
                var b5 = new Binding($"[{coluna5Campo}]");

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


            // TwoWay, so a toggle inside colSel writes back to row["selecionado"], which
            // ColSel_SelecaoAlterada and ColunaTapped then read.
            colSel.SetBinding(ColunaSimplesSelecao.SelecionadoProperty, new Binding($"[selecionado]", BindingMode.TwoWay));
            BackgroundColor = Color.White;

            // Subscribes to every property change, not only Text, and the handler re-checks all
            // five slots on each call.
            lbl1.PropertyChanged += Lbl_PropertyChanged;
            lbl2.PropertyChanged += Lbl_PropertyChanged;
            lbl3.PropertyChanged += Lbl_PropertyChanged;
            lbl4.PropertyChanged += Lbl_PropertyChanged;
            lbl5.PropertyChanged += Lbl_PropertyChanged;
        }

        private void Lbl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Text that is null, empty or only whitespace hides the slot; any other text shows it
            // again, so visibility follows the bound value as rows change.
            if (string.IsNullOrEmpty(lbl1.Text) || string.IsNullOrWhiteSpace(lbl1.Text))
            {
                sl1.IsVisible = false;
            }
            else
            {
                sl1.IsVisible = true;
            }
            if (string.IsNullOrEmpty(lbl2.Text) || string.IsNullOrWhiteSpace(lbl2.Text))
            {
                sl2.IsVisible = false;
            }
            else
            {
                sl2.IsVisible = true;
            }
            if (string.IsNullOrEmpty(lbl3.Text) || string.IsNullOrWhiteSpace(lbl3.Text))
            {
                sl3.IsVisible = false;
            }
            else
            {
                sl3.IsVisible = true;
            }
            if (string.IsNullOrEmpty(lbl4.Text) || string.IsNullOrWhiteSpace(lbl4.Text))
            {
                sl4.IsVisible = false;
            }
            else
            {
                sl4.IsVisible = true;
            }
            if (string.IsNullOrEmpty(lbl5.Text) || string.IsNullOrWhiteSpace(lbl5.Text))
            {
                sl5.IsVisible = false;
            }
            else
            {
                sl5.IsVisible = true;
            }
        }

        /// <summary>
        /// Only the exact string "true" counts as selected; any other value takes the deselected
        /// branch.
        /// </summary>
        private void ColSel_SelecaoAlterada(object sender, ColunaSimplesSelecaoAlteradaEventArgs e)
        {
            var yrow = this.BindingContext as YsDataRow;

            if (yrow != null)
            {
                if (yrow["selecionado"].ToString() == "true")
                {
                    // The colour change waits 100 ms on the UI timer, and returning false makes it
                    // run once.
                    Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                    {
                        layMain.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["CorSelecaoGrid"];

                        return false;
                    });
                }
                else
                {
                    Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                    {
                        // Restores MyColor if it is set, otherwise Transparent.
                        layMain.BackgroundColor = MyColor != null ? MyColor.GetValueOrDefault() : Color.Transparent;

                        return false;
                    });
                }

                // Haptic feedback is given only when the change came from a click.
                if(e.FoiClique)
                {
                    //FEEDBACK
                    Utilities.FeedbackDeImpacto();
                }

                // Raised right after the timers are scheduled, so handlers run before the new
                // background colour is applied.
                this.OnSelecaoAlterada();
            }
        }

        /// <summary>
        /// Replaces the base tap handling: no haptic feedback here, and after the flash the page
        /// gets ColunaSelecionada first and then ColunaTapped.
        /// </summary>
        protected override async void ColunaTapped(object sender, EventArgs e)
        {
            var yrow = this.BindingContext as YsDataRow;
            if (yrow != null)
            {
                // Where is lazy, so Count() walks the whole DataSource on each tap.
                var listaSelecionados = Pagina.DataSource.Where(l => l["selecionado"].ToString() == "true");

                // CliqueEfetuado is set only when at least one row is already selected; with none
                // selected, the flag is left as it is.
                if(listaSelecionados.Count() > 0)
                {
                    colSel.CliqueEfetuado = true;
                }

                //TAP DA COLUNA
                await AnimateOnTapped(Color.White);

                //AO SELECIONAR A COLUNA
                await Pagina.ColunaSelecionada(yrow, this);

                //AO PESSIONAR A COLUNA
                await Pagina.ColunaTapped(yrow);
            }
        }
    }
}
