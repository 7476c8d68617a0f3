using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxlaVo.Modulo.Visualizacoes.Paginas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page3 : ContentPage
    {
    }
}
