/*
 * Implements an image button for one gallery photo, fixed at 50 by 50 with a transparent
 * background, carrying a file name, file path and Saved flag as plain properties.
 */
using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Pages;
using SkiaSharp;
using Xamarin.Forms;

namespace DraroVio.UI.Form
{
    public class CampoImagemAzureGaleriaFoto : ImageButton
    {
        public bool Saved { get; set; }
        public CampoImagemAzureGaleriaFoto()
        {
            BackgroundColor = Color.Transparent;
            HeightRequest = 50;
            WidthRequest = 50;
        }

        public string NomeArquivo
        { get; set; }

        public string CaminhoArquivo
        { get; set; }
    }
}
