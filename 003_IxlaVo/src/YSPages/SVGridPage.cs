/*
 * A grid page that only passes its id to the base constructor.
 */
using Xamarin.Forms;

namespace IxlaVo.YSPages
{
    public class SVGridPage : DraroVio.UI.GridPage
    {
        public SVGridPage(int id) : base(id)
        {
        }
    }
}
