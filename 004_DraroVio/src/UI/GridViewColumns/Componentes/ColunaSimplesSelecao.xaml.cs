/*
 * A round selection marker for a grid row. Its bindable properties each have a change callback
 * that rewrites the button `btnSel` or the image `imgFoto`. `Palavra` and `Icon` set the text and
 * a colour picked by the text's first character, `ColunaCor` sets a fixed colour and `Foto` sets a
 * picture. `Selecionado` holds "true" or "false" as text. A tap toggles it, and a binding can
 * change it too. Either way `SetarSelecionado` runs, animates the icon and raises
 * `SelecaoAlterada`. `CliqueEfetuado` is the shared flag that tells that callback whether the
 * change came from a tap, so only taps play the full check animation.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraroVio.UI.GridViewColumns.Componentes
{
    /// <summary>
    /// Selection marker of a grid row (UI grids): a round button with the row's first letter, an
    /// icon text, a colour or a photo, that turns into a check mark when the row is selected. The
    /// report grids have their own copy (DraroVio.Relatorio.GridViewColumns.Componentes).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColunaSimplesSelecao : ContentView
    {
        /// <summary>
        /// The event arguments carry `FoiClique`, so listeners can tell a user's tap from a change
        /// pushed in by a binding.
        /// </summary>
        public delegate void SelecaoAlteradaDelegate(object sender, ColunaSimplesSelecaoAlteradaEventArgs e);
        public event SelecaoAlteradaDelegate SelecaoAlterada;

        /// <summary>
        /// The value is a string, not a bool: only the exact text "false" counts as unselected.
        /// Two-way binding means a tap writes the new value back to the bound row.
        /// </summary>
        public static readonly BindableProperty SelecionadoProperty = BindableProperty.Create("Selecionado", typeof(string), typeof(ColunaSimplesSelecao), null, BindingMode.TwoWay, null, SetarSelecionado);
        public static readonly BindableProperty PalavraProperty = BindableProperty.Create("Palavra", typeof(string), typeof(ColunaSimplesSelecao), null, BindingMode.TwoWay, null, PalavraMudou);
        public static readonly BindableProperty IconProperty = BindableProperty.Create("Icon", typeof(string), typeof(ColunaSimplesSelecao), null, BindingMode.TwoWay, null, IconeMudou);
        public static readonly BindableProperty ColunaCorProperty = BindableProperty.Create("ColunaCor", typeof(string), typeof(ColunaSimplesSelecao), null, BindingMode.OneWay, null, CorMudou);
        public static readonly BindableProperty FotoProperty = BindableProperty.Create("Foto", typeof(string), typeof(ColunaSimplesSelecao), null, BindingMode.OneWay, null, FotoMudou);

        /// <summary>
        /// Set by `btnSel_Clicked` just before it selects the row. `SetarSelecionado` reads it and
        /// clears it once it has played the tap animation.
        /// </summary>
        public bool CliqueEfetuado { get; set; }

        public string Selecionado
        {
            get => (string)GetValue(SelecionadoProperty);
            set => SetValue(SelecionadoProperty, value);
        }

        public string Palavra
        {
            get => (string)GetValue(PalavraProperty);
            set => SetValue(PalavraProperty, value);
        }

        /// <summary>
        /// While this is null, or its `SelecaoAtiva` is false, selection changes animate nothing
        /// and raise no event.
        /// </summary>
        public GridPage Pagina { get; set; }
        public ColunaSimples Coluna { get; set; }

        public ColunaSimplesSelecao()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This callback is async void, so `SetValue` returns before the fades finish, and
        /// `SelecaoAlterada` fires only after the awaited fade.
        /// </summary>
        private static async void SetarSelecionado(BindableObject bindable, object oldvalue, object newvalue)
        {
            var sel = (ColunaSimplesSelecao)bindable;
            // The flag is copied first because the selected branch clears it before the event is
            // raised.
            var foiClique = sel.CliqueEfetuado;
            if (sel.Pagina == null || !sel.Pagina.SelecaoAtiva || newvalue == null)
                return;

            // Any non-null value other than "false", such as "true", takes the selected branch.
            if (newvalue.ToString() == "false")
            {
                // Frame 0 is the icon's starting frame. The button then fades back to full opacity
                // over 100 ms.
                sel.avwIcone.PlayFrameSegment(startFrame: 0, endFrame: 0);
                await sel.btnSel.FadeTo(1, 100, null);
            }
            else
            {
                await sel.btnSel.FadeTo(0, 50, null);
                if (!sel.CliqueEfetuado)
                {
                    // A selection arriving through a binding jumps straight to the last frame, 20,
                    // with no animation.
                    sel.avwIcone.PlayFrameSegment(startFrame: 20, endFrame: 20);
                }
                else
                {
                    // A tap plays frames 0 to 20, and the flag is cleared so the next
                    // binding-driven change is not mistaken for a tap.
                    sel.avwIcone.PlayFrameSegment(startFrame: 0, endFrame: 20);
                    sel.CliqueEfetuado = false;
                }
            }

            // The event is raised for both selecting and deselecting. The sender is this control.
            sel.SelecaoAlterada?.Invoke(bindable, new ColunaSimplesSelecaoAlteradaEventArgs { FoiClique = foiClique });
        }

        /// <summary>Background colour by the first letter or digit of a text.</summary>
        private static Color CorDaLetra(string texto)
        {
            // The text must have a non-space character, or `Substring` throws; callers check this
            // first. Example: " élio" becomes "élio", then "É", then "E", which is in "ABCDE12"
            // and gives orange (232,129,56). Letters U–Z, the digits 0 and 9, and symbols fall
            // through to purple.
            var letra = Utilities.RemoveDiacritics(texto.Replace(" ", string.Empty).Substring(0, 1).ToUpper());
            if ("ABCDE12".Contains(letra)) return Color.FromRgb(232, 129, 56);
            if ("FGHIJ34".Contains(letra)) return Color.FromRgb(84, 132, 235);
            if ("KLMNO56".Contains(letra)) return Color.FromRgb(224, 74, 154);
            if ("PQRST78".Contains(letra)) return Color.FromRgb(88, 163, 92);
            return Color.FromRgb(148, 73, 235);
        }

        private static void PalavraMudou(BindableObject bindable, object oldvalue, object newvalue)
        {
            var texto = Convert.ToString(newvalue);
            // A null value becomes "" through `Convert.ToString`, so null, empty or all-space
            // words leave the marker unchanged.
            if (newvalue == oldvalue || texto.Replace(" ", string.Empty) == "")
                return;

            var sel = (ColunaSimplesSelecao)bindable;
            // Example: "ana" shows "A" on an orange background.
            sel.btnSel.Text = Utilities.RemoveDiacritics(texto.Replace(" ", string.Empty).Substring(0, 1).ToUpper());
            sel.btnSel.BackgroundColor = CorDaLetra(texto);
        }

        private static void IconeMudou(BindableObject bindable, object oldvalue, object newvalue)
        {
            var texto = Convert.ToString(newvalue);
            if (newvalue == oldvalue || texto.Replace(" ", string.Empty) == "")
                return;

            var sel = (ColunaSimplesSelecao)bindable;
            // The whole icon text is shown at size 14, not just its first letter. Whichever of
            // `Palavra` and `Icon` changed last decides the text and colour.
            sel.btnSel.Text = texto;
            sel.btnSel.FontSize = 14;
            sel.btnSel.BackgroundColor = CorDaLetra(texto);
        }

        /// <summary>The row's colour column (e.g. "#04724D") fills the marker, with no letter.</summary>
        private static void CorMudou(BindableObject bindable, object oldvalue, object newvalue)
        {
            var texto = Convert.ToString(newvalue);
            if (string.IsNullOrWhiteSpace(texto))
                return;

            var sel = (ColunaSimplesSelecao)bindable;
            // The letter is removed, so only the colour shows.
            sel.btnSel.Text = string.Empty;
            try
            {
                sel.btnSel.BackgroundColor = Color.FromHex(texto.Trim());
            }
            catch (Exception)
            {
                // If `FromHex` throws on the text, the marker falls back to the colour chosen by
                // the text's first character.
                sel.btnSel.BackgroundColor = CorDaLetra(texto);
            }
        }

        /// <summary>The row's photo column (a URL or a file) shows over the marker.</summary>
        private static void FotoMudou(BindableObject bindable, object oldvalue, object newvalue)
        {
            var sel = (ColunaSimplesSelecao)bindable;
            // Only the part before the first comma is used: "a.jpg, b.jpg" gives "a.jpg". A null
            // value becomes "", which hides the image.
            var caminho = Convert.ToString(newvalue)?.Split(',')[0].Trim();
            if (string.IsNullOrEmpty(caminho))
            {
                sel.imgFoto.IsVisible = false;
                return;
            }

            // Any path starting with "http" (this includes "https"), in any letter case, is loaded
            // as a URI. Anything else is loaded as a file.
            sel.imgFoto.Source = caminho.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                ? ImageSource.FromUri(new Uri(caminho))
                : ImageSource.FromFile(caminho);
            sel.imgFoto.IsVisible = true;
            sel.btnSel.Text = string.Empty;
        }

        /// <summary>
        /// A tap toggles "true" to "false" and anything else (including null) to "true". The flag
        /// is set only when going from "false", so a tap on a null value selects without the tap
        /// animation.
        /// </summary>
        private void btnSel_Clicked(object sender, EventArgs e)
        {
            if (Selecionado == "false")
            {
                CliqueEfetuado = true;
            }
            Selecionado = Selecionado == "true" ? "false" : "true";
        }
    }
}
