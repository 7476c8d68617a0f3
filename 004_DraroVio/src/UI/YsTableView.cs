/*
 * Table view that adds nothing to the Xamarin.Forms TableView.
 */
using Xamarin.Forms;

namespace DraroVio.UI
{
    public class YsTableView : TableView
    {
        public YsTableView():base()
        {

        }
    }
}
