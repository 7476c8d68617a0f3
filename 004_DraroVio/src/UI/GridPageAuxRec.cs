using Xamarin.Forms;

namespace DraroVio.UI
{
    public partial class GridPage
    {

    }
}
