/*
 * A selection cell for a report grid: a button shows a letter or icon text, coloured by its first
 * character, and an animation view marks the selected state. Selecionado holds that state as the
 * strings "true" and "false". Tapping the button toggles it, and the property-changed callback
 * then runs the fade and frame animation and raises SelecaoAlterada. CliqueEfetuado is the flag
 * these two share: the tap sets it so the callback animates rather than jumping to the last frame,
 * and the callback clears it. Pagina must be set before Selecionado changes, because the callback
 * reads its SelecaoAtiva and does nothing while that is false.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraroVio.Relatorio.GridViewColumns.Componentes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColunaSimplesSelecao : ContentView
    {
        /// <summary>
        /// Handlers receive the cell as sender and learn through FoiClique whether a tap caused the
        /// change.
        /// </summary>
        public delegate void SelecaoAlteradaDelegate(object sender, ColunaSimplesSelecaoAlteradaEventArgs e);
        public event SelecaoAlteradaDelegate SelecaoAlterada;

        /// <summary>
        /// Stored as text, not bool: in the callback only the exact string "false" counts as
        /// unselected, and any other non-null value counts as selected.
        /// </summary>
        public static readonly BindableProperty SelecionadoProperty = BindableProperty.Create("Selecionado", typeof(string), typeof(ColunaSimplesSelecao), null, BindingMode.TwoWay, null, SetarSelecionado);
        public static readonly BindableProperty PalavraProperty = BindableProperty.Create("Palavra", typeof(string), typeof(ColunaSimplesSelecao), null, BindingMode.TwoWay, null, PalavraMudou);
        public static readonly BindableProperty IconProperty = BindableProperty.Create("Palavra", typeof(string), typeof(ColunaSimplesSelecao), null, BindingMode.TwoWay, null, IconeMudou);

        /// <summary>
        /// Set by btnSel_Clicked just before an unselected-to-selected toggle, and cleared by
        /// SetarSelecionado once it has played the 0 to 20 animation.
        /// </summary>
        public bool CliqueEfetuado { get; set; }
        public string Selecionado
        {
            get
            {
                return (string)GetValue(SelecionadoProperty);
            }
            set
            {
                SetValue(SelecionadoProperty, value);
            }
        }
        
        public string Palavra
        {
            get
            {
                return (string)GetValue(PalavraProperty);
            }
            set
            {
                SetValue(PalavraProperty, value);
            }
        }

        public RelatorioGrid Pagina { get; set; }
        public ColunaSimples Coluna { get; set; }

        /// <summary>
        /// Declared async void, so SetValue returns at the first await, and the animation and the
        /// SelecaoAlterada event finish later, in the continuation.
        /// </summary>
        private static async void SetarSelecionado(BindableObject bindable, object oldvalue, object newvalue)
        {
            var coluna = bindable as ColunaSimplesSelecao;
            // Read before the awaits and before the flag is cleared below, so the event still
            // reports a tap after CliqueEfetuado has been reset.
            var foiClique = ((ColunaSimplesSelecao)bindable).CliqueEfetuado;
            // While the page has selection switched off, the value is still stored, but nothing is
            // animated and no event is raised; null values are skipped in the same way.
            if (coluna.Pagina.SelecaoAtiva)
            {
                if (newvalue != null)
                {
                    if (newvalue.ToString() == "false")
                    {
                        ((ColunaSimplesSelecao)bindable).avwIcone.PlayFrameSegment(startFrame: 0, endFrame: 0);

                        // The animation is reset to frame 0 first and the button is then faded
                        // back in, so the letter is visible again once unselected.
                        await ((ColunaSimplesSelecao)bindable).btnSel.FadeTo(1, 100, null);
                    }
                    else
                    {
                        await ((ColunaSimplesSelecao)bindable).btnSel.FadeTo(0, 50, null);
                        // A value set from code, such as through a binding, jumps straight to
                        // frame 20; only a tap plays frames 0 to 20.
                        if (!((ColunaSimplesSelecao)bindable).CliqueEfetuado)
                        {
                            ((ColunaSimplesSelecao)bindable).avwIcone.PlayFrameSegment(startFrame: 20, endFrame: 20);
                        }
                        else
                        {
                            ((ColunaSimplesSelecao)bindable).avwIcone.PlayFrameSegment(startFrame: 0, endFrame: 20);
                            ((ColunaSimplesSelecao)bindable).CliqueEfetuado = false;
                        }
                    }

                    ((ColunaSimplesSelecao)bindable).SelecaoAlterada?.Invoke(bindable, new ColunaSimplesSelecaoAlteradaEventArgs
                    {
                        FoiClique = foiClique
                    });
                }
            }
        }
        /// <summary>
        /// Shows the first non-space character, upper-cased and passed through
        /// Utilities.RemoveDiacritics, and picks the background from it. Example: "maria silva"
        /// gives "M", which falls in the K–O, 5, 6 group, so the colour is RGB 224, 74, 154.
        /// </summary>
        private static void PalavraMudou(BindableObject bindable, object oldvalue, object newvalue)
        {
            // Null, "" and values made only of spaces are ignored.
            if (newvalue != oldvalue && Convert.ToString(newvalue).Replace(" ", string.Empty) != "")
            {
                ((ColunaSimplesSelecao)bindable).btnSel.Text = Utilities.RemoveDiacritics(newvalue.ToString().Replace(" ", string.Empty).Substring(0, 1).ToUpper());

                var letra = ((ColunaSimplesSelecao)bindable).btnSel.Text;
                // Five buckets: A–E with 1–2, F–J with 3–4, K–O with 5–6 and P–T with 7–8. Every
                // other character, including U–Z, 9, 0 and symbols, takes the last colour.
                // IconeMudou repeats the same table, so the two must change together.
                if (letra == "A" || letra == "B" || letra == "C" || letra == "D" || letra == "E" || letra == "1" || letra == "2")
                {
                    ((ColunaSimplesSelecao)bindable).btnSel.BackgroundColor = Color.FromRgb(232, 129, 56);
                }
                else if (letra == "F" || letra == "G" || letra == "H" || letra == "I" || letra == "J" || letra == "3" || letra == "4")
                {
                    ((ColunaSimplesSelecao)bindable).btnSel.BackgroundColor = Color.FromRgb(84, 132, 235);
                }
                else if (letra == "K" || letra == "L" || letra == "M" || letra == "N" || letra == "O" || letra == "5" || letra == "6")
                {
                    ((ColunaSimplesSelecao)bindable).btnSel.BackgroundColor = Color.FromRgb(224, 74, 154);
                }
                else if (letra == "P" || letra == "Q" || letra == "R" || letra == "S" || letra == "T" || letra == "7" || letra == "8")
                {
                    ((ColunaSimplesSelecao)bindable).btnSel.BackgroundColor = Color.FromRgb(88, 163, 92);
                }
                else
                {
                    ((ColunaSimplesSelecao)bindable).btnSel.BackgroundColor = Color.FromRgb(148, 73, 235);
                }

            }
        }

        /// <summary>
        /// Unlike PalavraMudou, this puts the whole value on the button and sets it to 120 by 120
        /// with font size 14; only the colour comes from the first non-space character.
        /// </summary>
        private static void IconeMudou(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (newvalue != oldvalue && Convert.ToString(newvalue).Replace(" ", string.Empty) != "")
            {
                ((ColunaSimplesSelecao)bindable).btnSel.Text = newvalue.ToString();
                ((ColunaSimplesSelecao)bindable).btnSel.FontSize = 14;
                ((ColunaSimplesSelecao)bindable).btnSel.HeightRequest = 120;
                ((ColunaSimplesSelecao)bindable).btnSel.WidthRequest = 120;

                var letra = Utilities.RemoveDiacritics(newvalue.ToString().Replace(" ", string.Empty).Substring(0, 1).ToUpper());
                if (letra == "A" || letra == "B" || letra == "C" || letra == "D" || letra == "E" || letra == "1" || letra == "2")
                {
                    ((ColunaSimplesSelecao)bindable).btnSel.BackgroundColor = Color.FromRgb(232, 129, 56);
                }
                else if (letra == "F" || letra == "G" || letra == "H" || letra == "I" || letra == "J" || letra == "3" || letra == "4")
                {
                    ((ColunaSimplesSelecao)bindable).btnSel.BackgroundColor = Color.FromRgb(84, 132, 235);
                }
                else if (letra == "K" || letra == "L" || letra == "M" || letra == "N" || letra == "O" || letra == "5" || letra == "6")
                {
                    ((ColunaSimplesSelecao)bindable).btnSel.BackgroundColor = Color.FromRgb(224, 74, 154);
                }
                else if (letra == "P" || letra == "Q" || letra == "R" || letra == "S" || letra == "T" || letra == "7" || letra == "8")
                {
                    ((ColunaSimplesSelecao)bindable).btnSel.BackgroundColor = Color.FromRgb(88, 163, 92);
                }
                else
                {
                    ((ColunaSimplesSelecao)bindable).btnSel.BackgroundColor = Color.FromRgb(148, 73, 235);
                }

            }
        }
        public ColunaSimplesSelecao()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Toggles between "true" and "false", and any other value, including null, becomes "true".
        /// CliqueEfetuado is set only when leaving "false", so starting from null the callback
        /// jumps to frame 20 instead of animating.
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
