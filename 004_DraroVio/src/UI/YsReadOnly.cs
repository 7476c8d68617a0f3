/*
 * Syncfusion-based text box that every instance makes read-only at construction.
 */
using DraroVio.UI.SyncFusion;

namespace DraroVio.UI
{
    public class YsReadOnly : YsSFTextBox
    {
        public YsReadOnly():base()
        {
            IsReadOnly = true;
        }
    }
}
