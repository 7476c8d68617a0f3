/*
 * Builds the app's side menu and opens the page chosen from it. At construction it synchronously
 * queries active menu items for the current system from SQLite and keeps only those the user may
 * access. It also shows a greeting and icon chosen by the hour, followed by the user's first name.
 * Picking an item turns its Url into a type by reflection, creates the page and pushes it as a
 * content page, modal tabbed page or popup. The sync button only raises an event that outside
 * subscribers handle, and the logo shows app and device details.
 */
namespace DraroVio.UI
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Threading.Tasks;
    using Acr.UserDialogs;
    using Dados.SQLite;
    using Plugin.LocalNotifications;
    using Rg.Plugins.Popup.Extensions;
    using Rg.Plugins.Popup.Pages;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.PlatformConfiguration;
    using Xamarin.Forms.Xaml;

    /// <summary> 
    /// Menu
    /// </summary>  
    [XamlCompilation(XamlCompilationOptions.Compile)]  
    public partial class Menu : ContentPage
    {
        /// <summary>
        /// Sincronizar.
        /// </summary>
        public event EventHandler BotaoSincronizarClique;

        /// <summary>
        /// Read-only access to the XAML-created sync button, so code outside the page can reach it.
        /// </summary>
        public RalviLor BtnSincronizar
        {
            get { return btnSincronizar; }
        }

        #region Construtor


        /// <summary> 
        /// Constructor 
        /// </summary>  
        public Menu()
        {
            // Must run first, because every named element used below (logo, IconeWelcome, Welcome,
            // NomeUser, lstMenu) is created here.
            InitializeComponent();

            logo.Source = ImageSource.FromResource(Reg.CaminhoLogoMenu, Reg.AppAssembly);

            // Icon used for this page when it serves as the flyout toggle.
            IconImageSource = FontAwesome.Get("\uF0C9", Color.White, 26d);

            // The query is awaited by blocking, so the constructor holds its calling thread until
            // the table is loaded. The connection is disposed when the block ends.
            using (Data conexao = new Data())
            {
                // Ordering by group order and then item order fixes the sequence shown in the
                // list, since no other sorting is applied.
                conexao.Sql = @"SELECT * FROM mobile.menu_item
                            INNER JOIN mobile.menu_grupo ON (menu_megr_id=megr_id)
                            WHERE menu_status='AT' AND menu_sistema=@menu_sistema
                            ORDER BY megr_ordem,menu_ordem";
                conexao.AddParameter("@menu_sistema", Reg.Sistema);
                var data = conexao.GetDataTable().GetAwaiter().GetResult();
                
                string welcomeMessage="Olá,";
                // Uses the device's local clock, hour 0–23.
                int data_hour = DateTime.Now.Hour;
                //boa noite
                if ((data_hour >= 18 && data_hour <= 23) || (data_hour >= 00 && data_hour < 06))
                {
                    // Covers 18–23 and 0–5, so for example hour 22 or hour 3 lands here.
                    welcomeMessage = "Boa noite,"; 
                    IconeWelcome.Source = FontAwesome.Get("\uF755");
                }
                //bom dia
                else if (data_hour < 12 && data_hour >= 06)
                {
                    welcomeMessage = "Bom dia,";
                    // The morning icon changes at 10, so hour 9 gets the first icon and hour 11
                    // the second.
                    if(data_hour >= 06 && data_hour <10){
                        IconeWelcome.Source =FontAwesome.Get("\uF0F4");
                    }else{
                        IconeWelcome.Source =FontAwesome.Get("\uF185");
                        
                    }
                }
                //boa tarde
                else if (data_hour < 18 && data_hour >= 12)
                {
                    welcomeMessage = "Boa tarde,";
                    // The afternoon icon changes at 16, so hours 12–15 share one icon and 16–17
                    // share another.
                    if(data_hour >= 12 && data_hour < 16){
                        IconeWelcome.Source = FontAwesome.Get("\uF185");
                    }else{
                        IconeWelcome.Source = FontAwesome.Get("\uF765");
                    }
                }       
                Welcome.Text = welcomeMessage;
                
                // Keeps only the text before the first space, plus a period. A name with no space
                // is used whole.
                NomeUser.Text = AccessControl.UserSession.UserName.Split(' ')[0] + ".";

                // The Where and Select are deferred, so the permission checks run when the list
                // enumerates the source, not here. Each row's check is blocked on synchronously.
                // For the icon, menu_icone is treated as the name of a static field on
                // FontAwesome, and that field's value is passed to FontAwesome.Get. Icone stays
                // null if the column is DBNull or no such field exists.
                lstMenu.ItemsSource = data.AsEnumerable().Where(l => AccessControl.User.CheckPermission(Convert.ToInt32(l["menu_modu_id"]), Convert.ToInt32(l["menu_acao_id"])).GetAwaiter().GetResult()).Select(l => new YsMenuItem()
                {
                    Id = Convert.ToInt32(l["menu_id"]),
                    Nome = l["menu_nome"].ToString(),
                    Icone = l["menu_icone"] is DBNull ? null : (typeof(FontAwesome).GetField(l["menu_icone"].ToString()) != null ? FontAwesome.Get(typeof(FontAwesome).GetField(l["menu_icone"].ToString()).GetValue(null).ToString()) : null),
                    Url = l["menu_url"].ToString(),
                    Tipo = l["menu_tipo_pagina"].ToString()
                });
            }            
        }

        #endregion

        #region Eventos

        /// <summary> 
        /// Evento disparado ao clicar em um item da lista 
        /// </summary>  
        /// <param name="sender">Item que disparou o evento</param>  
        /// <param name="e">Argumentos do evento</param>  
        async void LstMenu_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {            
            // Clearing the selection at the end raises this event again with null, and this return
            // stops that second pass.
            if (e.SelectedItem == null) return;
            // Closes the flyout before the page is resolved.
            Reg.MasterPage.IsPresented=false;
            // Reflection and page construction run on a worker thread while the loading dialog is
            // shown.
            await Task.Run(async () =>
            {
                var menuItem = ((YsMenuItem)e.SelectedItem);

                using (UserDialogs.Instance.Loading("Aguarde"))
                {
                    string className;
                    int? inftId = null;

                    // Url is either "TypeName" or "TypeName(n)". For example, "X.Tela(7)" gives
                    // className "X.Tela" and inftId 7.
                    if (menuItem.Url.Contains("("))
                    {
                        className = menuItem.Url.Split('(')[0];
                        inftId = Convert.ToInt32(menuItem.Url.Split('(')[1].Replace(")", ""));
                    }
                    else
                    {
                        className = menuItem.Url;
                    }

                    //Identifica o tipo do elemento
                    var classType = Reg.AppAssembly.GetType(className);
                    // The app assembly is searched first, and this page's own assembly only when
                    // the type is not found there.
                    if (classType == null)
                    {
                        classType = typeof(Menu).Assembly.GetType(className);
                    }
                    if (classType != null)
                    {
                        // Tipo must match one of the three strings exactly, or nothing is created.
                        // With inftId set, the type needs a constructor taking an int.
                        if (menuItem.Tipo == "Content Page")
                        {
                            var page = inftId.HasValue ? (ContentPage)Activator.CreateInstance(classType, inftId.Value) : (ContentPage)Activator.CreateInstance(classType);

                            if (page != null)
                            {
                                menuItem.Pagina = page;
                            }
                        }
                        else if (menuItem.Tipo == "Tabbed Page")
                        {
                            var page = inftId.HasValue ? (TabbedPage)Activator.CreateInstance(classType, inftId.Value) : (TabbedPage)Activator.CreateInstance(classType);

                            if (page != null)
                            {
                                menuItem.Pagina = page;
                            }
                        }
                        else if (menuItem.Tipo == "PopUp")
                        {
                            var page = inftId.HasValue ? (PopupPage)Activator.CreateInstance(classType, inftId.Value) : (PopupPage)Activator.CreateInstance(classType);

                            if (page != null)
                            {
                                menuItem.PopUp = page;
                            }
                        }
                    }

                    // Only the root page of the Detail navigation stack is compared, by its type
                    // name from ToString. A page already pushed on top of the root does not stop a
                    // second push of the same type. A PopUp entry sets PopUp instead of Pagina and
                    // is shown whenever its page was created.
                    if (menuItem.PopUp != null || (menuItem.Pagina != null && (Reg.MasterPage.Detail).Navigation.NavigationStack[0].ToString() != menuItem.Pagina.ToString()))
                    {
                        // Navigation is posted to the main thread because this code runs inside
                        // Task.Run.
                        await Task.Delay(200);
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (menuItem.Tipo == "Content Page")
                            {
                                // Content pages go on the Detail stack, which keeps the flyout
                                // layout.
                                await Reg.MasterPage.Detail.Navigation.PushAsync(menuItem.Pagina);
                            }
                            else if (menuItem.Tipo == "Tabbed Page")
                            {
                                // Tabbed pages are pushed modally from this menu page's own
                                // Navigation, not from Detail.
                                await Navigation.PushModalAsync(menuItem.Pagina);
                            }else if (menuItem.Tipo == "PopUp"){
                                await Navigation.PushPopupAsync(menuItem.PopUp);
                            }
                        });
                    }
                }
            });
            // Deselecione o item
            lstMenu.SelectedItem = null;
        }

        async void btnSincronizar_Clicked(object sender, EventArgs e)
        {
            // The sync work lives in subscribers of BotaoSincronizarClique, and this handler only
            // checks for internet access before raising it.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                BotaoSincronizarClique.Invoke(sender, e);
            }
            else
            {
                await DisplayAlert(Reg.Sistema, "Você precisa estar conectado à internet para realizar a sincronia.", "OK, vou conectar");
            }
        }

        async void Logo_Clicked(object sender, EventArgs e)
        {
            // iOS appends the build in parentheses, for example "1.2 (34)". Other platforms show
            // only the version.
            var version = Device.RuntimePlatform == Device.iOS ? VersionTracking.CurrentVersion + " (" + VersionTracking.CurrentBuild + ")" : VersionTracking.CurrentVersion;
            // Shows the session schema, version, platform, upper-cased manufacturer and model on
            // separate lines.
            await DisplayAlert(AppInfo.Name, string.Format("Seu Site no SV: {0}\nVersão: {1}\nSistema Operacional: {2}\nDispositivo: {3} {4}\n\nRallaDex Pagamentos Ltda", AccessControl.UserSession.Schema, version, DeviceInfo.Platform, DeviceInfo.Manufacturer.ToUpper(), DeviceInfo.Model), "Obrigado");
        }


        #endregion
    }
}
