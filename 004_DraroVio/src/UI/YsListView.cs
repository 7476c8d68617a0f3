/*
 * FlowListView that always recycles item cells and adds a bindable IsScrolling flag, false by
 * default and two-way, so a binding can both read and set it.
 */
using DLToolkit.Forms.Controls;
using Xamarin.Forms;

namespace DraroVio.UI
{
    public class YsListView : FlowListView
    {
        public YsListView():base(ListViewCachingStrategy.RecycleElement)
        {

        }

        /// <summary>
        /// No change callback is registered, so the list itself does nothing when the value
        /// changes.
        /// </summary>
        public static readonly BindableProperty IsScrollingProperty =
            BindableProperty.Create(nameof(IsScrolling), typeof(bool), typeof(YsListView), false, propertyChanged: null, defaultBindingMode: BindingMode.TwoWay);

        public bool IsScrolling
        {
            get { return (bool)GetValue(IsScrollingProperty); }
            set { SetValue(IsScrollingProperty, value); }
        }
    }
}
