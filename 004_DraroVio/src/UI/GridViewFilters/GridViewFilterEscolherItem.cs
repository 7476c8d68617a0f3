/*
 * Holds one choosable filter entry with a value, a label and a checked flag, and notifies
 * listeners only when the flag changes.
 */
using System.ComponentModel;

namespace DraroVio.UI.GridViewFilters
{
    public class GridViewFilterEscolherItem : INotifyPropertyChanged
    {
        private bool selecionado;

        public string Valor { get; set; }

        public bool Selecionado
        {
            get
            {
                return selecionado;
            }
            set
            {
                selecionado = value;
                // Raised on every assignment, even when the value is unchanged, and skipped when
                // no handler is attached.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Selecionado"));
            }
        }

        public string Rotulo { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
