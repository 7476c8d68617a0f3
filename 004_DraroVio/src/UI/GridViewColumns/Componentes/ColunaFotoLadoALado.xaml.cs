/*
 * Displays one image from the bound Imagens value, which may hold a comma-separated list. When
 * Imagens changes, the property callback loads the first entry's local cached file path into
 * imgMain. If the value is empty, it shows a placeholder camera thumbnail or an icon instead.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OblaTra.Client.Mobile;

namespace DraroVio.UI.GridViewColumns.Componentes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColunaFotoLadoALado : ContentView
    {
        #region Propriedades Visiveis
        /// <summary>
        /// BindableProperty responsavel por controlar o recebimento de uma Uri de uma imagem que não exista no cache deste Control
        /// </summary>
        public static readonly BindableProperty ImagensProperty =
          Xamarin.Forms.BindableProperty.Create(nameof(Imagens), typeof(string), typeof(DraroVio.UI.GridViewColumns.Componentes.ColunaFotoImagem), null, Xamarin.Forms.BindingMode.TwoWay, null, SetarImagens);
        public string Imagens
        {
            get { return (string)GetValue(ImagensProperty); }
            set { SetValue(ImagensProperty, value); }
        }
        #endregion

        #region Contrutor
        public ColunaFotoLadoALado()
        {
            InitializeComponent();
        }
        #endregion

        #region Setar Imagens
        /// <summary>
        /// Property-changed callback. It is async void, so the binding system does not wait for the
        /// cache lookup to finish.
        /// </summary>
        static async void SetarImagens(BindableObject bindable, object oldvalue, object newvalue)
        {
            var MeuControl = bindable as ColunaFotoLadoALado;

            // This compares object references, not string contents. A null value leaves the
            // current image in place.
            if (newvalue != oldvalue)
            {
                if (newvalue != null)
                {
                    if (newvalue.ToString() != "")
                    {
                        // Only the first entry is used, so "a.jpg,b.jpg" loads "a.jpg".
                        var novoValor = newvalue.ToString().Split(',')[0];
                        var caminho = await ImageCache.GetCachedImagePath(novoValor, Reg.DiretorioCacheImagens);
                        // If Imagens changed during the await, the path is stale, so it is dropped
                        // rather than overwriting the newer image.
                        if (MeuControl.Imagens != newvalue.ToString())
                            return;
                        MeuControl.imgMain.Source = caminho;
                        MeuControl.imgMain.HeightRequest = 150;
                    }
                    else
                    {
                        // An empty string falls back to the configured camera thumbnail resource,
                        // or to an icon when none is set.
                        if (Reg.CaminhoThumbCamera == null)
                            MeuControl.imgMain.Source = FontAwesome.Get("\uF332", Color.Silver, 60);
                        else
                            MeuControl.imgMain.Source = ImageSource.FromResource(Reg.CaminhoThumbCamera, Reg.AppAssembly);

                        MeuControl.imgMain.HeightRequest = 50;
                    }
                }
            }
        }


        #endregion
    }
}
