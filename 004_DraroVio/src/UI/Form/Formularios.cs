/*
 * Keeps built forms in a process-wide in-memory cache keyed by integer id, each entry pairing the
 * form's DataRow with its FormGrupo groups, so a form can be fetched again and reset instead of
 * rebuilt. CachearForm stores an entry, and ObterDoCache and CheckCached look one up. LimpaValores
 * walks the cached groups and clears each field according to its Tipo, and ClearCache drops one
 * entry or all of them. Nothing locks the shared dictionary.
 */
using System.Collections.Generic;
using System.Data;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;

using DraroVio;

using Newtonsoft.Json;
using Xamarin.Essentials;

namespace DraroVio.UI.Form
{
    public static class Formularios
    {
        /// <summary>
        /// The field is public and ClearCache(0) replaces it, so code that kept the old dictionary
        /// reference still sees the removed entries.
        /// </summary>
        public static Dictionary<int, FormObj> Cache = new Dictionary<int, FormObj>();

        /// <summary>
        /// The first registration for an id wins: a later call with the same id is ignored and does
        /// not replace the stored DataRow or groups. DadosCampos is not set here and stays null.
        /// </summary>
        public static void CachearForm(int id, DataRow dadosForm, List<FormGrupo> layMain)
        {
            if(!Cache.ContainsKey(id)) // Se o Cache ainda não tiver o Form
            {
                FormObj formObj = new FormObj();
                formObj.DadosForm = dadosForm; // DataRow do Form
                formObj.Layout = layMain; // Lista dos Grupos no Form

                Cache.Add(id, formObj); // Adiciona o Formulario como um Objeto no Cache
            }
        }

        /// <summary>
        /// Returns quietly when the id is not cached. Fields are reset in place on the cached
        /// views, so a form that is currently shown displays the cleared values.
        /// </summary>
        public static void LimpaValores(int id)
        {
            if(!CheckCached(id)) // Se ainda não estiver no cache
                return;

            var layGrupos = Cache[id].Layout;

            // Any exception is swallowed by the empty catch, and fields after the failing one keep
            // their values. That includes an InvalidCastException from a child that is not a
            // FormCampo, or from one whose Tipo does not match its class.
            try
            {

                foreach(var fg in layGrupos)
                {
                    foreach(FormCampo campo in fg.Campos)
                    {
                        // Tipo is matched as an exact string to pick the concrete class, so the
                        // cast below must agree with the Tipo.
                        if(campo.Tipo == "CampoEscolha")
                        {
                            var campoTipado = (DraroVio.UI.Form.CampoEscolha)campo;
                            // The choice field holds its value and its visible text separately, so
                            // both are cleared.
                            campoTipado.Valor = System.DBNull.Value;
                            campoTipado.txt.Text = string.Empty;
                        }
                        else if(campo.Tipo == "CampoMulti")
                        {
                            var campoTipado = (DraroVio.UI.Form.YsCampoMultiV2)campo;
                            // The pending insert, update and delete lists are replaced with fresh
                            // empty ones, which discards queued changes. The full data set is
                            // nulled and the displayed source becomes an empty list.
                            campoTipado.ListInsert = new List<Dictionary<string, object>>();
                            campoTipado.ListUpdate = new List<Dictionary<string, object>>();
                            campoTipado.ListDelete = new List<int>();
                            campoTipado.TodosDados = null;
                            campoTipado.FonteDeDados = new List<ObjetoMulti>();
                        }
                        else if(campo.Tipo == "CampoImagemAzure")
                        {
                            var campoTipado = (DraroVio.UI.Form.CampoImagemAzure)campo;
                            campoTipado.LimparCampo();
                        }
                        else if(campo.Tipo == "CampoComboBox")
                        {
                            var campoTipado = (DraroVio.UI.Form.CampoComboBox)campo;
                            campoTipado.Valor = null;
                        }
                        else if(campo.Tipo == "CampoTextoSimples")
                        {
                            var campoTipado = (DraroVio.UI.Form.CampoTextoSimples)campo;
                            // Text-entry fields lose focus and then get DBNull as their value.
                            // CampoMoeda and CampoNumero do the same two steps in the opposite
                            // order.
                            campoTipado.txt.entry.Unfocus();
                            campoTipado.Valor = System.DBNull.Value;
                        }
                        else if(campo.Tipo == "CampoEmail")
                        {
                            var campoTipado = (DraroVio.UI.Form.CampoEmail)campo;
                            campoTipado.txt.entry.Unfocus();
                            campoTipado.Valor = System.DBNull.Value;
                        }
                        else if(campo.Tipo == "CampoCnpjCpf")
                        {
                            var campoTipado = (DraroVio.UI.Form.CampoCnpjCpf)campo;
                            campoTipado.txt.entry.Unfocus();
                            campoTipado.Valor = System.DBNull.Value;
                        }
                        else if(campo.Tipo == "CampoTelefone")
                        {
                            var campoTipado = (DraroVio.UI.Form.CampoTelefone)campo;
                            campoTipado.txt.entry.Unfocus();
                            campoTipado.Valor = System.DBNull.Value;
                        }
                        else if(campo.Tipo == "CampoCep")
                        {
                            var campoTipado = (DraroVio.UI.Form.CampoCep)campo;
                            campoTipado.txt.entry.Unfocus();
                            campoTipado.Valor = System.DBNull.Value;
                        }
                        else if(campo.Tipo == "CampoMoeda")
                        {
                            var campoTipado = (DraroVio.UI.Form.CampoMoeda)campo;
                            campoTipado.Valor = System.DBNull.Value;
                            campoTipado.txt.entry.Unfocus();
                        }
                        else if(campo.Tipo == "CampoNumero")
                        {
                            var campoTipado = (DraroVio.UI.Form.CampoNumero)campo;
                            campoTipado.Valor = System.DBNull.Value;
                            campoTipado.txt.entry.Unfocus();
                        }
                        else if(campo.Tipo == "CampoCodigoBarras")
                        {
                            var campoTipado = (DraroVio.UI.Form.CampoCodigoBarras)campo;
                            campoTipado.txt.entry.Unfocus();
                            campoTipado.Valor = System.DBNull.Value;
                        }
                        else if(campo.Tipo == "CampoTextoMultilinha")
                        {
                            var campoTipado = (DraroVio.UI.Form.CampoTextoMultilinha)campo;
                            campoTipado.txt.entry.Unfocus();
                            campoTipado.Valor = System.DBNull.Value;
                        }
                        else
                        {
                            ((VisualElement)campo).Unfocus();
                            // For any other Tipo, after the generic Unfocus just above, only Valor
                            // is set to DBNull and no type-specific part is touched.
                            campo.Valor = System.DBNull.Value;
                        }
                    }
                }
            }
            catch(System.Exception)
            {
            }

        }

        /// <summary>
        /// Returns null rather than throwing when the id is absent, so callers must check the
        /// result.
        /// </summary>
        public static FormObj ObterDoCache(int id)
        {
            if(Cache.ContainsKey(id))
                return Cache[id];

            return null;
        }

        public static bool CheckCached(int id)
        {
            return Cache.ContainsKey(id);
        }

        /// <summary>
        /// An id of 0 clears everything by swapping in a new dictionary and returns true. Any other
        /// id returns true only if it was present and removed, otherwise false. For example, an
        /// entry cached under id 0 cannot be removed on its own. Exceptions become false.
        /// </summary>
        public static bool ClearCache(int id = 0)
        {
            try
            {
                if(id == 0)
                {
                    Cache = new Dictionary<int, FormObj>();
                    return true;
                }
                else if(Cache.ContainsKey(id))
                {
                    return Cache.Remove(id);
                }
                return false;
            }
            catch(System.Exception)
            {
                return false;
            }

        }
    }

    /// <summary>
    /// Cache entry holding the form's DataRow, a table slot for its fields and the list of its
    /// groups.
    /// </summary>
    public class FormObj
    {
        public DataRow DadosForm;
        public DataTable DadosCampos;
        public List<FormGrupo> Layout;
    }
}
