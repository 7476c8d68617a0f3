/*
 * Wraps a chart legend item's data point in a one-element ObservableCollection so it can serve as
 * an items source in a binding. The conversion works in one direction only.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;


namespace IxlaVo.Modulo
{
    public class IndexToItemSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value is returned as null, so the target gets no collection at all rather
            // than an empty one.
            if (value == null)
            {
                return value;
            }

            return new ObservableCollection<object>()
            {
                (value as ChartLegendItem).DataPoint
            };
        }

        /// <summary>
        /// This always returns null, so changes on the target never reach the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
