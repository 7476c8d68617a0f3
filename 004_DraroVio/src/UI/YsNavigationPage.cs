using Xamarin.Forms;

namespace DraroVio.UI
{
    public class YsNavigationPage : NavigationPage
    {
        /// <summary>
        /// Both constructors read toolbar colours from application resources. A missing key throws
        /// KeyNotFoundException, and each value must be a Color.
        /// </summary>
        public YsNavigationPage()
        {
            // Cor da barra que contêm o botão de menu.
            this.BarBackgroundColor = (Color)Application.Current.Resources["CorFundoToolbar"];
            this.BarTextColor = (Color)Application.Current.Resources["CorTextoToolbar"];
        }

        public YsNavigationPage(Page root):base(root)
        {
            // Cor da barra que contêm o botão de menu.
            this.BarBackgroundColor = (Color)Application.Current.Resources["CorFundoToolbar"];
            this.BarTextColor = (Color)Application.Current.Resources["CorTextoToolbar"];
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
