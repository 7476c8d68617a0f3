/*
 * Extends the Xamarin.Forms WebView with a string Uri property, backed by UriProperty so it can be
 * data-bound.
 */
using Xamarin.Forms;

namespace IxlaVo.Classes
{
    public class FileWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(string), typeof(FileWebView));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    }
}
