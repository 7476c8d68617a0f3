/*
 * Multiline editor that starts 50 units high and grows as its text changes.
 */
using Xamarin.Forms;

namespace DraroVio.UI
{
    public class YsTextBoxMultiline : Editor
    {
        public YsTextBoxMultiline():base()
        {
            this.AutoSize = EditorAutoSizeOption.TextChanges;
            this.HeightRequest = 50;
        }
    }
}
