using System.Collections.Generic;

namespace DraroVio.UI
{
    /// <summary>
    /// The group is itself the list of its items. Menus returns this same instance, not a copy, so
    /// changes made through either are shared.
    /// </summary>
    public class YsMenuGrupo:List<YsMenuItem>
    {
        /// <summary>
        /// Gets or sets the titulo.
        /// </summary>
        /// <value>The titulo.</value>
        public string Titulo
        {
            set;
            get;

        }

        /// <summary>
        /// Gets the menus.
        /// </summary>
        /// <value>The menus.</value>
        public List<YsMenuItem> Menus
        {
            get { return this; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:DraroVio.UI.YsMenuGrupo"/> titulo visivel.
        /// </summary>
        /// <value><c>true</c> if titulo visivel; otherwise, <c>false</c>.</value>
        public bool TituloVisivel
        {
            set;
            get;
        }

        /// <summary>
        /// Gets or sets the altura.
        /// </summary>
        /// <value>The altura.</value>
        public int Altura
        {
            set;
            get;
        }
    }
}
