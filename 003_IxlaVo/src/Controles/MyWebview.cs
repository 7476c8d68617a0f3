/*
 * Extends the Xamarin.Forms WebView with two bindable boolean flags, AllowContentAccess and
 * AllowFileAccess, whose values live in the bindable property system so they can be set from XAML
 * or through data binding.
 */
using Xamarin.Forms;

namespace IxlaVo.Controles
{
    public class MyWebview : WebView
    {
        /// <summary>
        /// No default value is passed, so the getter's bool cast reads false until a value is set.
        /// </summary>
        public static BindableProperty AllowContentAccessProperty = BindableProperty.Create("AllowContentAccess", typeof(bool), typeof(MyWebview));
        public bool AllowContentAccess
        {
            get { return (bool)GetValue(AllowContentAccessProperty); }
            set { SetValue(AllowContentAccessProperty, value); }
        }

        public static BindableProperty AllowFileAccessProperty = BindableProperty.Create("AllowFileAccess", typeof(bool), typeof(MyWebview));
        public bool AllowFileAccess
        {
            get { return (bool)GetValue(AllowFileAccessProperty); }
            set { SetValue(AllowFileAccessProperty, value); }
        }


    }
}
