/*
 * Titled group view: the title and the child fields go straight through to a label and a layout
 * defined in the view's XAML.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraroVio.UI.Form
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalizarFormGrupo : ContentView
    {
        public string Titulo { get => lblTitulo.Text; set => lblTitulo.Text = value; }
        /// <summary>
        /// Returns the layout's own Children list, so adding views here puts them inside the group.
        /// </summary>
        public IList<View> Campos { get => layMain.Children; }

        public PersonalizarFormGrupo()
        {
            // Creates lblTitulo and layMain, which Titulo and Campos read and write.
            InitializeComponent();
        }
    }
}
