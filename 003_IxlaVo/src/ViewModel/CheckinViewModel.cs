/*
 * Holds the check-in label text for a bound view, raising PropertyChanged whenever the Checkin
 * setter or Check replaces it; the constructor stores the navigation, user and client and sets the
 * first label.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace IxlaVo.ViewModel
{
    class CheckinViewModel : INotifyPropertyChanged
    {
        private string _checkin;
        private INavigation Navigation;

        public string Checkin
        {
            get
            {
                return _checkin;
            }
            set
            {
                _checkin = value;
                // The string must match the property name exactly or bound views will not refresh.
                OnPropertyChanged("Checkin");
            }
        }

        public Command NovoCompromissoCmd { get; set; }
        public decimal Mylatitude { get; private set; }
        public decimal Mylongitude { get; private set; }
        public Classes.Usuario User { get; set; }
        public Classes.Cliente Cliente { get; set; }

        public CheckinViewModel(INavigation _navigation, Classes.Usuario _user, Classes.Cliente _cliente)
        {
            User = _user;
            Cliente = _cliente;
            Navigation = _navigation;
            Checkin = "Check-in";
        }

        public void Check(string check)
        {
            // Goes through the setter, so even an unchanged value raises the event.
            Checkin = check;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string NameProperty)
        {
            // Skips raising when nothing is subscribed, as during the constructor's first
            // assignment.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(NameProperty));
            }
        }
    }
}
