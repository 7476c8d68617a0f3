/*
 * Wraps a single StackLayout, Conteudo, as the view's content: AddCampo appends a child view, and
 * Remover deletes the child at a zero-based index and throws if the index is out of range.
 */
using Xamarin.Forms;

namespace DraroVio.UI
{
    public class YsEmpty : ContentView
    {
        public StackLayout Conteudo;
        public YsEmpty():base()
        {
            Conteudo = new StackLayout();
            Content = Conteudo;
        }

        public void AddCampo( View conteudo)
        {
            Conteudo.Children.Add(conteudo);
        }

        public void Remover(int index)
        {
            Conteudo.Children.RemoveAt(index);
        }
    }
}
