/*
 * RefreshView that wraps a CollectionView and passes list properties through to it. By default it
 * shows a single vertical column, and its refresh command only stops the refresh indicator. It
 * also has a bindable IsScrolling flag.
 */
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace DraroVio.UI
{
    public class YsCollectionView : RefreshView
    {
		/// <summary>
		/// Created in the constructor; every pass-through property dereferences it, so it must not
		/// be replaced with null.
		/// </summary>
		public CollectionView CollectionView;

		/// <summary>
		/// Setter only: the layout can be assigned but not read back through this wrapper.
		/// </summary>
		public GridItemsLayout ItemsLayout
		{
			set
			{
				CollectionView.ItemsLayout = value;
			}
		}

		public int RemainingItemsThreshold
		{
			get
			{
				return CollectionView.RemainingItemsThreshold;
			}
			set
			{
				CollectionView.RemainingItemsThreshold = value;
			}
		}

		public IEnumerable ItemsSource
		{
			get
			{
				return CollectionView.ItemsSource;
			}
			set
			{
				CollectionView.ItemsSource = value;
			}
		}

		public DataTemplate ItemTemplate
		{
			get
			{
				return CollectionView.ItemTemplate;
			}

			set
			{
				CollectionView.ItemTemplate = value;
			}
		}

		public SelectionMode SelectionMode
		{
			get
			{
				return CollectionView.SelectionMode;
			}

			set
			{
				CollectionView.SelectionMode = value;
			}
		}

		public ItemSizingStrategy ItemSizingStrategy
		{
			get
			{
				return CollectionView.ItemSizingStrategy;
			}
			set
			{
				CollectionView.ItemSizingStrategy = value;
			}
		}

		/// <summary>
		/// Replaces the default command, so a supplied command must set IsRefreshing to false
		/// itself or the indicator stays visible.
		/// </summary>
		public ICommand RefreshCommand
		{
            set
			{
				Command = value;
			}
		}

		public YsCollectionView()
		{
			CollectionView = new CollectionView();
			ItemsLayout = new GridItemsLayout(1, ItemsLayoutOrientation.Vertical);
			// The default command clears IsRefreshing at once, so a pull-to-refresh with no other
			// handler ends immediately.
			ICommand cmd = new Command(() => IsRefreshing = false);
			Command = cmd;
			Content = CollectionView;

		}

        // Propriedade IsScrolling
        public bool IsScrolling
        {
            get { return (bool)GetValue(IsScrollingProperty); }
            set { SetValue(IsScrollingProperty, value); }
        }

        public static readonly BindableProperty IsScrollingProperty =
            BindableProperty.Create("IsScrolling", typeof(bool), typeof(YsListView), false, BindingMode.OneWay);

	}
}
