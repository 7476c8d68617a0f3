/*
 * Attribute that holds two style strings, one for the background and one for the text colour, both
 * passed through the constructor.
 */
using System;

namespace DraroVio.UI
{
    public class RalviLorTipoStyleAttribute : Attribute
    {
        public RalviLorTipoStyleAttribute(string estiloBackground, string estiloCorFonte)
        {
            EstiloBackground = estiloBackground;
            EstiloCorTexto = estiloCorFonte;
        }

        public string EstiloBackground { get; set; }
        public string EstiloCorTexto { get; set; }
    }
}
