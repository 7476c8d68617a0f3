/*
 * Swaps the inherited Entry for a multi-line Editor that grows with its text; the new Text reads
 * and writes the editor, while base members such as MaxLength still target the Entry.
 */
using Xamarin.Forms;

namespace DraroVio.UI.SyncFusion
{
    public class YsSFTextEditor : YsSFTextBox
    {
        private Editor editor;
        public YsSFTextEditor()
        {
            editor = new Editor() { AutoSize = EditorAutoSizeOption.TextChanges, HeightRequest = 120 };
            InputView = editor;
        }

        new public string Text
        {
            get
            {
                return editor.Text;
            }
            set
            {
                editor.Text = value;
            }
        }
    }
}
