/*
 * Horizontal pair of a CheckBox and a Label. IsChecked and Text read from and write to those inner
 * controls directly.
 */
using Xamarin.Forms;

namespace DraroVio.UI
{
    public class YsCheckBox : ContentView
    {
        CheckBox ckb;
        Label lbl;

        public bool IsChecked
        {
            get { return ckb.IsChecked; }
            set { ckb.IsChecked = value; }
        }

        public string Text
        {
            get { return lbl.Text; }
            set { lbl.Text = value; }
        }

        public YsCheckBox()
        {
            var stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            // The right margin of 4 keeps the label from touching the box.
            ckb = new CheckBox
            {
                Margin = new Thickness(0, 0, 4, 0)
            };

            lbl = new Label();

            stack.Children.Add(ckb);
            stack.Children.Add(lbl);

            Content = stack;
        }

    }
}
