/*
 * A Xamarin.Forms button that uppercases its text, hides or disables itself when a permission
 * check fails, takes its colors from an attribute on its Tipo enum member, and can show a
 * FontAwesome icon. A click goes through the base Clicked handler. When PrevenirDuploClique is
 * set, that handler disables the button, then plays impact feedback and runs an animation if
 * needed. It then raises the hiding Clicked event and re-enables the button after a delay. The
 * style attribute is only read in OnParentSet, so the click-time check for a "Link" background
 * sees a null style until the button has been parented.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Linq;
using DraroVio.AccessControl;

namespace DraroVio.UI
{

    public class RalviLor : Button
    {

        public RalviLorTipo Tipo { get; set; }
        public double IconeTamanho { get; set; } = 17;
        public string Icone { get; set; }
        public int ModuloId { get; set; }
        /// <summary>
        /// AcaoId defaults to 1, so setting only ModuloId above zero is enough to trigger the
        /// permission check in OnParentSet.
        /// </summary>
        public int AcaoId { get; set; } = 1;
        public bool PrevenirDuploClique { get; set; } = true;
        public bool FicarInvisivelSemPermissao { get; set; } = true;
        public Func<Task> Animacao { get; set; }

        /// <summary>
        /// This hides Button.Clicked. Handlers attached through a RalviLor reference run after the
        /// haptic feedback and animation. Handlers attached through a Button reference get the base
        /// event straight away.
        /// </summary>
        public new event EventHandler Clicked;

        /// <summary>
        /// Null until OnParentSet runs; while null, a click animates only when Animacao is set.
        /// </summary>
        private RalviLorTipoStyleAttribute estiloBotao;

        public new string Text
        {
            get => base.Text;
            set
            {
                // A null value stays null, and ToUpper uses the current culture.
                base.Text = value?.ToUpper();
            }
        }
        public RalviLor()
        {

            CornerRadius = 5;
            Visual = Xamarin.Forms.VisualMarker.Material;
            Padding = new Thickness(4);

            base.Clicked += async (sender, e) =>
                 {


                     if (PrevenirDuploClique)
                     {
                         // The button stays disabled through the animation and the Clicked
                         // handlers, plus the 1000 ms delay below.
                         IsEnabled = false;

                     }

                     Utilities.FeedbackDeImpacto();

                     if ((estiloBotao != null && estiloBotao.EstiloBackground == "Link") || (this.Animacao != null))
                     {
                         await Animar();
                     }

                     Clicked?.Invoke(this, e);

                     if (PrevenirDuploClique)
                     {
                         await Task.Delay(1000);
                         IsEnabled = true;
                     }

                     return;
            };

        }

        async Task Animar()
        {

            if (this.Animacao != null)
            {
                // A custom Animacao replaces the built-in scale pulse entirely.
                await this.Animacao();

            }
            else
            {

                this.AnchorX = 0.48;
                this.AnchorY = 0.48;
                // Grows to 1.2 times its size over 50 ms, then returns to normal size over 10 ms.
                await this.ScaleTo(1.2, 50, Easing.Linear);
                await this.ScaleTo(1, 10, Easing.Linear);

            }

        }
        protected override async void OnParentSet()
        {
            base.OnParentSet();

            // Text set through a Button reference bypasses the hiding Text setter, so it is
            // uppercased again here.
            if (Text != null)
            {
                Text = Text.ToUpper();
            }


            if (ModuloId > 0 && AcaoId > 0)
            {
                // OnParentSet is async void, so the styling and icon code below runs only after
                // this check completes.
                if (!await User.CheckPermission(ModuloId, AcaoId))
                {
                    if (FicarInvisivelSemPermissao)
                    {
                        IsVisible = false;
                    }
                    else
                    {
                        IsEnabled = false;
                    }
                }
            }


            // Tipo must be a named member of RalviLorTipo. An undefined value gives an empty
            // array, and [0] throws.
            estiloBotao = typeof(RalviLorTipo)
                    .GetMember(Tipo.ToString())[0]
                    .GetCustomAttributes(typeof(RalviLorTipoStyleAttribute), false)
                    .Cast<RalviLorTipoStyleAttribute>()
                    .Select(l => l)
                    .FirstOrDefault();



            if (estiloBotao != null)
            {

                // Colors set explicitly on the button are kept; only default colors are replaced
                // by the application resources named in the attribute.
                if (TextColor.IsDefault)
                {
                    TextColor = (Color)Application.Current.Resources[estiloBotao.EstiloCorTexto];
                }


                if (BackgroundColor.IsDefault)
                    BackgroundColor = (Color)Application.Current.Resources[estiloBotao.EstiloBackground];

                // Both link types switch back from the Material visual to the default one.
                if (Tipo == RalviLorTipo.Link || Tipo == RalviLorTipo.LinkLight)
                {
                    Visual = Xamarin.Forms.VisualMarker.Default;
                }
            }

            if (!String.IsNullOrEmpty(this.Icone))
            {
                // Icone must name a public static field on FontAwesome; otherwise GetField returns
                // null and the next line throws.
                var _IconeNome = typeof(FontAwesome).GetField(Icone.ToString());
                var _Icone = _IconeNome.GetValue(null);
                if (_Icone != null)
                {
                    // The icon is tinted with TextColor as resolved above, so it matches a
                    // style-supplied text color.
                    this.ImageSource = (ImageSource)FontAwesome.Get(_Icone.ToString(), this.TextColor, this.IconeTamanho);
                }
            }


            return;
        }


    }
}
