using System;
using System.IO;
using Xamarin.Forms;
using DraroVio.AccessControl;
using OblaTra.Common;

namespace DraroVio
{
    /// <summary>
    /// Static access to settings kept in Application.Current.Properties, plus the per-session data
    /// folder and database path built from them.
    /// </summary>
    public static class Reg
    {
        public static string DiretorioUsuario
        {
            get
            {
                var dir = string.Empty;

                // With per-user access the folder is "<CustomerID>_<UserID>", otherwise
                // "<CustomerID>" alone, so all users of one customer share one database. A null ID
                // formats as empty text, e.g. "/12_" when UserID is null.
                if (AcessoPorUser)
                    dir = Environment.GetFolderPath(
                        Environment.SpecialFolder.LocalApplicationData) +
                        string.Format("/{0}_{1}", UserSession.CustomerID, UserSession.UserID);
                else
                    dir = Environment.GetFolderPath(
                        Environment.SpecialFolder.LocalApplicationData) +
                        string.Format("/{0}", UserSession.CustomerID);
                
                // Reading this property creates the folder on first use, so the database file can
                // be created inside it.
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                return dir;
            }
        }

        public static string CaminhoBaseDados
        {
            get { return DiretorioUsuario + "/db.db3"; }
        }

        public static AuthInfo AuthInfo
        {
            get {
                // The login is stored as one string and parsed again on each read, so every
                // UserSession property read calls AuthInfo.FromString.
                if (getPropriedade<string>("sv-auth-info-str") != null)
                    return AuthInfo.FromString(getPropriedade<string>("sv-auth-info-str"));
                return null;
            }
            set
            {
                setPropriedade("sv-auth-info-str", value != null ? value.ToString() : null);
            }
        }

        public static bool AcessoPorUser
        {
            get { return getPropriedade<bool>("sv-tipo-acesso"); }
            set { setPropriedade("sv-tipo-acesso", value); }
        }

        public static bool CacheFotosCompleto
        {
            get { return getPropriedade<bool>("sv-cache-foto-completo"); }
            set { setPropriedade("sv-cache-foto-completo", value); }
        }

        /// <summary>
        /// Returns default(T) when the key is absent, so an unset flag reads as false. The cast
        /// throws if the stored value is of another type.
        /// </summary>
        public static T getPropriedade<T>(string nome)
        {
            if (!Application.Current.Properties.ContainsKey(nome))
                return default(T);
            return (T)Application.Current.Properties[nome];
        }

        public static void setPropriedade(string nome, object valor)
        {
            // Passing null removes the key instead of storing null, so a later read gets
            // default(T).
            if (valor == null)
            {
                if (Application.Current.Properties.ContainsKey(nome))
                    Application.Current.Properties.Remove(nome);
            }
            else
            {
                Application.Current.Properties[nome] = valor;
            }

            // The save is started without being awaited, so it can still be running when this
            // method returns.
            Application.Current.SavePropertiesAsync();
        }
    }
}
