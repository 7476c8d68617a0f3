/*
 * Form page for a category record, built with 16 passed to the base constructor and opened by
 * Categorias for both new and edited records.
 */
using Syncfusion.Licensing;
using IxlaVo.YSPages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using DraroVio.UI.Form;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoriasForm : SVFormPage
    {
        public CategoriasForm() : base(16)
        {
            InitializeComponent();
        }
    }
}
