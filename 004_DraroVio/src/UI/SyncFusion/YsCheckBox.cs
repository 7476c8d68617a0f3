/*
 * Extends the Syncfusion check box with Portuguese-named aliases: Rotulo reads and writes Text,
 * Selecionado reads and writes the nullable IsChecked, and Valor holds an arbitrary object that
 * the control never reads itself.
 */
using Xamarin.Forms;
using Syncfusion.XForms.Buttons;

namespace DraroVio.UI.SyncFusion
{
    public class YsCheckBox : SfCheckBox
    {
        #region Props...
        
        /// <summary>
        /// Rotulo do controle
        /// </summary>
        /// <value>The rotulo.</value>
        public string Rotulo
        {
            set 
            { 
             
                Text = value;
            }
            get 
            {
                return Text;
            }
        }

        /// <summary>
        /// Deprecated: Utilize o método IsChecked
        /// </summary>
        /// <value>The selecionado.</value>
        public bool? Selecionado
        {
            set
            {
                this.IsChecked = value;
            }
            get
            {
                return this.IsChecked;
            }
        }

        public object Valor { set; get; }

        #endregion
        public YsCheckBox()
        {
            // Every instance starts with rounded corners of radius 5, and a later assignment to
            // CornerRadius overrides it.
            CornerRadius = 5;
        }
    }
}
