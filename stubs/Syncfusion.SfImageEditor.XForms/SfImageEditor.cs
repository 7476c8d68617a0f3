// Stand-in for Syncfusion.SfImageEditor.XForms.SfImageEditor: a ContentView showing Source in an Image.
// There is no editing toolbar, so nothing is ever saved and ImageSaving is never raised.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    public class ImageSavingEventArgs : EventArgs { }

    public class ToolbarSettings
    {
        public bool IsVisible { get; set; } = true;
    }

    public class SfImageEditor : ContentView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SfImageEditor), null,
            propertyChanged: (b, o, n) => ((SfImageEditor)b).image.Source = (ImageSource)n);

        readonly Image image = new Image();

        public SfImageEditor()
        {
            Content = image;
        }

        public event EventHandler<ImageSavingEventArgs> ImageSaving;

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        public ToolbarSettings ToolbarSettings { get; } = new ToolbarSettings();
    }
}
