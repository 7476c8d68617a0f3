/*
 * Keeps a filtered list of rows in memory and exposes it as an observable collection that a grid
 * can bind to. Popular copies the input into Source and fills Colecao from it. LoadMore then
 * appends further slices of Source on the UI thread. Each change to Colecao raises PropertyChanged
 * for Colecao.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using DraroVio.Dados;

namespace DraroVio.UI
{
    public class GridViewModel : INotifyPropertyChanged
    {
        #region VARIAVEIS
        GridPage page;
        int Skip;
        int Take = 500;
        #endregion

        #region PROPERIES
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<YsDataRow> Colecao { get; private set; }
        public List<YsDataRow> Source { get; set; }
        #endregion

        #region CONSTRUTOR
        public GridViewModel(GridPage page)
        {
            // Before Popular runs, the paging offset starts at the default page size of 500.
            Skip = Take;
            this.page = page;
        }
        #endregion

        #region METODOS
        void Colecao_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Colecao)));
        }

        public void Popular(IEnumerable<YsDataRow> dataSourceFiltrado)
        {
            Source = new List<YsDataRow>();
            // Both the page size and the offset become the full input count, so Colecao receives
            // every item. For example, 1200 rows give Take = Skip = 1200. The input is enumerated
            // twice, here and in the loop below.
            Take = Skip = dataSourceFiltrado.Count();
            foreach (var item in dataSourceFiltrado)
            {
                Source.Add(item);
            }
            Colecao = new ObservableCollection<YsDataRow>(Source.Take(Take).ToList());

            if (Colecao != null)
            {
                Colecao.CollectionChanged += Colecao_CollectionChanged;
            }
        }

        public void LoadMore()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The next slice starts after the items already shown. Skip only advances when the
                // slice is non-empty, so an empty slice leaves the offset unchanged.
                var items = Source.Skip(Skip).Take(Take).ToList();

                if (items.Count > 0)
                {
                    foreach (var item in items)
                    {
                        Colecao.Add(item);
                    }
                    Skip += Take;
                }
            });
        }
        #endregion
    }
}
