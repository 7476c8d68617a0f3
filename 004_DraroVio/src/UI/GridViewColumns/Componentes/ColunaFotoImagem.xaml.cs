/*
 * Shows a comma-separated list of image references in carMain, one tappable ImageButton each, and
 * rebuilds that list whenever Imagens changes. Tapping a photo opens a ColunaFotoVisualizar popup
 * with that image. When the value is empty, a single placeholder icon is shown instead, and
 * tapping it raises Clicked for the owner to handle.
 */
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OblaTra.Client.Mobile;

namespace DraroVio.UI.GridViewColumns.Componentes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColunaFotoImagem : ContentView
    {

        /// <summary>
        /// Each change of the value runs SetarImagens, which rebuilds the buttons in carMain.
        /// </summary>
        public static readonly BindableProperty ImagensProperty = BindableProperty.Create("Imagens", typeof(string), typeof(ColunaFotoImagem), null, BindingMode.OneWay, propertyChanged: SetarImagens);

        public string Imagens
        {
            get { return (string)GetValue(ImagensProperty); }
            set { SetValue(ImagensProperty, value); }
        }

        public event System.EventHandler Clicked;

        public void OnClicked()
        {
            Clicked?.Invoke(this, null);
        }

        /// <summary>
        /// Pushes the popup with the tapped button's own Source, so the popup shows the same image
        /// the button showed.
        /// </summary>
        public async void Zoom(ImageButton sender)
        {
            await PopupNavigation.Instance.PushAsync(new ColunaFotoVisualizar(sender.Source));
        }

        public ColunaFotoImagem()
        {
            InitializeComponent();
        }

        private static void SetarImagens(BindableObject bindable, object oldvalue, object newvalue)
        {
            var ti = bindable as ColunaFotoImagem;


            if (newvalue != oldvalue)
            {
                if ((newvalue?.ToString() ?? "") != "")
                {
                    // For "a,b" this builds two buttons, each resolved by ImageCache under
                    // Reg.DiretorioCacheImagens. The call waits on each lookup before the next.
                    // Entries are not trimmed, so "a, b" passes " b".
                    var imagensBase64 = newvalue.ToString().Split(',').Select(x => new ImageButton
                    {
                        Source = ImageCache.GetCachedImagePath(x, Reg.DiretorioCacheImagens).ConfigureAwait(false).GetAwaiter().GetResult()
                    }
                    ).ToArray();

                    foreach (var img in imagensBase64)
                    {
                        img.BackgroundColor = Color.Transparent;
                        // The foreach variable is new on each pass, so each button zooms its own
                        // image.
                        img.Clicked += (sender, e) => ti.Zoom(img);
                    }

                    // Photos get a 150 high view with indicators; the placeholder below uses 60
                    // and no indicators.
                    ti.carMain.HeightRequest = 150;
                    ti.carMain.ItemsSource = imagensBase64;
                    ti.carMain.ShowIndicators = true;


                }
                else
                {
                    var imagensBase64 = new ImageButton[]
                    {
                            new ImageButton(){
                            Source=FontAwesome.Get("\uF332", Color.Silver, 100),
                            HeightRequest = 50,
                            BackgroundColor = Color.Transparent
                            }
                    };

                    foreach (var img in imagensBase64)
                    {
                        // The placeholder does not zoom; it raises Clicked so the owner decides
                        // what a tap means.
                        img.Clicked += (sender, e) => ti.OnClicked();
                    }

                    ti.carMain.HeightRequest = 60;
                    ti.carMain.ItemsSource = imagensBase64;
                    ti.carMain.ShowIndicators = false;

                }


            }
        }
    }
}
