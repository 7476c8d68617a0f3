/*
 * Link-style RalviLor button whose Source property is only an alias for the inherited ImageSource.
 */
using Xamarin.Forms;

namespace DraroVio.UI
{
    public class YsImageButton : RalviLor
    {
        public ImageSource Source
        {
            get {
                return this.ImageSource;
            }
            set {
                this.ImageSource = value;
            }
        }

        public YsImageButton():base()
        {
            // Set after the base constructor runs, so every instance starts as a link.
            this.Tipo = RalviLorTipo.Link;
        }
    }
}
