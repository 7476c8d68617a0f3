/*
 * Base grid cell view that links itself to its bound row and reacts to taps. When BindingContext
 * changes, a YsDataRow context gets this view stored as its Celula, and the owning GridPage is
 * asked to populate the cell. A tap gives haptic feedback, flashes ViewPrincipal and then passes
 * the row to the page.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using DraroVio.Dados;
using DraroVio.UI.Extensions;

namespace DraroVio.UI.GridViewColumns
{
    public class ColunaBaseView : ContentView
    {
        #region Propriedades

        public virtual GridPage Pagina { get; set; }

        public new virtual Color BackgroundColor
        {
            get
            {
                return base.BackgroundColor;
            }
            set
            {
                base.BackgroundColor = value;
            }
        }

        public View ViewPrincipal { get; set; }

        #endregion

        #region Eventos

        public event EventHandler SelecaoAlterada;

        protected void OnSelecaoAlterada()
        {
            SelecaoAlterada?.Invoke(this, null);
        }

        #endregion

        #region Construtor

        public ColunaBaseView()
        {
            PropertyChanged += ColunaBaseView_PropertyChanged;

            var tapColuna = new TapGestureRecognizer();
            tapColuna.Tapped += ColunaTapped;
            GestureRecognizers.Add(tapColuna);
            // Defaults to the cell itself; the tap flash colours whichever view this points to.
            ViewPrincipal = this;
        }

        #endregion

        #region Métodos Privados

        private async void ColunaBaseView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BindingContext")
            {
                var data = BindingContext as YsDataRow;
                if (data != null)
                {
                    // Gives the row a back reference to the cell currently showing it.
                    data.Celula = this;
                }

                if (Pagina != null)
                {
                    // Called whenever Pagina is set, with a null row when the context is not a
                    // YsDataRow.
                    await Pagina.AoPopularColuna(data, this);
                }
            }
        }

        protected virtual async void ColunaTapped(object sender, EventArgs e)
        {
            var info = BindingContext as YsDataRow;
            if (info != null)
            {
                Utilities.FeedbackDeImpacto();

                // Awaited first, so the page handles the tap only after the flash has finished.
                await AnimateOnTapped(Color.White);
                await Pagina.ColunaTapped(info);
            }
        }

        protected virtual async Task AnimateOnTapped(Color cor)
        {
            // Starts at the tap colour so the fade back to cor begins from it.
            ViewPrincipal.BackgroundColor = (Color)Application.Current.Resources["CorTapColunaGrid"];
            await ViewPrincipal.ColorTo((Color)Application.Current.Resources["CorTapColunaGrid"], cor,
                                            c => ViewPrincipal.BackgroundColor = c, 200);
        }

        #endregion

    }
}
