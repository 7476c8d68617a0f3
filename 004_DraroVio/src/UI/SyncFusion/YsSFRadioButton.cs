/*
 * Shows a bold caption above a Syncfusion radio group whose options come from a data source.
 * Setting DataSource loads the items through DataSourceUtil and adds one RadioObject per item,
 * checking the one whose Id matches IdSelecionado as a string. ObtemSelecionado scans the group
 * for the checked button, and SetaSelecionado rebuilds the group around a new selection.
 * RadioObject carries each item's Id and uses one color for both states.
 */
using Syncfusion.XForms.Buttons;
using System.Threading.Tasks;
using DraroVio.UI.Form;
using Xamarin.Forms;
using System.Linq;

namespace DraroVio.UI.SyncFusion
{
    public class YsSFRadioButton : ContentView
    {
        private string datasurce;

        public SfRadioGroup Grupo { get; set; }
        public string DataSource
        {
            get { return datasurce; }
            set
            {
                datasurce = value;

                // The reload runs on the UI thread and is not awaited, so options appear some
                // time after the setter returns.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await MontaRadios(IdSelecionado);
                });
            }
        }
        /// <summary>
        /// Read when DataSource is assigned; changing it later does not re-check any radio by
        /// itself.
        /// </summary>
        public object IdSelecionado { get; set; }
        public string Rotulo { get => lb.Text; set => lb.Text = value; }

        StackLayout sl = new StackLayout();
        public Label lb = new Label();

        public YsSFRadioButton(object selecionado = null)
        {

            var grupo = new SfRadioGroup();
            Grupo = grupo;
            IdSelecionado = selecionado;


            lb.Padding = new Thickness(0, 0, 0, 10);
            lb.FontSize = 18;
            lb.TextColor = Color.Black;
            lb.FontAttributes = FontAttributes.Bold; 

            sl.Orientation = StackOrientation.Vertical;
            sl.Children.Add(lb);
            sl.Children.Add(Grupo);

            Content = sl;
        }

        /// <summary>
        /// Obtém o grupo de radio selecionado
        /// </summary>
        /// <returns>Grupo selecionado, caso nenhum grupo esteja selecionado, o retorno é null</returns>
        public RadioObject ObtemSelecionado()
        {
            RadioObject selecionado = null;

            // Each child is cast to RadioObject; when several are checked the last one wins, and
            // null comes back when none is.
            foreach (RadioObject grupo in Grupo.Children)
                if (grupo.Selecionado == true)
                    selecionado = grupo;

            return selecionado;
        }
        public async Task SetaSelecionado(object id)
        {
            RadioObject selecionado = null;

            // Ids are compared as strings, so an int 5 and the text 5 match.
            foreach (var child in Grupo.Children.ToList())
            {
                var grupo = child as RadioObject;
                if (grupo.Ide.ToString() == id.ToString())
                {

                    selecionado = grupo;
                }


            }
            // Nothing changes when no option carries the id; otherwise the reload below fills an
            // empty group, since MontaRadios only appends.
            if (selecionado != null)
            {
                // The new group replaces Grupo in the layout.
                var grupo1 = new SfRadioGroup();
                sl.Children.Remove(Grupo);
                Grupo = grupo1;
                sl.Children.Add(Grupo);
                await MontaRadios(id);
            }
        }
        private async Task MontaRadios(object id = null)
        {
            // Items arrive as CampoComboBoxItem and are added to Grupo in the order the loaded
            // list gives them.
            var dados = await DataSourceUtil.ObterDataSource(DataSource, true, "[NENHUM]");
            foreach (CampoComboBoxItem item in dados)
            {
                if (id != null)
                {
                    // Only the item whose Id matches id as a string starts checked.
                    var radio = new RadioObject(id.ToString() == item.Id.ToString(), item.Descricao, item.Id);
                    Grupo.Children.Add(radio);
                }

                else
                {

                    var radio = new RadioObject(false, item.Descricao, item.Id);
                    Grupo.Children.Add(radio);
                }

            }
        }
    }
    public class RadioObject : SfRadioButton
    {

        public object Ide;
        /// <summary>
        /// Nullable because it mirrors IsChecked directly.
        /// </summary>
        public bool? Selecionado
        {
            get { return IsChecked; }
            set { IsChecked = value; }
        }
        public string Rotulo
        {
            get { return Text; }
            set { Text = value; }
        }
        public RadioObject(bool Selecionado, string Rotulo, object Id)
        {
            this.IsChecked = Selecionado;
            this.Rotulo = Rotulo;
            Ide = Id;
            BorderWidth = 3;
            FontSize = 15;
            // Both states use the CorPrimaria app resource, so that key must exist when any option
            // is built.
            UncheckedColor = (Color)Application.Current.Resources["CorPrimaria"];
            CheckedColor = (Color)Application.Current.Resources["CorPrimaria"];
        }
    }
}
