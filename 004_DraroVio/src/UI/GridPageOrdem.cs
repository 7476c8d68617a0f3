/*
 * Describes one ordering option (field, label, selection, direction type) and compares options by
 * field name alone, so collections of options treat entries with the same Campo as the same
 * ordering.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace DraroVio.UI
{
    public class GridPageOrdem : INotifyPropertyChanged
    {
        private GridPageOrdemTipo tipo;

        public string Campo { get; set; }

        public string Rotulo { get; set; }

        public bool Selecionado { get; set; }

        public GridPageOrdemTipo Tipo
        {
            get { return tipo; }
            set
            {
                tipo = value;
                // Only Tipo raises PropertyChanged, so bindings refresh on direction changes but
                // not on the other properties.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Tipo"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class GridPageOrdemEqualityComparer : IEqualityComparer<GridPageOrdem>
    {
        public bool Equals(GridPageOrdem x, GridPageOrdem y)
        {
            // Rotulo, Selecionado and Tipo are ignored here.
            return x.Campo == y.Campo;
        }

        public int GetHashCode(GridPageOrdem obj)
        {
            // Hashing Campo alone keeps hashes consistent with Equals; Campo must be non-null.
            return obj.Campo.GetHashCode();
        }
    }
}
