/*
 * Builds a tabbed dashboard from database rows: the constructor starts montarForm, which reads the
 * dashboard record and its panels and turns each panel into a DashBoardPainel page. Every page,
 * including any extra pages passed to the constructor, goes through AddMenu, which puts the first
 * four in tabs and the rest on an overflow "Mais" page. When the dashboard disappears, the
 * GridPage it was given is repopulated if Reg.Logado is true.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using DraroVio.Dados.SQLite;
using DraroVio.UI.Dashboard;

namespace DraroVio.UI
{
	public partial class DashBoard : YsTabbedPage
	{
		bool populado = false, formMontado = false, firstOpen = true;
		string titulo;
		int gradId, formId, ModuleId;
		public int DashId { get; set; }
		public int RegistroId { get; set; }
		public List<DashboardPage> Paginas;
        /// <summary>
        /// Counts every page sent to AddMenu, whether it became a tab or went to the overflow menu.
        /// </summary>
        int qtdMenu = 0;
        bool menuSet = false;
        /// <summary>
        /// Holds the pages beyond the fourth; it is created in the constructor but only added as a
        /// tab once a fifth page arrives.
        /// </summary>
        DashboardMenu menu;
        GridPage GridPage;

        ToolbarItem tbiVoltar;
		public DashBoard(int dashId, int RegistroId, List<DashboardPage> Paginas = null, GridPage GridPage = null)
		{
			// These calls are Android-specific: tabs sit at the bottom and swiping between them is
			// turned off.
			On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
			On<Android>().SetIsSwipePagingEnabled(false);
			NavigationPage.SetHasNavigationBar(this, false);
			NavigationPage.SetHasBackButton(this, true);
            DashId = dashId;
			this.RegistroId = RegistroId;
			this.Paginas = Paginas;
            menu = new DashboardMenu();
			InitializeComponent();
			// montarForm is async void, so the constructor returns before the queries finish and
			// the tabs are added once the data arrives.
			montarForm();

			tbiVoltar = new ToolbarItem()
			{
				Order = ToolbarItemOrder.Primary,
				Priority = 0,
				Text = "Voltar",
				IconImageSource = FontAwesome.Get("\uF00D", Color.White)
			};
			tbiVoltar.Clicked += tbiVoltar_Clicked;
            this.GridPage = GridPage;
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
			firstOpen = false;
		}

		async void tbiVoltar_Clicked(object sender, EventArgs e)
		{
			// The button is disabled before the pop is awaited, so another tap cannot start a
			// second pop while the first is running.
			if (sender is ToolbarItem)
				((ToolbarItem)sender).IsEnabled = false;
			await Navigation.PopModalAsync(false);
		}

		async void montarForm()
		{
			// The flag keeps the dashboard from being built twice on this instance.
			if (formMontado) return;
			formMontado = true;
			using (var dados = new Data())
			{
				dados.Sql = "SELECT * FROM mobile.dashboard WHERE dash_id=@dash_id";
				dados.AddParameter("@dash_id", DashId);
				// Only the first row is read; an empty result makes Rows[0] throw, so the dash_id
				// must exist.
				var r = (await dados.GetDataTable()).Rows[0];
				titulo = r["dash_titulo"].ToString();
				// A null column becomes -1 instead of throwing in Convert.ToInt32.
				gradId = r["dash_grad_id"] is System.DBNull ? -1 : Convert.ToInt32(r["dash_grad_id"]);
				formId = r["dash_form_id"] is System.DBNull ? -1 : Convert.ToInt32(r["dash_form_id"]);
				ModuleId = r["dash_modu_id"] is System.DBNull ? -1 : Convert.ToInt32(r["dash_modu_id"]);
				dados.Sql = @"SELECT * FROM mobile.dashboard_resumo
	                        INNER JOIN mobile.dashboard_grupo ON (dare_dagr_id=dagr_id)
                            INNER JOIN mobile.dashboard_painel ON (dagr_dapa_id=dapa_id)
                            INNER JOIN mobile.dashboard ON (dapa_dash_id=dash_id)
                            WHERE dash_id=@dash_id AND dapa_manipulado = 0
                            ORDER BY dapa_ordem,dagr_ordem,dare_ordem";
				// The panel query filters on dapa_manipulado = 0 and is sorted by panel, group and
				// resumo order, so panels reach AddMenu in dapa_ordem order.
				dados.AddParameter("@dash_id", DashId);
				DataTable query = await dados.GetDataTable();

				// The join returns one row per resumo, so panels repeat. Grouping by dapa_id
				// leaves one entry per panel, and tabs keep the query's panel order. All rows of a panel
				// share its dapa_ columns, so Max just picks that shared value.
				foreach (var l in query.AsEnumerable().Select(x => new
				{
					dapa_id = Convert.ToInt32(x["dapa_id"]),
					dapa_titulo = x["dapa_titulo"].ToString(),
					dapa_icone = x["dapa_icone"].ToString(),
					dapa_sql = x["dapa_sql"].ToString(),
					dapa_sql_exclusao = x["dapa_sql_exclusao"].ToString(),
					dapa_campo_telefone = x["dapa_campo_telefone"].ToString(),
					dapa_campo_email = x["dapa_campo_email"].ToString(),
					dapa_campo_titulo = x["dapa_campo_titulo"].ToString(),
					dapa_campo_subtitulo = x["dapa_campo_subtitulo"].ToString(),
					dapa_principal = Convert.ToBoolean(x["dapa_principal"]),
				}).ToArray().GroupBy(x => x.dapa_id).Select(g => new
				{
					dapa_id = g.Max(x => Convert.ToInt32(x.dapa_id)),
					dapa_titulo = g.Max(x => x.dapa_titulo.ToString()),
					dapa_icone = g.Max(x => x.dapa_icone.ToString()),
					dapa_sql = g.Max(x => x.dapa_sql.ToString()),
					dapa_sql_exclusao = g.Max(x => x.dapa_sql_exclusao.ToString()),
					dapa_campo_telefone = g.Max(x => x.dapa_campo_telefone.ToString()),
					dapa_campo_email = g.Max(x => x.dapa_campo_email.ToString()),
					dapa_campo_titulo = g.Max(x => x.dapa_campo_titulo.ToString()),
					dapa_campo_subtitulo = g.Max(x => x.dapa_campo_subtitulo.ToString()),
					dapa_principal = g.Max(x => Convert.ToBoolean(x.dapa_principal)),
				}).ToArray())
				{
					// Each panel gets its own fields as JSON, plus the full joined table, which
					// holds the resumo rows of every panel on this dashboard.
					var pagina = new DashBoardPainel(JsonConvert.SerializeObject(l), formId, query, RegistroId);
					pagina.Title = l.dapa_titulo;
					DashboardPage itemPagina = new DashboardPage
					{
                        Pagina = pagina,
                        Titulo = l.dapa_titulo,
						Icone = l.dapa_icone
					};
					AddMenu(itemPagina);
				}
				// Extra pages come after all panels, so they only get a tab if fewer than four
				// panels were added.
				if (Paginas != null && Paginas.Count > 0)
				{
					foreach (var p in Paginas)
					{
						AddMenu(p);
					}
					return;
				}
			}
		}

        void AddMenu(DashboardPage page)
		{
			// With six pages, pages 1 to 4 become tabs, page 5 adds the "Mais" tab and goes into
			// the menu, and page 6 only goes into the menu.
			if (qtdMenu < 4) // Coloca as 4 primeiras sub pages na tab
			{
                // Icone must name a public static field of FontAwesome, and that field's value is
                // the glyph passed to FontAwesome.Get.
                Xamarin.Forms.ImageSource icon = FontAwesome.Get(typeof(FontAwesome).GetField(page.Icone).GetValue(null).ToString(), Color.White, 20);
                NavigationPage nav = new NavigationPage(page.Pagina)
                {
                    IconImageSource = icon,
                    Title = page.Titulo,
                    BarBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["CorPrimaria"],
                    BarTextColor = Color.White
                };
                Children.Add(nav);
				qtdMenu++;
			}
			else
			{
				// The "Mais" tab is created once, the first time a page overflows.
				if (!menuSet)
				{
					Xamarin.Forms.ImageSource icon = FontAwesome.Get(typeof(FontAwesome).GetField("EllipsisH").GetValue(null).ToString(), Color.White, 20);
                    NavigationPage nav = new NavigationPage(menu)
                    {
                        IconImageSource = icon,
                        Title = "Mais",
                        BarBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["CorPrimaria"],
                        BarTextColor = Color.White
                    };
                    Children.Add(nav);
                    menuSet = true;
				}
                menu.AddPage(page);
				qtdMenu++;
			}
		}

        protected override async void OnDisappearing()
        {
            if (GridPage != null && Reg.Logado)
            {
                // Populado is set to false before Popular(false) is awaited, so the grid is marked
                // as not filled before it is reloaded.
                GridPage.Populado = false;
                await GridPage.Popular(false);
            }
        }
    }
}
