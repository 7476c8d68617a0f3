/*
 * Turns a report id into a RelatorioGrid page. The first time the page appears, OnAppearing calls
 * ObterModelo. ObterModelo reads the mobile.relatorio row, puts its SQL on a Data object, lets the
 * AlteraSqlConsulta hook change it, and packs everything into a RelatorioModel. The grid then
 * takes this page's place, in a way that depends on whether the page was opened modally, is on top
 * of the navigation stack, or neither. When no report row exists, a message is shown instead; when
 * an error occurs, it is logged and an alert is shown.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DraroVio.Dados;
using DraroVio.Dados.SQLite;
using DraroVio.Logs;
using DraroVio.Relatorio.Model;
using DraroVio.UI;
using Xamarin.Forms;

namespace DraroVio.Relatorio
{
    /// <summary>
    /// Base of a report page: reads the report (mobile.relatorio) by its id, lets the page adjust
    /// its SQL (AlteraSqlConsulta) and its rows (ManipularRegistros), and shows it in a
    /// RelatorioGrid, which takes this page's place in the navigation.
    /// </summary>
    public class Relatorio : ContentPage
    {
        /// <summary>Ids of the chart reports.</summary>
        public static class RelatorioGrafico
        {
            /// <summary>Sales by region, shown as columns.</summary>
            public const int Colunas = 4;
        }

        /// <summary>
        /// Set on the first appearance so that later appearances, such as coming back to the page,
        /// do not load the report and navigate again.
        /// </summary>
        bool aberto;

        public int RelaId { get; }
        public string MensagemNenhumRegistroTitulo { get; set; }
        public string MensagemNenhumRegistroSubTitulo { get; set; }

        public Relatorio(int relaId)
        {
            RelaId = relaId;
        }

        /// <summary>Lets a report put the session's values into its SQL before it runs.</summary>
        public virtual void AlteraSqlConsulta(Data dados)
        {
        }

        /// <summary>Lets a report change its rows after they are read.</summary>
        public virtual ObservableCollection<YsDataRow> ManipularRegistros(ObservableCollection<YsDataRow> registros)
        {
            return registros;
        }

        /// <summary>
        /// Returns the fallback when the column is absent from the result or holds DBNull. For
        /// example, with rela_nome null, Nome falls back to rela_titulo and then to "".
        /// </summary>
        static string Coluna(DataRow linha, string nome, string padrao = null)
        {
            return linha.Table.Columns.Contains(nome) && !(linha[nome] is DBNull) ? Convert.ToString(linha[nome]) : padrao;
        }

        public async Task<RelatorioModel> ObterModelo()
        {
            using (var dados = new Data())
            {
                dados.Sql = "SELECT * FROM mobile.relatorio WHERE rela_id=@rela_id";
                dados.AddParameter("@rela_id", RelaId);
                var tabela = await dados.GetDataTable();
                // OnAppearing treats null as "report not found".
                if (tabela.Rows.Count == 0)
                    return null;
                var l = tabela.Rows[0];

                // The report SQL is placed on dados so that the hook can edit it, and the model
                // takes dados.Sql only after the hook has run.
                dados.Sql = Coluna(l, "rela_sql", "");
                AlteraSqlConsulta(dados);

                // ModuleId parses its fallback "0" when the column is missing, and the entity
                // names fall back to "registro" and "registros".
                return new RelatorioModel
                {
                    ID = RelaId,
                    Nome = Coluna(l, "rela_nome", Coluna(l, "rela_titulo", "")),
                    Titulo = Coluna(l, "rela_titulo", ""),
                    SQL = dados.Sql,
                    CampoId = Coluna(l, "rela_campo_id"),
                    CampoNome = Coluna(l, "rela_campo_nome"),
                    CampoValor = Coluna(l, "rela_campo_valor"),
                    ModuleId = Convert.ToInt32(Coluna(l, "rela_modu_id", "0")),
                    EntidadeGenero = Coluna(l, "rela_entidade_genero", "Masculino"),
                    EntidadeNome = Coluna(l, "rela_entidade_nome", "registro"),
                    EntidadeNomePlural = Coluna(l, "rela_entidade_nome_plural", "registros"),
                    OrdemPadrao = Coluna(l, "rela_ordem_padrao", ""),
                };
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (aberto)
                return;
            aberto = true;

            try
            {
                var modelo = await ObterModelo();
                if (modelo == null)
                {
                    Content = new Label { Text = "Relatório não encontrado.", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                    return;
                }

                var grade = new RelatorioGrid(modelo, this)
                {
                    MensagemNenhumRegistroTitulo = MensagemNenhumRegistroTitulo,
                    MensagemNenhumRegistroSubTitulo = MensagemNenhumRegistroSubTitulo
                };

                var raiz = Application.Current.MainPage.Navigation;
                // This page is on top of the modal stack, so the grid replaces it there.
                if (raiz.ModalStack.LastOrDefault() == this)
                {
                    // Opened modally: the grid takes this page's place in a navigation page of its own.
                    await raiz.PopModalAsync(false);
                    await raiz.PushModalAsync(new NavigationPage(grade));
                }
                else if (Navigation.NavigationStack.Count > 0 && Navigation.NavigationStack.Last() == this)
                {
                    // The grid is inserted below this page and this page is popped, so going back
                    // skips this page and returns to the page that opened the report.
                    Navigation.InsertPageBefore(grade, this);
                    await Navigation.PopAsync(false);
                }
                else
                {
                    // Otherwise, the grid is pushed on top of this page.
                    await Navigation.PushAsync(grade);
                }
            }
            catch (Exception ex)
            {
                // After an error, this page stays shown with whatever content it had.
                SystemLog.Write(ex);
                await DisplayAlert(Title, "Não foi possível abrir o relatório.", "OK");
            }
        }
    }
}
