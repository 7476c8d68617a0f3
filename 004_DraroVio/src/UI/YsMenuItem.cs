using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace DraroVio.UI
{
    /// <summary>
    /// Url is for web-page items and Pagina for in-app pages, as their comments say; nothing here
    /// stops both being set.
    /// </summary>
    public class YsMenuItem
    {
        public int Id { set; get; }

        /// <summary>
        /// Nome do item de menu
        /// </summary>
        /// <value>The nome.</value>
        public string Nome
        {
            set;
            get;
        }

        /// <summary>
        /// Icone do item de menu
        /// </summary>
        /// <value>The icone.</value>
        public ImageSource Icone
        {
            set;
            get;
        }

        /// <summary>
        /// Url, utilizado apenas quando for Pagina Web
        /// </summary>
        /// <value>The URL.</value>
        public string Url
        {
            set;
            get;
        }

        public string Tipo
        {
            set;
            get;
        }

        /// <summary>
        /// Pagina, utilizado apenas quando for Pagina app
        /// </summary>
        /// <value>The pagina.</value>
        public Page Pagina
        {
            set;
            get;
        }

        /// <summary>
        /// Only code in this assembly can set PopUp; other callers can only read it.
        /// </summary>
        public PopupPage PopUp { internal set; get; }


    }
}
