/*
 * Switch whose Marcado property reads and writes IsToggled, plus a Type value that the control
 * never reads itself.
 */
using System;
using Xamarin.Forms;

namespace DraroVio.UI
{
    public class YsToggle : Switch
    {
        public YsToggle()
        {

        }

        public bool Marcado
        {
            get
            {
                return IsToggled;
            }
            set
            {
                IsToggled = value;
            }
        }

        public YsTextBoxType Type
        {
            get;
            set;
        }
    }
}
