/*
 * Persists the app's sync state between sessions in the Xamarin.Forms application property store,
 * and passes through the API base URL from the shared client configuration. Each typed property
 * uses a fixed key, reading through getPropriedade and writing through setPropriedade. Setting a
 * property to null deletes its key, so later reads return the type's default, which is null for
 * every property here. Each write also asks the store to save itself.
 */
using System;
using System.Collections.Generic;
using OblaTra.Common;
using Xamarin.Forms;

namespace OblaTra.Client.Mobile
{
    public static class Config
    {
        internal static string UrlBaseApi
        {
            get
            {
                return OblaTra.Client.Config.UrlBaseApi;
            }
        }
        internal static DateTime? LastServerSyncDateTime
        {
            get
            {
                return getPropriedade<DateTime?>("sv-last-server-sync-dt");
            }
            set
            {
                setPropriedade("sv-last-server-sync-dt", value);
            }
        }
        public static string CurrentSyncUid
        {
            get
            {
                return getPropriedade<string>("sv-current-sync-uid");
            }
            set
            {
                setPropriedade("sv-current-sync-uid", value);
            }
        }
        internal static string TriggersSQL
        {
            get
            {
                return getPropriedade<string>("sv-triggers-sql");
            }
            set
            {
                setPropriedade("sv-triggers-sql", value);
            }
        }
        /// <summary>
        /// Recupera uma propriedade armazenada no aplicativo
        /// </summary>
        /// <typeparam name="T">Tipo da variável a ser recuperada</typeparam>
        /// <param name="nome">Nome da propriedade</param>
        /// <returns>Valor da variável</returns>
        public static T getPropriedade<T>(string nome)
        {
            // A missing key yields default(T) instead of throwing. A stored value of an
            // incompatible type makes the cast throw InvalidCastException.
            if (!Application.Current.Properties.ContainsKey(nome))
                return default(T);
            else
                return (T)Application.Current.Properties[nome];
        }

        /// <summary>
        /// Armazena uma variável para recuperar posteriormente
        /// </summary>
        /// <param name="nome">Nome da propriedade</param>
        /// <param name="valor">Valor da propriedade</param>
        public static void setPropriedade(string nome, object valor)
        {
            // Null is never stored. The key is removed instead, so a cleared value reads back as
            // default(T) through the missing-key branch of getPropriedade.
            if(valor == null)
            {
                if(Application.Current.Properties.ContainsKey(nome))
                {
                    Application.Current.Properties.Remove(nome);
                }
            }
            else
            {
                Application.Current.Properties[nome] = valor;
            }
            // The save task is started but not awaited, so this method returns before the store
            // has been written.
            Application.Current.SavePropertiesAsync();
        }
    }
}
