/*
 * Input kinds for a text box: plain text or email.
 */
using System.ComponentModel.DataAnnotations;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DraroVio.UI
{
    public enum YsTextBoxType 
    {
        Text,
        Email,
    }
}
