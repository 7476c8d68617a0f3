/*
 * A form page that turns off personalization for the "PREPOSTO" user type. While that flag is off,
 * it removes the tbiConf toolbar item each time the page appears.
 */
using System;

using Xamarin.Forms;

namespace IxlaVo.YSPages
{
    public class SVFormPage : DraroVio.UI.FormPage
    {
        public SVFormPage(int id) : base(id)
        {
            PodePersonalizar = (IxlaVo.Classes.MovelReg.tipoUsuario != "PREPOSTO");
        }

        public SVFormPage(int id, int regID) : base(id, regID)
        {
            PodePersonalizar = (IxlaVo.Classes.MovelReg.tipoUsuario != "PREPOSTO");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The Contains check keeps Remove from running when the item is not on the toolbar.
            if (ToolbarItems.Contains(tbiConf) && !PodePersonalizar)
            {
                ToolbarItems.Remove(tbiConf);
            }
        }

    }
}
