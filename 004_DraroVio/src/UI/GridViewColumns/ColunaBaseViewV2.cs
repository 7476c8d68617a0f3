/*
 * A tappable grid cell that links itself to the data row it shows and passes population and tap
 * events on to its owning page. When BindingContext changes, the row gets a back-reference to this
 * view and the page's AoPopularColuna hook runs. A tap on a cell bound to a row gives haptic
 * feedback, flashes the background from the "CorTapColunaGrid" resource colour to white, then
 * hands the row to the page's ColunaTapped. ViewPrincipal starts as the view itself and is what
 * the flash paints, so subclasses can point it at an inner view.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using DraroVio.Dados;
using DraroVio.UI.Extensions;

namespace DraroVio.UI.GridViewColumns
{
    public class ColunaBaseViewV2 : ContentView
    {
        public event EventHandler SelecaoAlterada;

        /// <summary>
        /// Passes null as the event args, so handlers must not read them; subclasses call this
        /// after their selection state changes.
        /// </summary>
        protected void OnSelecaoAlterada()
        {
            SelecaoAlterada?.Invoke(this, null);
        }

        public virtual GridPageV2 Pagina { get; set; }

        /// <summary>
        /// Virtual pass-through that hides the inherited property so subclasses can override it;
        /// both get and set still use the base property.
        /// </summary>
        public virtual new Color BackgroundColor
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

        public ColunaBaseViewV2()
        {
            this.PropertyChanged += ColunaBaseView_PropertyChanged;

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ColunaTapped;
            this.GestureRecognizers.Add(tapGestureRecognizer);

            ViewPrincipal = this;
        }

        private async void ColunaBaseView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The name is compared as a literal string; when a cell is reused, each new row gets
            // Celula set to this view, and the page hook still runs with yrow null if the context
            // is not a YsDataRow.
            if (e.PropertyName == "BindingContext")
            {
                var yrow = this.BindingContext as YsDataRow;
                if (yrow != null)
                {
                    yrow.Celula = this;
                }

                //AO POPULAR A COLUNA
                if (Pagina != null)
                {
                    await Pagina.AoPopularColuna(yrow, this);
                }
            }
        }

        protected virtual async void ColunaTapped(object sender, EventArgs e)
        {
            var yrow = this.BindingContext as YsDataRow;

            if (yrow != null)
            {
                Utilities.FeedbackDeImpacto();

                //TAP DA COLUNA
                await AnimateOnTapped(Color.White);

                //AO PESSIONAR A COLUNA
                await Pagina.ColunaTapped(yrow);
            }
        }

        protected virtual async Task AnimateOnTapped(Color cor)
        {
            //TAP DA COLUNA INICIO
            ViewPrincipal.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["CorTapColunaGrid"];

            await ViewPrincipal.ColorTo((Color)Xamarin.Forms.Application.Current.Resources["CorTapColunaGrid"],
                                        cor,
                                        (c) => ViewPrincipal.BackgroundColor = c,
                                        200);
        }
    }
}
