/*
 * Button kinds, each tagged with a RalviLorTipoStyle giving a style name and a font tone. An alias
 * has the same underlying value as its target, so a lookup by value can land on either name. Each
 * alias therefore repeats its target's attribute, so every name resolves to one style.
 */
using System.ComponentModel.DataAnnotations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DraroVio.UI
{
    public enum RalviLorTipo
    {
        [RalviLorTipoStyle("Primary", "FontLight")]
        Primary,
        [RalviLorTipoStyle("Secondary", "FontDark")]
        Secondary,
        [RalviLorTipoStyle("Disabled", "FontLight")]
        Disabled,
        [RalviLorTipoStyle("Success", "FontLight")]
        Success,
        [RalviLorTipoStyle("Danger","FontLight")]
        Danger,
        [RalviLorTipoStyle("Warning", "FontLight")]
        Warning,
        [RalviLorTipoStyle("Info", "FontLight")]
        Info,
        [RalviLorTipoStyle("Link","FontDark")]
        Link,
        /// <summary>
        /// Same Link style as Link, but with the light font.
        /// </summary>
        [RalviLorTipoStyle("Link","FontLight")]
        LinkLight,
        // Other names the XAML and code use, each with the style of the value it stands for.
        [RalviLorTipoStyle("Primary", "FontLight")]
        Primario = Primary,
        /// <summary>
        /// Keep each alias attribute equal to its target's, or the style can differ depending on
        /// which name the lookup finds.
        /// </summary>
        [RalviLorTipoStyle("Primary", "FontLight")]
        Principal = Primary,
        [RalviLorTipoStyle("Primary", "FontLight")]
        Confirmar = Primary,
        [RalviLorTipoStyle("Primary", "FontLight")]
        Padrao = Primary,
        [RalviLorTipoStyle("Secondary", "FontDark")]
        Secundario = Secondary,
        [RalviLorTipoStyle("Secondary", "FontDark")]
        Cancelar = Secondary,
        [RalviLorTipoStyle("Secondary", "FontDark")]
        Branco = Secondary,
        [RalviLorTipoStyle("Success", "FontLight")]
        Sucesso = Success,
        [RalviLorTipoStyle("Danger", "FontLight")]
        Perigo = Danger,
        [RalviLorTipoStyle("Link", "FontDark")]
        Outline = Link,
        [RalviLorTipoStyle("Link", "FontDark")]
        Contorno = Link,
        [RalviLorTipoStyle("Link", "FontDark")]
        Transparente = Link,
        [RalviLorTipoStyle("Link", "FontDark")]
        Icone = Link,
        /// <summary>
        /// The only alias of LinkLight, so it gets the light font.
        /// </summary>
        [RalviLorTipoStyle("Link", "FontLight")]
        Menu = LinkLight
    }
}
