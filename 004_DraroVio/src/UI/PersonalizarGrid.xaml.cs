/*
 * Lists, as one row view each, the removable grid columns in the current user's mobile layout for
 * this grid, narrowed to the display mode the parent grid page is using. The constructor stores
 * the grid id and page and starts montarForm, which queries the joined column and layout tables,
 * keeps rows whose mode prefix matches, and adds each distinct positive column id to layMain.
 * obterSqlSelect later builds a SELECT from the database fields of layMain's children and caches
 * it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.UI.Form;
using DraroVio.Dados.SQLite;
using DraroVio.AccessControl;

namespace DraroVio.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalizarGrid : AuthPage
    {
        bool populado;
        public int gridId { get; set; }
        public FormOperacao Operacao { get; set; }
        public AutoSyncMode AutoSyncMode { get; set; }
        public string ChavePrimaria { get; set; }
        public string Tabela { get; set; }
        public GridPage page { get; set; }
        bool formMontado = false;
        string titulo = "";

        public PersonalizarGrid(int gridId, GridPage page)
        {
            this.gridId = gridId;
            this.page = page;
            InitializeComponent();
            Title = "Personalizar Visualização";
            // montarForm is async void and not awaited, so the constructor returns before the
            // query ends and rows appear in layMain afterwards.
            montarForm();
        }

        async void montarForm()
        {
            // Guards against a second run adding every row to layMain again.
            if (formMontado)
                return;
            formMontado = true;

            // The chosen name is compared with the part of grco_modo before its first dot.
            string TipoVisualizacao = "";

            if (page.ModoExibicao == GridPageModoExibicao.ColunaFoto)
            {
                TipoVisualizacao = "ColunaFoto";
            }
            else if (page.ModoExibicao == GridPageModoExibicao.ColunaLadoALado)
            {
                TipoVisualizacao = "ColunaLadoALado";
            }
            else
            {
                TipoVisualizacao = "ColunaSimples";
            }

            using (Data dados = new Data())
            {
                // Fixed slots such as each mode's first column, the invisible column and the icon
                // column are left out, so users cannot customise them.
                dados.Sql =
                    @"SELECT * FROM mobile.grade_coluna 
                            INNER JOIN grade_layout_mobile ON (grco_id=glmo_grco_id)
                            WHERE grco_grad_id=@grco_grad_id 
                            AND grco_removivel=TRUE AND glmo_cola_id=@glmo_cola_id
                            AND grco_modo != 'ColunaSimples.Coluna1'
                            AND grco_modo != 'ColunaLadoALado.Coluna1'
                            AND grco_modo != 'ColunaFoto.Coluna1'
                            AND grco_modo != 'ColunaSimples.ColunaInvisivel'
                            AND grco_modo != 'ColunaSimples.ColunaIcone'
                            ORDER BY grco_modo";

                dados.AddParameter("@grco_grad_id", gridId);
                dados.AddParameter("@glmo_cola_id", UserSession.UserID);

                var tabelaCampos = await dados.GetDataTable();

                // For example, grco_modo "ColunaFoto.Coluna2" splits to "ColunaFoto" and is kept
                // only in photo mode.
                var rows = tabelaCampos.AsEnumerable()
                        .Where(l => l["grco_modo"].ToString().Split('.')[0] == TipoVisualizacao);
                var ids = new List<int>();
                PersonalizarGridCampo cc;
                foreach (var l in rows)
                {
                    cc = await obterGridCampo(l);
                    if (!(cc is null))
                    {
                        var grcoId = Convert.ToInt32(cc.GrcoId);
                        // Ids already added are skipped, so a column appears once even if the
                        // query returns it more than once; zero or negative ids are dropped.
                        if (!ids.Contains(grcoId) && grcoId > 0)
                        {
                            ids.Add(Convert.ToInt32(cc.GrcoId));
                            layMain.Children.Add(cc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is awaited here, so the returned task is already complete.
        /// </summary>
        async Task<PersonalizarGridCampo> obterGridCampo(DataRow l)
        {
            return new PersonalizarGridCampo(l, page);
        }

        string sqlSelect;

        private string obterSqlSelect()
        {
            // Once built, the text is reused even if layMain's children change later.
            if (sqlSelect != null)
                return sqlSelect;

            StringBuilder sqlSelectBuilder = new StringBuilder();

            sqlSelectBuilder.Append("SELECT ");

            var campos2 = new List<string>();
            FormGrupo f;
            foreach (View g in layMain.Children)
            {
                f = (FormGrupo)g;
                foreach (FormCampo grp in f.Campos)
                {
                    if (grp.CampoDB != null)
                        campos2.Add(grp.CampoDB);
                }
            }

            sqlSelectBuilder.Append(string.Join(",", campos2));
            // Gives, for example, "SELECT a,b FROM t WHERE pk=@id"; the caller must supply @id.
            sqlSelectBuilder.Append(" FROM " + Tabela + " WHERE " + ChavePrimaria + "=@id");
            return sqlSelect = sqlSelectBuilder.ToString();
        }
    }
}
