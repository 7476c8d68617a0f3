using System.ComponentModel;

namespace DraroVio.Relatorio.GridViewFilters
{
    /// <summary>
    /// Classe de apoio ao filtro de usuário, o item a ser escolhido pelo usuário
    /// </summary>
    public class GridViewFilterEscolherItem : INotifyPropertyChanged
    {
        private bool selecionado = false;
        /// <summary>
        /// Raises no change notification, unlike Selecionado.
        /// </summary>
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
                // Fires on every set, even with an unchanged value; nameof keeps the name matching
                // the bound property.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selecionado)));
            }
        }

        public string Rotulo { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
