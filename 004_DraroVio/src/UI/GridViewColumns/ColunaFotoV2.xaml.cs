/*
 * Builds one grid row cell that shows up to five text fields and an image, each bound by key to
 * the row object held in BindingContext. The constructor turns each non-null field name into an
 * indexer binding, hides the labels of missing fields 2 to 5, and binds Selecionado one way to the
 * row's "selecionado" entry. Tapping the cell toggles that entry, the binding pushes the change
 * into Selecionado, and SetarSelecionado repaints the frame with the selection color or the shared
 * fallback color.
 */
#region Ready
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.Dados;
#endregion

namespace DraroVio.UI.GridViewColumns
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColunaFotoV2 : ColunaBaseViewV2
    {
        #region Propriedades

        public override GridPageV2 Pagina
        {
            get => base.Pagina;
            set => base.Pagina = value;
        }

        /// <summary>
        /// Redirects the view's own background to frmMain, so callers that color the cell actually
        /// color the inner frame.
        /// </summary>
        public override Color BackgroundColor
        {
            get => frmMain.BackgroundColor;
            set => frmMain.BackgroundColor = value;
        }
        
         // Propriedade
        public static readonly BindableProperty SelecionadoProperty = BindableProperty.Create("Selecionado", typeof(bool), typeof(ColunaFotoV2), defaultValue: false, BindingMode.TwoWay, null,
            new BindableProperty.BindingPropertyChangedDelegate(SetarSelecionado));

		/// <summary>
		/// Change callback for Selecionado that acts only when both old and new values are non-null
		/// and differ. True paints frmMain with the application resource "CorSelecaoGrid"; false
		/// restores MyColor, or white when no color was set.
		/// </summary>
		static void SetarSelecionado(BindableObject bindable, object oldvalue, object newvalue)
		{
		    var cell = (ColunaFotoV2)bindable;
            if (newvalue != null && oldvalue != null && newvalue != oldvalue)
            {
                if ((bool)newvalue)
                {
                    cell.frmMain.BackgroundColor = (Color)Application.Current.Resources["CorSelecaoGrid"];
                }
                else
                {
                    cell.frmMain.BackgroundColor = MyColor ?? Color.White;
                }
            }
        }

        public bool Selecionado
        {
            get => (bool)GetValue(SelecionadoProperty);
            set => SetValue(SelecionadoProperty, value);
        }

        /// <summary>
        /// Static, so a SetColor call on any photo cell changes the deselected fallback color for
        /// every instance of this class.
        /// </summary>
        public static Color? MyColor { get; set; } = null;
        #endregion

        #region Construtor
        public ColunaFotoV2(string coluna1Campo, string coluna2Campo, string coluna3Campo, string coluna4Campo, string coluna5Campo,
                        string colunaImagem, string coluna1CampoFormato, string coluna2CampoFormato, string coluna3CampoFormato,
                        string coluna4CampoFormato, string coluna5CampoFormato)
        {
            InitializeComponent();

            #region Colunas da Lista

            // Each field name becomes an indexer path on the row, e.g. "preco" gives "[preco]",
            // and a non-null format such as "{0:N2}" is applied as StringFormat. Unlike fields 2
            // to 5, a null first field leaves lbl1 visible and unbound.
            if (coluna1Campo != null)
            {
                var b1 = new Binding("[" + coluna1Campo + "]", BindingMode.OneWay, null, null, null, null);
                if (coluna1CampoFormato != null) { b1.StringFormat = coluna1CampoFormato; }
                lbl1.SetBinding(Label.TextProperty, b1);
            }
            if (coluna2Campo != null)
            {
                var b2 = new Binding("[" + coluna2Campo + "]", BindingMode.OneWay, null, null, null, null);
                if (coluna2CampoFormato != null) { b2.StringFormat = coluna2CampoFormato; }
                lbl2.SetBinding(Label.TextProperty, b2);
            }
            else
            {
                lbl2.IsVisible = false;
            }
            if (coluna3Campo != null)
            {
                var b3 = new Binding("[" + coluna3Campo + "]", BindingMode.OneWay, null, null, null, null);
                if (coluna3CampoFormato != null) { b3.StringFormat = coluna3CampoFormato; }
                lbl3.SetBinding(Label.TextProperty, b3);
            }
            else
            {
                lbl3.IsVisible = false;
            }
            if (coluna4Campo != null)
            {
                var b4 = new Binding("[" + coluna4Campo + "]", BindingMode.OneWay, null, null, null, null);
                if (coluna4CampoFormato != null) { b4.StringFormat = coluna4CampoFormato; }
                lbl4.SetBinding(Label.TextProperty, b4);
            }
            else
            {
                lbl4.IsVisible = false;
            }
            if (coluna5Campo != null)
            {
                var b5 = new Binding("[" + coluna5Campo + "]", BindingMode.OneWay, null, null, null, null);
                if (coluna5CampoFormato != null) { b5.StringFormat = coluna5CampoFormato; }
                lbl5.SetBinding(Label.TextProperty, b5);
            }
            else
            {
                lbl5.IsVisible = false;
            }
            // The image binding and the click handler are attached together, so image clicks reach
            // the base ColunaTapped only when an image field is given; the event args are passed
            // as null.
            if (colunaImagem != null)
            {
                var b6 = new Binding("[" + colunaImagem + "]", BindingMode.OneWay, null, null, null, null);
                colImg.SetBinding(Componentes.ColunaFotoImagemV2.ImagensProperty, b6);

                colImg.Clicked += (sender, e) => { ColunaTapped(this, null); };
            }

            #endregion

            // OneWay: the row's "selecionado" entry drives Selecionado, which fires
            // SetarSelecionado, and the cell never writes back through this binding.
            SetBinding(SelecionadoProperty, new Binding("[selecionado]", BindingMode.OneWay, null, null, null, null));

            // Hands the frame to the base class as ViewPrincipal.
            ViewPrincipal = frmMain;
        }

        #endregion

        #region Methods && Functions

        /// <summary>
        /// Only stores the color; it is used the next time selection is cleared, not applied
        /// immediately.
        /// </summary>
        public void SetColor(Color Cor)
        {
            MyColor = Cor;
        }


        /// <summary>
        /// Acts only when BindingContext is a YsDataRow. It gives haptic feedback and flips the
        /// row's "selecionado" between the strings "true" and "false", with any other value
        /// becoming "true"; the OneWay binding then updates Selecionado.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (BindingContext is YsDataRow info)
            {
                Utilities.FeedbackDeImpacto();
                info["selecionado"] = info["selecionado"].ToString() == "true" ? "false" : "true";
            }
        }
		#endregion
	}
}
