/*
 * Builds a side-by-side grid cell with up to five bound text fields, an image set, a selection
 * icon and a sync icon, all fed from one data row. The constructor binds labels and images through
 * indexer paths built from the given field names and binds Selecionado to the row's "selecionado"
 * entry. The tap gesture toggles that entry and raises OnSelecaoAlterada. ColunaTapped animates
 * the cell, reports it to the owning GridPage in two awaited calls, and then raises
 * OnSelecaoAlterada when any row in the page's DataSource is selected. SetarSelecionado repaints
 * frmMain and shows or clears the selection icon.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio;
using DraroVio.Dados;
using DraroVio.UI.GridViewColumns.Componentes;
using Color = Xamarin.Forms.Color;

namespace DraroVio.UI.GridViewColumns
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColunaLadoALado : ColunaBaseView
    {
        public override GridPage Pagina
        {
            get { return base.Pagina; }
            set { base.Pagina = value; }
        }

        /// <summary>
        /// Exposes the XAML-named icons so code outside the cell can reach them; SetarSelecionado
        /// sets IconeSelecionado's source.
        /// </summary>
        public Image IconeSelecionado { get { return IconSelected; } }

        public Image IconeSync { get { return IconSync; } }

        public Image Icone { get { return Icon; } }

        /// <summary>
        /// Redirected to frmMain, the frame that selection and the tap animation repaint.
        /// </summary>
        public override Color BackgroundColor
        {
            get { return frmMain.BackgroundColor; }
            set { frmMain.BackgroundColor = value; }
        }

        public static readonly BindableProperty SelecionadoProperty =
               BindableProperty.Create("Selecionado",
                   typeof(bool),
                   typeof(ColunaFoto),
                   false,
                   propertyChanged: SetarSelecionado,
                   defaultBindingMode: BindingMode.TwoWay);

        public bool Selecionado
        {
            get { return (bool)GetValue(SelecionadoProperty); }
            set { SetValue(SelecionadoProperty, value); }
        }

        /// <summary>
        /// Held per instance here, so each cell keeps its own unselected color set through
        /// SetColor; null falls back to white on deselection and in the tap animation.
        /// </summary>
        public Color? MyColor { get; set; }

        public ColunaLadoALado(string coluna1Campo, string coluna2Campo, string coluna3Campo, string coluna4Campo, string coluna5Campo, string colunaImagem, string coluna1CampoFormato, string coluna2CampoFormato, string coluna3CampoFormato, string coluna4CampoFormato, string coluna5CampoFormato)
        {
            InitializeComponent();

            // A tap on the sync icon shows a bottom toast with a duration argument of 6, saying
            // the record is not synchronized with the server.
            var tapIconSync = new TapGestureRecognizer();
            tapIconSync.Tapped += (s, e) => {
                YsToast.Toast("Esse registro não está sincronizado com o servidor.", 6, ToastPosition.Bottom);
            };
            IconeSync.GestureRecognizers.Add(tapIconSync);

            if (coluna1Campo != null)
            {
                // Indexer path: field "nome" becomes "[nome]", read from the row through its
                // indexer; a non-null format such as "{0:N2}" is applied as the binding's
                // StringFormat.
                var Col1 = new Binding("[" + coluna1Campo + "]");
                if (coluna1CampoFormato != null)
                {
                    Col1.StringFormat = coluna1CampoFormato;
                }
                // Label 1 is never hidden, while labels 2 to 5 are hidden when their field is
                // null.
                lbl1.SetBinding(Label.TextProperty, Col1);
            }

            if (coluna2Campo != null)
            {
                var Col2 = new Binding("[" + coluna2Campo + "]");
                if (coluna2CampoFormato != null)
                {
                    Col2.StringFormat = coluna2CampoFormato;
                }
                lbl2.SetBinding(Label.TextProperty, Col2);
            }
            else
            {
                lbl2.IsVisible = false;
            }

            if (coluna3Campo != null)
            {
                var Col3 = new Binding("[" + coluna3Campo + "]");
                if (coluna3CampoFormato != null)
                {
                    Col3.StringFormat = coluna3CampoFormato;
                }
                lbl3.SetBinding(Label.TextProperty, Col3);
            }
            else
            {
                lbl3.IsVisible = false;
            }

            if (coluna4Campo != null)
            {
                var Col4 = new Binding("[" + coluna4Campo + "]");
                if (coluna4CampoFormato != null)
                {
                    Col4.StringFormat = coluna4CampoFormato;
                }
                lbl4.SetBinding(Label.TextProperty, Col4);
            }
            else
            {
                lbl4.IsVisible = false;
            }

            if (coluna5Campo != null)
            {
                var Col5 = new Binding("[" + coluna5Campo + "]");
                if (coluna5CampoFormato != null)
                {
                    Col5.StringFormat = coluna5CampoFormato;
                }
                lbl5.SetBinding(Label.TextProperty, Col5);
            }
            else
            {
                lbl5.IsVisible = false;
            }

            if (colunaImagem != null)
            {
                var ImgSource = new Binding("[" + colunaImagem + "]");
                // Bound through ColunaFotoLadoALado's image property; unlike ColunaFoto, no click
                // handler is attached to the image here.
                colImg.SetBinding(ColunaFotoLadoALado.ImagensProperty, ImgSource);
            }

            // Two-way link between Selecionado and the row's "selecionado" entry, so toggling the
            // entry drives SetarSelecionado.
            this.SetBinding(SelecionadoProperty, new Binding("[selecionado]"));

            this.ViewPrincipal = this.frmMain;
        }

        private static void SetarSelecionado(BindableObject bindable, object oldvalue, object newvalue)
        {
            var control = bindable as ColunaLadoALado;
            if (newvalue != null)
            {
                if (oldvalue != null)
                {
                    // Reached only when both values are non-null and differ by reference; true
                    // paints the "CorSelecaoGrid" resource and sets a FontAwesome glyph on the
                    // selection icon, false restores MyColor or white and removes the icon.
                    if (newvalue != oldvalue)
                    {
                        if ((bool)newvalue)
                        {
                            control.frmMain.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["CorSelecaoGrid"];
                            control.IconeSelecionado.Source = FontAwesome.Get("\uf00c");
                        }
                        else
                        {
                            control.frmMain.BackgroundColor = control.MyColor != null ? (Color)control.MyColor : Color.White;
                            control.IconeSelecionado.Source = null;
                        }
                    }
                }
            }
        }

        public void SetColor(Color Cor)
        {
            this.MyColor = Cor;
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var info = BindingContext as YsDataRow;
            if (info != null)
            {
                // String toggle: "true" becomes "false" and any other text becomes "true";
                // OnSelecaoAlterada is then raised whatever the new state is.
                info["selecionado"] = info["selecionado"].ToString() == "true" ? "false" : "true";
                OnSelecaoAlterada();
            }
        }

        protected override async void ColunaTapped(object sender, EventArgs e)
        {
            var info = this.BindingContext as YsDataRow;
            if (info != null)
            {
                Utilities.FeedbackDeImpacto();
                // The steps run in order: the animation, then ColunaSelecionada, then the page's
                // ColunaTapped, each finishing before the next starts.
                await this.AnimateOnTapped(MyColor != null ? (Color)MyColor : Color.White);
                // mesmo evento do GridPage
                await this.Pagina.ColunaSelecionada(info, this);
                await this.Pagina.ColunaTapped(info);
                // Raised only while at least one row is selected, so a tap that leaves no row
                // selected does not raise OnSelecaoAlterada on this path.
                if (this.Pagina.DataSource.Where((l) => l["selecionado"].ToString() == "true").Count() > 0)
                {
                    OnSelecaoAlterada();
                }
            }
        }

    }

}
