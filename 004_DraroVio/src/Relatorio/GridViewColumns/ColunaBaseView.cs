/*
 * Base cell view for report grid columns. When its BindingContext becomes a YsDataRow, it stores
 * itself on that row's Celula. It raises SelecaoAlterada for listeners. On ColunaTapped it calls
 * Utilities.FeedbackDeImpacto and flashes ViewPrincipal with a color fade.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using DraroVio.Dados;
using DraroVio.UI.Extensions;

namespace DraroVio.Relatorio.GridViewColumns
{
    public class ColunaBaseView : ContentView
    {
        public event EventHandler SelecaoAlterada;

        protected void OnSelecaoAlterada()
        {
            // Raises the event with null event args, and does nothing when no handler is attached.
            if (this.SelecaoAlterada != null)
            {
                this.SelecaoAlterada(this, null);
            }
        }
        public virtual RelatorioGrid Pagina { get; set; }

        /// <summary>
        /// Declared new virtual so subclasses can override it. Code holding the cell as a
        /// ContentView or View reaches the base property directly and skips any override.
        /// </summary>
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

        public ColunaBaseView()
        {
            PropertyChanged += ColunaBaseView_PropertyChanged;
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ColunaTapped;
            // The tap highlight is painted on ViewPrincipal, which defaults to the cell itself, so
            // a subclass can point it at an inner view instead.
            ViewPrincipal = this;
        }

        private async void ColunaBaseView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BindingContext")
            {
                // Each change to a YsDataRow context gives that row a back-reference to this cell.
                // A non-row context leaves any earlier row's Celula unchanged.
                YsDataRow x = this.BindingContext as YsDataRow;
                if (x != null)
                {
                    x.Celula = this;
                }
            }
        }

        protected virtual async void ColunaTapped(object sender, EventArgs e)
        {
            // Does nothing while the cell is not bound to a row.
            if (!(this.BindingContext is YsDataRow))
            {
                return;
            }
            Utilities.FeedbackDeImpacto();
           await this.AnimateOnTapped();
        }

        protected virtual async Task AnimateOnTapped()
        {
            // Sets the highlight color at once, then fades from it to white through ColorTo with
            // length 200, writing each step onto ViewPrincipal.
            this.ViewPrincipal.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["CorTapColunaGrid"];
            await this.ViewPrincipal.ColorTo((Color)Xamarin.Forms.Application.Current.Resources["CorTapColunaGrid"], Color.White, delegate (Color c)
            {
                this.ViewPrincipal.BackgroundColor = c;
            }, 200u, null);
        }
    }
}
