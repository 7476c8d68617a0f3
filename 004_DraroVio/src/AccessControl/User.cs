/*
 * Answers permission questions for the logged-in user from the permissao table, which is read once
 * and kept in a static field. Every check goes through getTablePermissionFromCache, which queries
 * only while that field is null. Each check matches rows on action id, module id and
 * UserSession.UserID. Logout resets the stored session flags, empties this cache and the form
 * cache, and can replace the main page with the access page.
 */
using System;
using System.Threading.Tasks;
using System.Data;
using System.Linq;
using DraroVio.Dados.SQLite;
using DraroVio;
using DraroVio.UI;
using OblaTra.Client.Mobile;
using Xamarin.Forms;

namespace DraroVio.AccessControl
{
    public class User
    {
        /// <summary>Action ids of the permission table.</summary>
        public static class TipoPermissao
        {
            /// <summary>
            /// Same numbers as NivelAcesso; they are compared against perm_acao_id.
            /// </summary>
            public const int Acessar = 1;
            public const int Visualizar = 2;
            public const int Inserir = 3;
            public const int Alterar = 4;
            public const int Excluir = 5;
        }

        /// <summary>
        /// Holds every user's rows, since the query has no filter; null means not loaded yet.
        /// </summary>
        private static DataTable tabelaPermissao;

        public static void ClearCache()
        {
            tabelaPermissao = null;
        }

        public static async Task<bool> CheckPermission(int moduloId, int acaoId)
        {

            tabelaPermissao = await getTablePermissionFromCache();

            var p = tabelaPermissao.AsEnumerable()
                .Where(l => (Convert.ToInt32(l["perm_acao_id"]) == acaoId) && (Convert.ToInt32(l["perm_modu_id"]) == moduloId) && (Convert.ToInt32(l["perm_cola_id"]) == UserSession.UserID))
                .Select(l => Convert.ToBoolean(l["perm_permissao"]));

            // A missing row means denied; with duplicate rows the first one wins.
            return (p.Count() > 0 ? p.First() : false);
        }

        /// <summary>
        /// The default action 2 is Visualizar.
        /// </summary>
        public static async Task<string> GetIdsAllowed(int moduloId, int acaoId = 2)
        {

            tabelaPermissao = await getTablePermissionFromCache();

            var p = tabelaPermissao.AsEnumerable()
                .Where(l => (Convert.ToInt32(l["perm_acao_id"]) == acaoId) && (Convert.ToInt32(l["perm_modu_id"]) == moduloId) && (Convert.ToInt32(l["perm_cola_id"]) == UserSession.UserID))
                .Select(l => Convert.ToString(l["perm_ids_colaboradores"]));


            if (p.Count() > 0)
            {
                // Convert.ToString turns a DBNull column into an empty string, so a null list and
                // a missing row both give "".
                return p.First();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Verifica se o colaborador tem uma permissão para ler e/ou visualizar determinada funcionalidade.
        /// </summary>
        public static async Task<PermissaoRestrita> CheckPermissionRestrict(int moduloId, int acaoId)
        {
            tabelaPermissao = await getTablePermissionFromCache();
            var p = tabelaPermissao.AsEnumerable()
                .Where(l => (Convert.ToInt32(l["perm_acao_id"]) == acaoId) && (Convert.ToInt32(l["perm_modu_id"]) == moduloId) && (Convert.ToInt32(l["perm_cola_id"]) == UserSession.UserID))
                .FirstOrDefault();

            // With no row, the answer is neither allowed nor restricted.
            if (p != null)
            {
                var allowed = Convert.ToBoolean(p["perm_permissao"]);
                var restrito = Convert.ToBoolean(p["perm_restrito"]);
                return new PermissaoRestrita(allowed, restrito);
            }
            return new PermissaoRestrita(false, false);

        }

        private static async Task<DataTable> getTablePermissionFromCache()
        {
            // ClearCache sets the field to null, so the next check reads the table again.
            if (tabelaPermissao == null)
            {
                using (var dados = new Data())
                {
                    dados.Sql = "SELECT * FROM permissao";
                    tabelaPermissao = await dados.GetDataTable();
                }
            }

            return tabelaPermissao;
        }

        /// <summary>
        /// Clears the caches before changing the page, so the next login loads permissions again;
        /// with redirect false, the current page stays.
        /// </summary>
        public static void Logout(bool redirect = true)
        {
            Reg.UsarDadosMoveisCacheImagem = null;
            Reg.UsarDadosMoveisSincronia = null;
            Reg.UsarAutenticacaoLocal = false;
            Reg.Logado = false;
            Reg.CacheFotosCompleto = false;
            ClearCache();
            UI.Form.Formularios.ClearCache();
            Reg.AuthInfo = null;
            OblaTra.Client.Mobile.Config.CurrentSyncUid = null;

            if (redirect)
            {
                if (Reg.AcessoPage == null)
                {
                    // With no stored page instance, one is built by reflection from the type name
                    // Reg.DiretorioAcessoPage in Reg.AppAssembly.
                    var page = (ContentPage)Activator.CreateInstance(Reg.AppAssembly.GetType(Reg.DiretorioAcessoPage));

                    if (page != null)
                    {
                        Application.Current.MainPage = new YsNavigationPage(page);
                    }
                }
                else
                {
                    Application.Current.MainPage = new YsNavigationPage(Reg.AcessoPage);
                }
            }
        }

    }

    /// <summary>
    /// Answer of CheckPermissionRestrict: whether the action is allowed, and whether it is
    /// restricted to the user's own records. Deconstructs as (permissao, restrito).
    /// </summary>
    public struct PermissaoRestrita
    {
        public PermissaoRestrita(bool permissao, bool restrito)
        {
            this.permissao = permissao;
            this.restrito = restrito;
        }

        public bool permissao;
        public bool restrito;

        /// <summary>
        /// Each alias reads one of the same two fields; Item1 and Item2 give the tuple order.
        /// </summary>
        public bool PossuiPermissao => permissao;
        public bool HasPermission => permissao;
        public bool PossuiRestricao => restrito;
        public bool HasRestrict => restrito;
        public bool Item1 => permissao;
        public bool Item2 => restrito;

        public void Deconstruct(out bool permissao, out bool restrito)
        {
            permissao = this.permissao;
            restrito = this.restrito;
        }
    }
}
