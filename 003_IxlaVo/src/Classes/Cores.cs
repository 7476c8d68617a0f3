/*
 * Holds two strings and a background colour as bindable properties; each setter stores its value,
 * then raises PropertyChanged with that property's name.
 */
using System.ComponentModel;

namespace IxlaVo.Classes
{
    public class Cores : INotifyPropertyChanged
    {
        string coresProduto;
        string prodNome;
        /// <summary>
        /// Starts transparent until a caller assigns a colour.
        /// </summary>
        System.Drawing.Color corbackground = System.Drawing.Color.Transparent;

        public string CoresProduto
        {
            get { return coresProduto; }
            set { coresProduto = value; OnPropertyChanged("CoresProduto"); }
        }
        public string ProdNome { get { return prodNome; } set { prodNome = value; OnPropertyChanged("ProdNome"); } }
        public System.Drawing.Color Corbackground { get { return corbackground; } set { corbackground = value; OnPropertyChanged("Corbackground"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name)
        {
            // With no subscribers the event is null, so this check skips the invocation rather
            // than throwing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
