// Shared by the combo box and auto-complete stand-ins: a Xamarin.Forms Picker that shows the data
// source (by the display member path) and reports the index the user picks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms
{
    internal sealed class ItemSelector
    {
        readonly Picker picker = new Picker();
        bool syncing;
        string path;

        public ItemSelector(Action<int> indexPicked)
        {
            picker.SelectedIndexChanged += (s, e) => { if (!syncing) indexPicked(picker.SelectedIndex); };
        }

        public View View => picker;

        public Color TextColor { set => picker.TextColor = value; }

        public void Show(IEnumerable<object> source, string displayMemberPath, object selected)
        {
            syncing = true;
            try
            {
                // The picker is only touched where it differs: changing it while it raises its own
                // SelectedIndexChanged (a user's pick) would disturb it.
                if (displayMemberPath != path)
                {
                    path = displayMemberPath;
                    picker.ItemDisplayBinding = string.IsNullOrEmpty(path) ? null : new Binding(path);
                }
                var list = source == null ? null : source as IList ?? source.ToList();
                if (!ReferenceEquals(picker.ItemsSource, list))
                    picker.ItemsSource = list;
                var index = IndexOf(source, selected);
                if (picker.SelectedIndex != index)
                    picker.SelectedIndex = index;
            }
            finally { syncing = false; }
        }

        public static int IndexOf(IEnumerable<object> source, object item)
        {
            if (source == null || item == null)
                return -1;
            int i = 0;
            foreach (var x in source)
            {
                if (Equals(x, item))
                    return i;
                i++;
            }
            return -1;
        }

        public static object ItemAt(IEnumerable<object> source, int index) =>
            source == null || index < 0 ? null : source.Skip(index).FirstOrDefault();
    }
}
