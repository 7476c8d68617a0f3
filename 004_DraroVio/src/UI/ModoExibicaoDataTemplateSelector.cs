/*
 * Picks a Xamarin.Forms row template for each grid row from that row's "modo_exibicao" value and
 * builds the templates from a table of column settings. Each constructor reads the settings table
 * once and stores finished templates in the properties. OnSelectTemplate then only compares the
 * row value and hands back one of them. For grid pages the settings use "grco_" fields and produce
 * ColunaSimples or ColunaLadoALado views; for reports they use "reco_" fields and produce only the
 * report ColunaSimples view. Every created view forwards its SelecaoAlterada event to the owning
 * page.
 */
using System;
using Xamarin.Forms;
using System.Data;
using DraroVio.UI.GridViewColumns;
using DraroVio.Dados;
using System.Linq;

namespace DraroVio.UI
{
    public class ModoExibicaoDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Any of these may be null when the settings table has no row for that display mode.
        /// </summary>
        public DataTemplate ColunaSimples { get; set; }
        public DataTemplate ColunaFoto { get; set; }
        public DataTemplate ColunaLadoALado { get; set; }
        
        /// <summary>
        /// Builds all three templates for a grid page; each call filters the same table by a
        /// different mode prefix.
        /// </summary>
        public ModoExibicaoDataTemplateSelector(DataTable tabelaColunas, GridPage pagina)
        {
            ColunaSimples = obterDataTemplate(GridPageModoExibicao.ColunaSimples, tabelaColunas, pagina);
            ColunaFoto = obterDataTemplate(GridPageModoExibicao.ColunaFoto, tabelaColunas, pagina);
            ColunaLadoALado = obterDataTemplate(GridPageModoExibicao.ColunaLadoALado, tabelaColunas, pagina);
        }

        /// <summary>
        /// Sets only ColunaSimples, so ColunaFoto and ColunaLadoALado stay null for report grids.
        /// </summary>
        public ModoExibicaoDataTemplateSelector(DataTable tabelaColunas, DraroVio.Relatorio.RelatorioGrid pagina)
        {
            ColunaSimples = obterDataTemplateRelatorio(GridPageModoExibicao.ColunaSimples, tabelaColunas, pagina);
        }

        /// <summary>
        /// The item must be a YsDataRow, or the cast throws.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Compares text forms, so a stored 1 and a stored "1" both match.
            if(((YsDataRow)item)["modo_exibicao"].ToString() == 1.ToString())
            {
                return ColunaFoto;
            }
            else if (((YsDataRow)item)["modo_exibicao"].ToString() == 0.ToString())
            {
                return ColunaSimples;
            }
            else
            {
                // Any value other than "0" or "1" lands here, including the empty text of a
                // DBNull.
                return ColunaLadoALado;
            }
        }

        /// <summary>
        /// Returns null when no settings row belongs to the mode; otherwise returns a template
        /// whose factory closes over the field names resolved here.
        /// </summary>
        private DataTemplate obterDataTemplate(GridPageModoExibicao modoExibicao, DataTable tabelaColunas, GridPage pagina)
        {
            // Enum ToString gives the member name, so ColunaSimples keeps rows whose grco_modo
            // starts with "ColunaSimples.". The query is deferred, so each Count and Where below
            // runs it again over the table.
            var itensModoExibicao = tabelaColunas.AsEnumerable().Where(l => l["grco_modo"].ToString().StartsWith(modoExibicao.ToString() + ".")).OrderBy(l => Convert.ToInt32(l["grco_ordem"]));
            if(itensModoExibicao.Count() == 0)
            {
                return null;
            }

            // A row matches a slot by suffix, so "ColunaSimples.Coluna1" fills coluna1Campo. With
            // two rows for one slot, First takes the one with the lower grco_ordem. A missing slot
            // gives null.
            string coluna1Campo = itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna1")).Count() > 0 ? itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna1")).First()["grco_campo"].ToString() : null;
            string coluna2Campo = itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna2")).Count() > 0 ? itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna2")).First()["grco_campo"].ToString() : null;
            string coluna3Campo = itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna3")).Count() > 0 ? itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna3")).First()["grco_campo"].ToString() : null;
            string coluna4Campo = itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna4")).Count() > 0 ? itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna4")).First()["grco_campo"].ToString() : null;
            string coluna5Campo = itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna5")).Count() > 0 ? itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna5")).First()["grco_campo"].ToString() : null;
            string colunaIcone = itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".ColunaIcone")).Count() > 0 ? itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".ColunaIcone")).First()["grco_campo"].ToString() : null;
            string colunaCor = itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".ColunaCor")).Count() > 0 ? itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".ColunaCor")).First()["grco_campo"].ToString() : null;
            string colunaFoto = itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".ColunaFoto")).Count() > 0 ? itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".ColunaFoto")).First()["grco_campo"].ToString() : null;

            // Formats are read from the same row that supplied the field name for each slot.
            string coluna1CampoFormato = itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna1")).Count() > 0 ? itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna1")).First()["grco_formato"].ToString() : null;
            string coluna2CampoFormato = itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna2")).Count() > 0 ? itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna2")).First()["grco_formato"].ToString() : null;
            string coluna3CampoFormato = itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna3")).Count() > 0 ? itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna3")).First()["grco_formato"].ToString() : null;
            string coluna4CampoFormato = itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna4")).Count() > 0 ? itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna4")).First()["grco_formato"].ToString() : null;
            string coluna5CampoFormato = itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna5")).Count() > 0 ? itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna5")).First()["grco_formato"].ToString() : null;

            // An empty format becomes null, so "" and a missing slot look the same to the column
            // view.
            coluna1CampoFormato = coluna1CampoFormato != null && coluna1CampoFormato.Length == 0 ? null : coluna1CampoFormato;
            coluna2CampoFormato = coluna2CampoFormato != null && coluna2CampoFormato.Length == 0 ? null : coluna2CampoFormato;
            coluna3CampoFormato = coluna3CampoFormato != null && coluna3CampoFormato.Length == 0 ? null : coluna3CampoFormato;
            coluna4CampoFormato = coluna4CampoFormato != null && coluna4CampoFormato.Length == 0 ? null : coluna4CampoFormato;
            coluna5CampoFormato = coluna5CampoFormato != null && coluna5CampoFormato.Length == 0 ? null : coluna5CampoFormato;

            if (modoExibicao == GridPageModoExibicao.ColunaSimples)
            {
                // The factory runs once per created cell, so each view gets its own handler and
                // page reference.
                return new DataTemplate(() =>
                {
                    var grdColuna = new ColunaSimples(coluna1Campo, coluna2Campo, coluna3Campo, coluna4Campo, coluna5Campo, coluna1CampoFormato, coluna2CampoFormato, coluna3CampoFormato, coluna4CampoFormato, coluna5CampoFormato, colunaIcone, colunaCor, colunaFoto)
                    {
                        Pagina = pagina
                    };

                    // The handler passes the view itself to the page, so the page can tell which
                    // row's selection changed.
                    grdColuna.SelecaoAlterada += async (sender, e)  => await pagina.SelecaoAlterada((View)sender);
                    
                    return grdColuna;
                });
            }
            else if (modoExibicao != GridPageModoExibicao.ColunaSimples)
            {
                // Read only on this branch, because ColunaLadoALado takes an image field instead
                // of icon, colour and photo fields. ColunaFoto settings also end up in this
                // side-by-side view.
                string colunaImagem = itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".ColunaImagem")).Count() > 0 ? itensModoExibicao.Where(x => x["grco_modo"].ToString().EndsWith(".ColunaImagem")).First()["grco_campo"].ToString() : null;

                return new DataTemplate(() =>
                {
                    // The image field sits between the field names and the formats in this
                    // constructor, unlike the ColunaSimples order above.
                    var grdColuna = new ColunaLadoALado(coluna1Campo, coluna2Campo, coluna3Campo, coluna4Campo, coluna5Campo, colunaImagem, coluna1CampoFormato, coluna2CampoFormato, coluna3CampoFormato, coluna4CampoFormato, coluna5CampoFormato)
                    {
                        Pagina = pagina
                    };

                    grdColuna.SelecaoAlterada += async (sender, e) => await pagina.SelecaoAlterada((View)sender);

                    return grdColuna;
                });
            }
            return null;
        }

        /// <summary>
        /// Works like obterDataTemplate but uses the report settings fields and the report view
        /// type. It fills four columns and an icon, with no colour or photo slot.
        /// </summary>
        private DataTemplate obterDataTemplateRelatorio(GridPageModoExibicao modoExibicao, DataTable tabelaColunas, DraroVio.Relatorio.RelatorioGrid pagina)
        {
            // Uses the "reco_" fields, so a table with only "grco_" columns fails here when a row
            // is read.
            var itensModoExibicao = tabelaColunas.AsEnumerable().Where(l => l["reco_modo"].ToString().StartsWith(modoExibicao.ToString() + ".")).OrderBy(l => Convert.ToInt32(l["reco_ordem"]));
            if (itensModoExibicao.Count() == 0)
            {
                return null;
            }

            // Only slots Coluna1 to Coluna4 are read. A "Coluna5" setting in this table is
            // ignored.
            string coluna1Campo = itensModoExibicao.Where(x => x["reco_modo"].ToString().EndsWith(".Coluna1")).Count() > 0 ? itensModoExibicao.Where(x => x["reco_modo"].ToString().EndsWith(".Coluna1")).First()["reco_campo"].ToString() : null;
            string coluna2Campo = itensModoExibicao.Where(x => x["reco_modo"].ToString().EndsWith(".Coluna2")).Count() > 0 ? itensModoExibicao.Where(x => x["reco_modo"].ToString().EndsWith(".Coluna2")).First()["reco_campo"].ToString() : null;
            string coluna3Campo = itensModoExibicao.Where(x => x["reco_modo"].ToString().EndsWith(".Coluna3")).Count() > 0 ? itensModoExibicao.Where(x => x["reco_modo"].ToString().EndsWith(".Coluna3")).First()["reco_campo"].ToString() : null;
            string coluna4Campo = itensModoExibicao.Where(x => x["reco_modo"].ToString().EndsWith(".Coluna4")).Count() > 0 ? itensModoExibicao.Where(x => x["reco_modo"].ToString().EndsWith(".Coluna4")).First()["reco_campo"].ToString() : null;
            string colunaIcone = itensModoExibicao.Where(x => x["reco_modo"].ToString().EndsWith(".ColunaIcone")).Count() > 0 ? itensModoExibicao.Where(x => x["reco_modo"].ToString().EndsWith(".ColunaIcone")).First()["reco_campo"].ToString() : null;

            string coluna1CampoFormato = itensModoExibicao.Where(x => x["reco_modo"].ToString().EndsWith(".Coluna1")).Count() > 0 ? itensModoExibicao.Where(x => x["reco_modo"].ToString().EndsWith(".Coluna1")).First()["reco_formato"].ToString() : null;
            string coluna2CampoFormato = itensModoExibicao.Where(x => x["reco_modo"].ToString().EndsWith(".Coluna2")).Count() > 0 ? itensModoExibicao.Where(x => x["reco_modo"].ToString().EndsWith(".Coluna2")).First()["reco_formato"].ToString() : null;
            string coluna3CampoFormato = itensModoExibicao.Where(x => x["reco_modo"].ToString().EndsWith(".Coluna3")).Count() > 0 ? itensModoExibicao.Where(x => x["reco_modo"].ToString().EndsWith(".Coluna3")).First()["reco_formato"].ToString() : null;
            string coluna4CampoFormato = itensModoExibicao.Where(x => x["reco_modo"].ToString().EndsWith(".Coluna4")).Count() > 0 ? itensModoExibicao.Where(x => x["reco_modo"].ToString().EndsWith(".Coluna4")).First()["reco_formato"].ToString() : null;

            // Same empty-to-null rule as the grid path, for the four report formats.
            coluna1CampoFormato = coluna1CampoFormato != null && coluna1CampoFormato.Length == 0 ? null : coluna1CampoFormato;
            coluna2CampoFormato = coluna2CampoFormato != null && coluna2CampoFormato.Length == 0 ? null : coluna2CampoFormato;
            coluna3CampoFormato = coluna3CampoFormato != null && coluna3CampoFormato.Length == 0 ? null : coluna3CampoFormato;
            coluna4CampoFormato = coluna4CampoFormato != null && coluna4CampoFormato.Length == 0 ? null : coluna4CampoFormato;
            
            if (modoExibicao == GridPageModoExibicao.ColunaSimples)
            {                
                return new DataTemplate(() =>
                {
                    // The fully qualified name selects the report's ColunaSimples, not the one in
                    // DraroVio.UI.GridViewColumns.
                    var grdColuna = new DraroVio.Relatorio.GridViewColumns.ColunaSimples(coluna1Campo, coluna2Campo, coluna3Campo, coluna4Campo, coluna1CampoFormato, coluna2CampoFormato, coluna3CampoFormato, coluna4CampoFormato, colunaIcone)
                    {
                        Pagina = pagina
                    };

                    grdColuna.SelecaoAlterada += async (sender, e) => await pagina.SelecaoAlterada((View)sender);

                    return grdColuna;
                });
            }
            
            // Reached for any mode other than ColunaSimples, so report rows never get a photo or
            // side-by-side template.
            return null;
        }
    }
}
