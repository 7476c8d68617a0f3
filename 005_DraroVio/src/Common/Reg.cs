/*
 * Holds the app's global settings and paths. Most flags live in Xamarin.Forms
 * Application.Current.Properties through getPropriedade and setPropriedade, so they persist across
 * launches. The page, assembly and resource settings are plain static properties kept only in
 * memory. The signed-in session is stored there as text and parsed back on each read of AuthInfo.
 * Every file path is built under a folder per customer, or per customer and user when
 * AcessoPorUser is true, so AuthInfo and AcessoPorUser should be set before any path is asked for.
 */
using System;
using System.IO;
using Xamarin.Forms;
using DraroVio.AccessControl;
using OblaTra.Common;

namespace DraroVio
{
    public static class Reg
    {
        public static string DiretorioUsuario
        {
            get
            {
                var dir = string.Empty;

                // Example: customer 12 and user 5 give <LocalApplicationData>/12_5 with per-user
                // access, or <LocalApplicationData>/12 without it. With no session the null ids
                // format as empty text, giving /_ or /.
                if (AcessoPorUser)
                    dir = Environment.GetFolderPath(
                        Environment.SpecialFolder.LocalApplicationData) +
                        string.Format("/{0}_{1}", UserSession.CustomerID, UserSession.UserID);
                else
                    dir = Environment.GetFolderPath(
                        Environment.SpecialFolder.LocalApplicationData) +
                        string.Format("/{0}", UserSession.CustomerID);
                
                // The folder is created on every read if it is missing, so callers of any path
                // below can write to it at once.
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
                // A missing key yields null, so AuthInfo stays null until a session is stored, and
                // assigning null removes the key again.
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

        /// <summary>Name of the system the app is (e.g. sent as sv-system to the server).</summary>
        public static string Sistema { get; set; }

        /// <summary>The app's assembly, where pages named by type name are looked up.</summary>
        public static System.Reflection.Assembly AppAssembly { get; set; }

        /// <summary>Full type name of the start page (home) inside AppAssembly.</summary>
        public static string PaginaDefault { get; set; }

        /// <summary>Full type name of the sign-in page inside AppAssembly.</summary>
        public static string DiretorioAcessoPage { get; set; }

        public static MasterDetailPage MasterPage { get; set; }

        public static ContentPage AcessoPage { get; set; }

        /// <summary>Embedded resource names (in AppAssembly) of the menu logo and the camera thumbnail.</summary>
        public static string CaminhoLogoMenu { get; set; }
        public static string CaminhoThumbCamera { get; set; }

        /// <summary>Id the push service gave this device.</summary>
        public static string NotificationId { get; set; }

        /// <summary>
        /// Same value as UserSession.Token, read through the same parsed session.
        /// </summary>
        public static string Token
        {
            get { return AuthInfo?.Token; }
        }

        public static bool Logado
        {
            get { return getPropriedade<bool>("sv-logado"); }
            set { setPropriedade("sv-logado", value); }
        }

        /// <summary>A user signed in on this device before and did not sign out.</summary>
        public static bool UsuarioJaLogou
        {
            // Both the stored session and the flag are needed; clearing either one makes this
            // false.
            get { return AuthInfo != null && Logado; }
        }

        public static bool UsarAutenticacaoLocal
        {
            get { return getPropriedade<bool>("sv-autenticacao-local"); }
            set { setPropriedade("sv-autenticacao-local", value); }
        }

        public static bool AutoSync
        {
            get { return getPropriedade<bool>("sv-auto-sync"); }
            set { setPropriedade("sv-auto-sync", value); }
        }

        public static bool CachearImagens
        {
            get { return getPropriedade<bool>("sv-cachear-imagens"); }
            set { setPropriedade("sv-cachear-imagens", value); }
        }

        /// <summary>null: not asked yet.</summary>
        public static bool? UsarDadosMoveisCacheImagem
        {
            get { return getPropriedade<bool?>("sv-dados-moveis-cache-imagem"); }
            set { setPropriedade("sv-dados-moveis-cache-imagem", value); }
        }

        public static bool? UsarDadosMoveisSincronia
        {
            get { return getPropriedade<bool?>("sv-dados-moveis-sincronia"); }
            set { setPropriedade("sv-dados-moveis-sincronia", value); }
        }

        /// <summary>Schema (XSD) of the local database, unpacked by the full sync.</summary>
        public static string CaminhoXSD
        {
            get { return DiretorioUsuario + "/db.xsd"; }
        }

        /// <summary>Archive the full sync downloads.</summary>
        public static string CaminhoArquivoSincroniaTotal
        {
            get { return DiretorioUsuario + "/full.lz4"; }
        }

        public static string DiretorioSincronia
        {
            get { return Subdiretorio("sync"); }
        }

        public static string DiretorioCacheImagens
        {
            get { return Subdiretorio("imagens"); }
        }

        public static string DiretorioTemporario
        {
            get { return Subdiretorio("tmp"); }
        }

        /// <summary>
        /// Shared by the folder properties above: it creates the subfolder under the user folder on
        /// first use, e.g. "sync" gives &lt;user folder&gt;/sync.
        /// </summary>
        static string Subdiretorio(string nome)
        {
            var dir = DiretorioUsuario + "/" + nome;
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Returns default(T) for a missing key: false for bool and null for string or bool?. A
        /// stored value of another type makes the cast throw InvalidCastException.
        /// </summary>
        public static T getPropriedade<T>(string nome)
        {
            if (!Application.Current.Properties.ContainsKey(nome))
                return default(T);
            return (T)Application.Current.Properties[nome];
        }

        public static void setPropriedade(string nome, object valor)
        {
            // Null removes the key, so a later read gets the default again instead of a stored
            // null.
            if (valor == null)
            {
                if (Application.Current.Properties.ContainsKey(nome))
                    Application.Current.Properties.Remove(nome);
            }
            else
            {
                Application.Current.Properties[nome] = valor;
            }

            // The save is started but not awaited, so this returns before the properties reach
            // storage.
            Application.Current.SavePropertiesAsync();
        }
    }
}
