/*
 * Builds a two-column grid of dashboard tiles, where each AddPage call places the next tile in
 * row-major order. It wires both buttons of the tile to the same logic. That logic turns the page
 * descriptor into a type name and an optional integer record id, creates the page by reflection
 * and pushes it onto the navigation stack while a loading mask is shown. The tile count in qtd is
 * the only state that decides layout, so tiles appear in the order AddPage is called.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.UI.Dashboard;

namespace DraroVio.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardMenu : YsPage
    {
        public List<DashboardPage> Paginas;
        /// <summary>
        /// Number of tiles added so far; AddPage increments it first, so the first tile is handled
        /// with qtd equal to 1.
        /// </summary>
        private int qtd = 0;
        private YsPage pagina;
        private int registroId;

        public DashboardMenu()
        {
            InitializeComponent();
            this.Title = "Mais Ações";
            // Two equal star-width columns; rows are not declared here, and the Grid adds them as
            // children are placed at higher row indices.
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
        }

        public void AddPage(DashboardPage pagina)
        {
            qtd = qtd + 1;
            // These fields keep only the values of the most recently added page; the click
            // handlers read the captured parameter instead.
            this.pagina = pagina.Pagina;
            this.registroId = pagina.RegistroId;
            int coluna = 0;
            int linha;

            // Odd counts go to column 0 and even counts to column 1, e.g. qtd=1 gives (0,0), qtd=2
            // gives (1,0), qtd=3 gives (0,1) and qtd=4 gives (1,1).
            if (qtd % 2 == 0)
            {
                coluna = 1;
                linha = (qtd / 2) - 1;
            }
            else
            {
                linha = qtd / 2;
            }

            var dashboardMenu = new DashboardMenuItem(pagina.Titulo, pagina.Icone, pagina.Pagina);
            dashboardMenu.botao1.Clicked += async (sender, args) =>
            {
                // The descriptor's string form without braces is used as a type name, and a
                // nonzero id is appended as "(id)". For example, a name N with id 5 becomes
                // "N(5)", which the split below turns back into class N and id 5, while id 0 adds
                // nothing.
                var p = pagina.Pagina?.ToString().Replace("{", "").Replace("}", "");
                if (pagina.RegistroId != 0)
                {
                    p = p + "(" + pagina.RegistroId.ToString() + ")";
                }

                ContentPage CurrentPage = null;
                // The mask covers type lookup and construction, and is dismissed when this block
                // exits.
                using (UserDialogs.Instance.Loading("Aguarde", null, null, true, MaskType.Black))
                {
                    if (pagina.Pagina != null)
                    {
                        string classe;
                        int? registroId = null;
                        if (p.Contains("("))
                        {
                            classe = p.Split('(')[0];
                            registroId = Convert.ToInt32(p.Split('(')[1].Replace(")", ""));
                        }
                        else
                        {
                            classe = p;
                        }
                     

                        // The type is looked up first in the app assembly and then in the assembly
                        // that defines Menu; if neither finds it, no page is created and nothing
                        // is pushed.
                        var type = Reg.AppAssembly.GetType(classe);
if (type == null) { type = typeof(Menu).Assembly.GetType(classe); }
                        if (type != null)
                        {
                            ContentPage pageInstance;
                            if (registroId != null)
                            {
                                // With an id, the type must have a constructor taking one int, or
                                // Activator.CreateInstance throws.
                                pageInstance = (ContentPage)Activator.CreateInstance(type, registroId.Value);
                            }
                            else
                            {
                                pageInstance = (ContentPage)Activator.CreateInstance(type);
                            }

                            if (pageInstance != null)
                                CurrentPage = pageInstance;
                        }
                    }

                    // The push is skipped when the new page is the same object as the root page of
                    // the master's detail navigation stack.
                    if (CurrentPage != null && Reg.MasterPage.Detail.Navigation.NavigationStack[0] != CurrentPage)
                    {
                        // The short delay comes before the push is queued on the main thread.
                        await Task.Delay(200);
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PushAsync(CurrentPage);
                        });
                    }
                }
            };

            // Same steps as the first button's handler, so a change to one handler has to be
            // repeated here.
            dashboardMenu.botao2.Clicked += async (sender, args) =>
            {
                var p = pagina.Pagina?.ToString().Replace("{", "").Replace("}", "");
                if (pagina.RegistroId != 0)
                {
                    p = p + "(" + pagina.RegistroId.ToString() + ")";
                }

                ContentPage CurrentPage = null;
                using (UserDialogs.Instance.Loading("Aguarde", null, null, true, MaskType.Black))
                {
                    if (pagina.Pagina != null)
                    {
                        string classe;
                        int? registroId = null;
                        if (p.Contains("("))
                        {
                            classe = p.Split('(')[0];
                            registroId = Convert.ToInt32(p.Split('(')[1].Replace(")", ""));
                        }
                        else
                        {
                            classe = p;
                        }

                        var type = Reg.AppAssembly.GetType(classe);
if (type == null) { type = typeof(Menu).Assembly.GetType(classe); }
                        if (type != null)
                        {
                            ContentPage pageInstance;
                            if (registroId != null)
                            {
                                pageInstance = (ContentPage)Activator.CreateInstance(type, registroId.Value);
                            }
                            else
                            {
                                pageInstance = (ContentPage)Activator.CreateInstance(type);
                            }

                            if (pageInstance != null)
                                CurrentPage = pageInstance;
                        }
                    }

                    if (CurrentPage != null && Reg.MasterPage.Detail.Navigation.NavigationStack[0] != CurrentPage)
                    {
                        await Task.Delay(200);
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PushAsync(CurrentPage);
                        });
                    }
                }
            };

            // Places the tile at the column and row computed above.
            mainGrid.Children.Add(dashboardMenu, coluna, linha);
        }
    }
}
