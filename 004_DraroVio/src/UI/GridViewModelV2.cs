/*
 * Pages the results of a SQL query into an observable collection for a grid, fetching a fixed
 * number of rows per call. Popular stores the query and its parameters, resets the paging state
 * and loads the first page. LoadMore later appends further pages with LIMIT/OFFSET on the UI
 * thread. IsLoading and ChegouAoFim are shared by these methods to block overlapping or useless
 * loads. The row count of the page's table decides whether a loading dialog is shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Mono.Data.Sqlite;
using Xamarin.Essentials;
using Xamarin.Forms;
using DraroVio.Dados;
using DraroVio.Dados.SQLite;

namespace DraroVio.UI
{
    public class GridViewModelV2 : INotifyPropertyChanged
    {
        #region VARIAVEIS
        GridPageV2 gridPageV2;
        /// <summary>
        /// These parameters are kept between calls so that each paging query can re-apply them to a
        /// fresh Data instance.
        /// </summary>
        List<SqliteParameter> Parametros = new List<SqliteParameter>();
        /// <summary>
        /// This is set when the page's table has more than 200000 rows, and LoadMore then shows a
        /// loading dialog.
        /// </summary>
        public bool MuitosItens;
        private int Take = 100;
        private int Skip;
        #endregion

        #region PROPERIES
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<YsDataRow> Colecao { get; private set; }

        public List<YsDataRow> Source { get; set; }

        public string SqlConsulta
        {
            get; set;
        }

        public bool IsLoading { get; set; }
        public bool ChegouAoFim { get; set; }
        #endregion

        #region CONSTRUTOR
        public GridViewModelV2(GridPageV2 gridPageV2)
        {
            this.gridPageV2 = gridPageV2;
        }
        #endregion

        #region METODOS
        void Colecao_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Colecao)));
        }

        /// <summary>
        /// Parameters are copied from dados before it is used. When no Data is given, a new one is
        /// created and disposed after the first page is read.
        /// </summary>
        public async Task Popular(string sql, string txtBusca, GridFilterPage filtros, Data dados = null)
        {
            SqlConsulta = sql;
            Parametros.Clear();
            Skip = 0;
            if (dados != null)
            {
                foreach (var item in dados.Parameters)
                {
                    Parametros.Add(item);
                }
            }

            if (dados == null)
            {
                using (var d = new Data())
                {
                    await popular(d);
                }
            }
            else
            {
                await popular(dados);
            }

            if (Colecao != null)
            {
                Colecao.CollectionChanged += Colecao_CollectionChanged;
            }
        }

        async Task popular(Data dados)
        {
            ChegouAoFim = false;
            var nomeTabela = gridPageV2.TabelaNome;
            // The count covers the whole table named by the page, not the rows matched by
            // SqlConsulta.
            dados.Sql = $"SELECT count(*) FROM {nomeTabela}";
            var qtdRegistros = await dados.GetInteger();

            MuitosItens = qtdRegistros > 200000;          
            dados.Sql = $"{SqlConsulta} LIMIT {Take}";
            foreach (var item in Parametros)
            {
                dados.Parameters.Add(item);
            }
            Colecao = await dados.GetObservableCollection();
            // The first page holds at most Take (100) rows. Skip is set to 100 so that the next
            // fetch continues from there.
            Skip = Take;
        }

        public async Task LoadMore()
        {
            // The work is queued on the main thread. The returned task therefore completes once
            // the work is queued, not when the rows arrive.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // A load already running or an exhausted result set makes the call do nothing.
                if (IsLoading || ChegouAoFim)
                {
                    return;
                }

                IsLoading = true;

                if(MuitosItens) // 200000
                {
                    using (UserDialogs.Instance.Loading("Buscando "+ gridPageV2.entidadeNomePlural))
                    {
                        // This short pause comes before the query runs while the dialog is
                        // displayed.
                        await Task.Delay(30);
                        using (var dados = new Data())
                        {
                            await AddItemsToList(dados);
                        }
                    }
                }
                else
                {
                    using (var dados = new Data())
                    {
                        await AddItemsToList(dados);
                    }
                }

                // IsLoading is cleared one second after the page is added. Returning false makes
                // the timer fire only once.
                Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                {
                    IsLoading = false;                   

                    return false;
                });
            });
        }
        private async Task AddItemsToList(Data dados)
        {
            // For example, right after Popular, Skip is 100, so this fetches rows 100 to 199 and
            // Skip becomes 200.
            dados.Sql = $"{SqlConsulta} LIMIT {Take} OFFSET {Skip}";
            foreach (var item in Parametros)
            {
                dados.Parameters.Add(item);
            }
            var novosItens = await dados.GetObservableCollection();
            if (novosItens.Count > 0)
            {
                Skip += Take;
                // The title falls back to an empty string when the plural name is null.
                gridPageV2.Title = gridPageV2.entidadeNomePlural == null ? "" : gridPageV2.entidadeNomePlural;
                foreach (var novo in novosItens)
                {
                    Colecao.Add(novo);
                }
            }
            else
            {
                // An empty page marks the end. Further LoadMore calls are ignored until Popular
                // clears this flag.
                ChegouAoFim = true;
            }
        }
        #endregion
    }
}
