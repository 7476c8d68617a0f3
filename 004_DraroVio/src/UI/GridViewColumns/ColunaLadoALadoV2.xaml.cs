/*
 * Builds a side-by-side grid row cell with five bound text fields and an image, plus selection,
 * sync and generic icons. Field names become indexer bindings on the row held in BindingContext,
 * and the row's "selecionado" entry drives Selecionado, which repaints the frame and shows or
 * clears a FontAwesome glyph in the selection icon. A tap on the cell toggles selection and raises
 * OnSelecaoAlterada. ColunaTapped instead animates the cell, informs the page through
 * ColunaSelecionada and then ColunaTapped, and raises OnSelecaoAlterada only while some row in the
 * page's DataSource is selected. Unlike the photo column, MyColor here belongs to each instance.
 */
#region Ready
using System;
using System.Linq;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.Dados;
#endregion

namespace DraroVio.UI.GridViewColumns
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColunaLadoALadoV2 : ColunaBaseViewV2
    {
        #region Propriedades
        public override GridPageV2 Pagina
        {
            get => base.Pagina;
            set => base.Pagina = value;
        }

        /// <summary>
        /// Exposes the XAML-named images IconSelected, IconSync and Icon so other code can reach
        /// them; SetarSelecionado uses IconeSelecionado.
        /// </summary>
        public Image IconeSelecionado
        {
            get
            {
                return IconSelected;
            }
        }

        public Image IconeSync
        {
            get
            {
                return IconSync;
            }
        }

        public Image Icone
        {
            get
            {
                return Icon;
            }
        }

        /// <summary>
        /// Redirects the background color to frmMain, so coloring the cell colors its inner frame.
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
        /// Acts only on non-null, differing values. Selection paints "CorSelecaoGrid" and loads the
        /// glyph into IconeSelecionado. Deselection restores this cell's MyColor, or white, and
        /// clears the icon source.
        /// </summary>
        static void SetarSelecionado(BindableObject bindable, object oldvalue, object newvalue)
        {
            var cell = (ColunaLadoALadoV2)bindable;
            if (newvalue != null && oldvalue != null && newvalue != oldvalue)
            {
                if ((bool)newvalue)
                {
                    cell.frmMain.BackgroundColor = (Color)Application.Current.Resources["CorSelecaoGrid"];
                    cell.IconeSelecionado.Source = FontAwesome.Get("\uF00C");
                }
                else
                {
                    cell.frmMain.BackgroundColor = cell.MyColor ?? Color.White;
                    cell.IconeSelecionado.Source = null;
                }
            }
        }

        public bool Selecionado
        {
            get => (bool)GetValue(SelecionadoProperty);
            set => SetValue(SelecionadoProperty, value);
        }

        /// <summary>
        /// Per-instance fallback color, so each cell keeps its own deselected color as set through
        /// SetColor.
        /// </summary>
        public Color? MyColor { get; set; } = null;
        #endregion

        #region Construtor
        public ColunaLadoALadoV2(string coluna1Campo, string coluna2Campo, string coluna3Campo, string coluna4Campo, string coluna5Campo,
                            string colunaImagem, string coluna1CampoFormato, string coluna2CampoFormato, string coluna3CampoFormato,
                            string coluna4CampoFormato, string coluna5CampoFormato)
        {
            InitializeComponent();

            #region Icones

            // Tapping the sync icon shows a toast at the top saying the record is not synchronized
            // with the server. The handler is attached once per cell and does not itself check the
            // row's sync state.
            var Tap4 = new TapGestureRecognizer();
            Tap4.Tapped += (s, e) =>
            {
                YsToast.Toast("Esse registro não está sincronizado com o servidor.", 6, ToastPosition.Top);
            };
            IconeSync.GestureRecognizers.Add(Tap4);

            #endregion

            #region Colunas da Lista

            // Indexer bindings as in the photo column: field 1 stays visible even without a field
            // name, while fields 2 to 5 are hidden when their name is null.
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
            // Binds to the side-by-side image component's ImagensProperty; no click handler is
            // attached to the image here.
            if (colunaImagem != null)
            {
                var b6 = new Binding("[" + colunaImagem + "]", BindingMode.OneWay, null, null, null, null);
                colImg.SetBinding(Componentes.ColunaFotoLadoALadoV2.ImagensProperty, b6);
            }

            #endregion

            // OneWay from the row's "selecionado" entry; changes flow into Selecionado and then
            // into SetarSelecionado.
            SetBinding(SelecionadoProperty, new Binding("[selecionado]", BindingMode.OneWay, null, null, null, null));

            ViewPrincipal = frmMain;
        }

        #endregion

        #region Methods && Functions

        /// <summary>
        /// Stores the color only; it takes effect on the next deselection or tap animation.
        /// </summary>
        public void SetColor(Color Cor)
        {
            MyColor = Cor;
        }


        /// <summary>
        /// Flips the row's "selecionado" string between "true" and "false", then raises
        /// OnSelecaoAlterada on every toggle in either direction. Unlike ColunaTapped, it gives no
        /// haptic feedback.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (BindingContext is YsDataRow info)
            {
                info["selecionado"] = info["selecionado"].ToString() == "true" ? "false" : "true";

                OnSelecaoAlterada();
            }
        }

        /// <summary>
        /// Each step is awaited in order: haptic feedback, the tap animation back to MyColor or
        /// white, the page's ColunaSelecionada with this cell, then the page's ColunaTapped.
        /// Nothing happens when BindingContext is not a YsDataRow.
        /// </summary>
        protected override async void ColunaTapped(object sender, EventArgs e)
        {
            if (BindingContext is YsDataRow info)
            {
                Utilities.FeedbackDeImpacto();
                await AnimateOnTapped(MyColor ?? Color.White);
                await Pagina.ColunaSelecionada(info, this);
                await Pagina.ColunaTapped(info);

                // Scans the whole DataSource after the page calls; with no row marked "true",
                // OnSelecaoAlterada is not raised.
                if (Pagina.DataSource.Where(l => l["selecionado"].ToString() == "true").Count() > 0)
                    OnSelecaoAlterada();
            }
        }
        #endregion
    }
}
