/*
 * Builds a form field from a label and a toggle pushed to opposite ends of a flex row, exposing
 * the toggle state as a boolean Valor and re-raising each change as OnToggled.
 */
using System;
using Xamarin.Forms;

namespace DraroVio.UI.Form
{
    public class CampoToggle : FormCampo
    {
        private YsToggle tgg;
        public event EventHandler<bool> OnToggled;
        public CampoToggle(string rotulo = "", bool obrigatorio = false)
        {
            tgg = new YsToggle();

            FlexLayout layout = new FlexLayout { JustifyContent= FlexJustify.SpaceBetween, Margin = new Thickness(0,20) };

            Label label = new Label();
            if (!string.IsNullOrEmpty(rotulo))
                label.Text = rotulo;

            layout.Children.Add(label);
            layout.Children.Add(tgg);

            tgg.Toggled += Tgg_Toggled;

            AddControl(layout);
        }

        private void Tgg_Toggled(object sender, ToggledEventArgs e)
        {
            // Takes the new state from Valor, that is the toggle's Marcado, rather than from the
            // event arguments.
            OnToggled?.Invoke(this, Convert.ToBoolean(Valor));
        }

        /// <summary>
        /// Writes go through Convert.ToBoolean, so true, "True" or a non-zero number switch the
        /// toggle on.
        /// </summary>
        public override object Valor { get => tgg.Marcado; set => tgg.Marcado = Convert.ToBoolean(value); }
    }
}
