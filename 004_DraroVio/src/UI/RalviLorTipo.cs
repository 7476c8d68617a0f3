using System.ComponentModel.DataAnnotations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DraroVio.Form;
using DraroVio.UI.Form.Combo;

namespace DraroVio.UI
{
    /// <summary>
    /// Each value maps to a background style and a font style by name; Link and LinkLight share the
    /// "Link" style and differ only in font colour.
    /// </summary>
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
        [RalviLorTipoStyle("Link","FontLight")]
        LinkLight
    }
}
