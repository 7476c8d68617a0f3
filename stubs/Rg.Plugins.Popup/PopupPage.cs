// Stand-in for Rg.Plugins.Popup.Pages.PopupPage: a ContentPage shown over the app's pages by PopupNavigation.
using System.Linq;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        /// <summary>How the popup comes in and goes out; nothing is animated off a phone.</summary>
        public BaseAnimation Animation { get; set; }

        /// <summary>A tap outside the popup's content (the phone stand-in sends it): closes the popup
        /// when CloseWhenBackgroundIsClicked.</summary>
        public void SendBackgroundClick()
        {
            if (CloseWhenBackgroundIsClicked && PopupNavigation.Instance.PopupStack.Contains(this))
                PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
