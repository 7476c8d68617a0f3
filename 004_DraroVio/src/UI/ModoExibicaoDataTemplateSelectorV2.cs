/*
 * Builds up to three list-cell templates (simple, photo and side-by-side) from a table of column
 * settings, then picks one for each row from that row's "modo_exibicao" value. The constructor
 * calls obterDataTemplate once per display mode. Each call takes the settings rows for that mode,
 * reads a field name and format for each slot, and returns a DataTemplate whose factory creates a
 * ColunaSimplesV2 or ColunaLadoALadoV2 view. Every created view forwards its SelecaoAlterada event
 * to the same GridPageV2.
 */
using System;
using System.Data;
using System.Linq;
using Xamarin.Forms;

using DraroVio.UI.GridViewColumns;

namespace DraroVio.UI
{
    public class ModoExibicaoDataTemplateSelectorV2 : DataTemplateSelector
    {
        /// <summary>
        /// Each template property is null when the settings table has no row for its mode, and
        /// OnSelectTemplate then hands that null back for rows in that mode.
        /// </summary>
        public DataTemplate ColunaSimples { get; set; }
        public DataTemplate ColunaFoto { get; set; }
        public DataTemplate ColunaLadoALado { get; set; }

        /// <summary>
        /// Field names and formats are read from tabelaColunas once, here. The page passed in is
        /// captured by every cell the templates later produce.
        /// </summary>
        public ModoExibicaoDataTemplateSelectorV2(System.Data.DataTable tabelaColunas, GridPageV2 pagina)
        {
            this.ColunaSimples = this.obterDataTemplate(GridPageModoExibicao.ColunaSimples, tabelaColunas, pagina);
            this.ColunaFoto = this.obterDataTemplate(GridPageModoExibicao.ColunaFoto, tabelaColunas, pagina);
            // The photo mode goes through the else branch of obterDataTemplate, so its template
            // also builds a ColunaLadoALadoV2 view, set up from the rows prefixed with ColunaFoto.
            this.ColunaLadoALado = this.obterDataTemplate(GridPageModoExibicao.ColunaLadoALado, tabelaColunas, pagina);
        }

        //https://forums.xamarin.com/discussion/29105/datatemplateselector-how-to-use-binding
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The value is compared as text, so 1 selects the photo template, 0 the simple one,
            // and any other value falls through to the side-by-side template. The item must be a
            // Dados.YsDataRow or the cast throws.
            if ((((Dados.YsDataRow)item)["modo_exibicao"]).ToString() == (1).ToString())
            {
                return this.ColunaFoto;
            }
            else if ((((Dados.YsDataRow)item)["modo_exibicao"]).ToString() == (0).ToString())
            {
                return this.ColunaSimples;
            }
            else
            {
                return this.ColunaLadoALado;
            }

        }

        #region Obter DataTemplate

        private DataTemplate obterDataTemplate(GridPageModoExibicao modoExibicao, System.Data.DataTable tabelaColunas, GridPageV2 pagina)
        {
            // A row belongs to a mode when grco_modo has the form "ColunaSimples.Coluna1": mode
            // name, a dot, then a slot name. Sorting by grco_ordem means that when two rows name
            // the same slot, the lowest order wins, because each lookup below takes First().
            EnumerableRowCollection<DataRow> colunas = tabelaColunas.AsEnumerable()
                            .Where(l => l["grco_modo"].ToString().StartsWith(modoExibicao.ToString() + "."))
                            .OrderBy(l => Convert.ToInt32(l["grco_ordem"]));
            //Condição: caso a quantidade de colunas seja maior que zero
            if (colunas.Count() == 0) { return null; }
            //-------------------------------------------------
            //Obter as configurações para as colunas
            //Coluna1
            String coluna1Campo = colunas.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna1")).Count() > 0 ? colunas.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna1")).First()["grco_campo"].ToString() : null;
            // Each slot is found by the suffix after the dot. A slot with no row yields a null
            // field name.
            String coluna2Campo = colunas.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna2")).Count() > 0 ? colunas.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna2")).First()["grco_campo"].ToString() : null;
            String coluna3Campo = colunas.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna3")).Count() > 0 ? colunas.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna3")).First()["grco_campo"].ToString() : null;
            String coluna4Campo = colunas.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna4")).Count() > 0 ? colunas.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna4")).First()["grco_campo"].ToString() : null;
            String coluna5Campo = colunas.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna5")).Count() > 0 ? colunas.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna5")).First()["grco_campo"].ToString() : null;
            String colunaIcone = colunas.Where(x => x["grco_modo"].ToString().EndsWith(".ColunaIcone")).Count() > 0 ? colunas.Where(x => x["grco_modo"].ToString().EndsWith(".ColunaIcone")).First()["grco_campo"].ToString() : null;
            String colunaCor = colunas.Where(x => x["grco_modo"].ToString().EndsWith(".ColunaCor")).Count() > 0 ? colunas.Where(x => x["grco_modo"].ToString().EndsWith(".ColunaCor")).First()["grco_campo"].ToString() : null;
            String colunaFoto = colunas.Where(x => x["grco_modo"].ToString().EndsWith(".ColunaFoto")).Count() > 0 ? colunas.Where(x => x["grco_modo"].ToString().EndsWith(".ColunaFoto")).First()["grco_campo"].ToString() : null;
            //Formatação da coluna
            String coluna1CampoFormato = colunas.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna1")).Count() > 0 ? colunas.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna1")).First()["grco_formato"].ToString() : null;
            // The format comes from the same row as the slot's field, via grco_formato.
            String coluna2CampoFormato = colunas.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna2")).Count() > 0 ? colunas.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna2")).First()["grco_formato"].ToString() : null;
            String coluna3CampoFormato = colunas.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna3")).Count() > 0 ? colunas.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna3")).First()["grco_formato"].ToString() : null;
            String coluna4CampoFormato = colunas.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna4")).Count() > 0 ? colunas.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna4")).First()["grco_formato"].ToString() : null;
            String coluna5CampoFormato = colunas.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna5")).Count() > 0 ? colunas.Where(x => x["grco_modo"].ToString().EndsWith(".Coluna5")).First()["grco_formato"].ToString() : null;
            //Avaliar os formatos
            coluna1CampoFormato = coluna1CampoFormato == null ? null : coluna1CampoFormato.Length == 0 ? null : coluna1CampoFormato;
            // As for Coluna1 just above, an empty format becomes null. A slot with a blank format
            // and a slot with no row therefore look the same to the cell views.
            coluna2CampoFormato = coluna2CampoFormato == null ? null : coluna2CampoFormato.Length == 0 ? null : coluna2CampoFormato;
            coluna3CampoFormato = coluna3CampoFormato == null ? null : coluna3CampoFormato.Length == 0 ? null : coluna3CampoFormato;
            coluna4CampoFormato = coluna4CampoFormato == null ? null : coluna4CampoFormato.Length == 0 ? null : coluna4CampoFormato;
            coluna5CampoFormato = coluna5CampoFormato == null ? null : coluna5CampoFormato.Length == 0 ? null : coluna5CampoFormato;
            //-------------------------------------------------
            //Atualizar o DataTemplateSelector...
            if (modoExibicao == GridPageModoExibicao.ColunaSimples)
            {
                // The factory runs each time the list needs a new cell, so every cell gets its own
                // view and event subscription while sharing the captured field names.
                return new DataTemplate(() =>
                {
                    ColunaSimplesV2 novoItem = new ColunaSimplesV2(coluna1Campo, coluna2Campo, coluna3Campo, coluna4Campo, coluna5Campo, coluna1CampoFormato, coluna2CampoFormato, coluna3CampoFormato, coluna4CampoFormato, coluna5CampoFormato, colunaIcone, colunaCor, colunaFoto)
                    {
                        Pagina = pagina
                    };
                    // The sender is cast to View and handed to the page, whose selection handling
                    // is awaited.
                    novoItem.SelecaoAlterada += async (sender, e) => { await pagina.SelecaoAlterada((View)sender); };
                    return novoItem;
                });
            }
            else
            {
                //Imagem
                String colunaImagem = colunas.Where(x => x["grco_modo"].ToString().EndsWith(".ColunaImagem")).Count() > 0 ? colunas.Where(x => x["grco_modo"].ToString().EndsWith(".ColunaImagem")).First()["grco_campo"].ToString() : null;
                // ColunaImagem is read only for the side-by-side and photo modes. ColunaIcone,
                // ColunaCor and ColunaFoto are read for every mode but passed only to
                // ColunaSimplesV2.
                return new DataTemplate(() =>
                {
                    ColunaLadoALadoV2 novoItem = new ColunaLadoALadoV2(coluna1Campo, coluna2Campo, coluna3Campo, coluna4Campo, coluna5Campo, colunaImagem, coluna1CampoFormato, coluna2CampoFormato, coluna3CampoFormato, coluna4CampoFormato, coluna5CampoFormato)
                    {
                        Pagina = pagina
                    };
                    novoItem.SelecaoAlterada += async (sender, e) => { await pagina.SelecaoAlterada((View)sender); };
                    return novoItem;
                });
            }
        }
        #endregion
    }
}
