using Xamarin.Forms;

namespace DraroVio.UI.Form
{
    /// <summary>
    /// Empty container field that other views are added to.
    /// </summary>
    public class CampoVazio : FormCampo
    {
        public YsEmpty empty;

        /// <summary>
        /// Define o conteúdo da Box.
        /// </summary>
        public View Conteudo
        {
            // Each assignment adds another view instead of replacing the content.
            set => empty.AddCampo(value);
        }

        /// <summary>
        /// Remover campo da box.
        /// </summary>
        public void Remover(int index)
        {
            // The index refers to the order in which views were added through Conteudo.
            empty.Remover(index);
        }

        public CampoVazio()
        {
            empty = new YsEmpty();
            AddControl(empty);
        }

    }
}
