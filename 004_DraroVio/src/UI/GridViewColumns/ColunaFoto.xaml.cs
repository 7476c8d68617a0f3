/*
 * Builds a grid cell that shows up to five text fields and an image set taken from one data row,
 * and highlights the cell when the row is marked selected. The constructor binds each label to the
 * row through an indexer path built from the given field name, hides labels 2 to 5 when their
 * field is null, and binds Selecionado to the row's "selecionado" entry. A tap toggles that entry
 * between "true" and "false", and SetarSelecionado repaints frmMain with the selection resource
 * color or the shared MyColor.
 */
using System;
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
    public partial class ColunaFoto : ColunaBaseView
    {
        public override GridPage Pagina
        {
            get { return base.Pagina; }
            set { base.Pagina = value; }
        }

        /// <summary>
        /// Redirected to frmMain, so callers color the visible frame, which is the same frame
        /// SetarSelecionado repaints.
        /// </summary>
        public override Color BackgroundColor
        {
            get { return frmMain.BackgroundColor; }
            set { frmMain.BackgroundColor = value; }
        }

        /// <summary>
        /// Two-way by default, so a value set on the control can flow back into the bound row
        /// entry; the default false leaves an unbound cell unselected.
        /// </summary>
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
        /// Static, so one SetColor call sets the unselected color for every ColunaFoto; while it is
        /// null, deselection falls back to white.
        /// </summary>
        public static Color? MyColor { set; get; }

        public ColunaFoto(string coluna1Campo, string coluna2Campo, string coluna3Campo, string coluna4Campo, string coluna5Campo, string colunaImagem, string coluna1CampoFormato, string coluna2CampoFormato, string coluna3CampoFormato, string coluna4CampoFormato, string coluna5CampoFormato)
        {
            InitializeComponent();

            if (coluna1Campo != null)
            {
                // Indexer path: a field named "nome" yields "[nome]", which reads the entry with
                // that key from the row set as BindingContext.
                var Col1 = new Binding("[" + coluna1Campo + "]");
                if (coluna1CampoFormato != null)
                {
                    // A composite format such as "{0:N2}" renders the bound value 3.5 as 3.50,
                    // subject to the current culture.
                    Col1.StringFormat = coluna1CampoFormato;
                }
                // Label 1 has no else branch, so it stays visible even when its field is null.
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
                colImg.SetBinding(ColunaFotoImagem.ImagensProperty, ImgSource);

                // A click on the image goes to the base ColunaTapped with this cell as sender;
                // when no image field is given, no click handler is attached.
                colImg.Clicked += (object sender, EventArgs e) => { ColunaTapped(this, null); };
            }

            // Links the selection state to the row's "selecionado" entry, which
            // TapGestureRecognizer_Tapped writes.
            this.SetBinding(SelecionadoProperty, new Binding("[selecionado]"));

            this.ViewPrincipal = this.frmMain;
        }

        private static void SetarSelecionado(BindableObject bindable, object oldvalue, object newvalue)
        {
            var control = bindable as ColunaFoto;
            // Acts only when both the old and new values are non-null and differ by reference;
            // true paints the "CorSelecaoGrid" application resource, false paints MyColor or
            // white.
            if (newvalue != null)
            {
                if (oldvalue != null)
                {
                    if (newvalue != oldvalue)
                    {
                        if ((bool)newvalue)
                        {
                            control.frmMain.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["CorSelecaoGrid"];
                        }
                        else
                        {
                            control.frmMain.BackgroundColor = MyColor != null ? (Color)MyColor : Color.White;
                        }
                    }
                }
            }
        }

        public void SetColor(Color Cor)
        {
            MyColor = Cor;
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var info = BindingContext as YsDataRow;
            if (info != null)
            {
                Utilities.FeedbackDeImpacto();
                // String toggle: "true" becomes "false", and any other text, including "false",
                // becomes "true".
                info["selecionado"] = info["selecionado"].ToString() == "true" ? "false" : "true";
            }
        }
    }
}
