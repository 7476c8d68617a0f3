/*
 * Row of string-keyed values that raises change notifications when set through its indexer.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace DraroVio.Dados
{
    public class YsDataRow : Dictionary<string, object>, INotifyPropertyChanged
    {
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Declared new, not override: writes through a Dictionary-typed reference or Add raise no
        /// event.
        /// </summary>
        public new object this[string key]
        {
            get { return base[key]; }
            set
            {
                base[key] = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[" + key + "]"));
            }
        }

        public Xamarin.Forms.View Celula { get; set; }
    }
}
