/*
 * Tabbed page that adds nothing to the Xamarin.Forms TabbedPage.
 */
using Xamarin.Forms;

namespace DraroVio.UI
{
    public class YsTabbedPage : TabbedPage
    {
        public YsTabbedPage()
        {
  
        }
    }
}
