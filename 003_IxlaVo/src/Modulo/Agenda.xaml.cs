/*
 * Drives a Syncfusion month calendar of appointments: it loads appointments for the visible date
 * range, opens an AgendaForm for new or edited appointments, and soft-deletes appointments, their
 * repeated series and follow-ups in SQLite. Inicio and Fim hold the visible range; each
 * VisibleDatesChangedEvent and each OnAppearing rebuild the data source from them through Refresh.
 * Taps on empty cells or on the inline list lead to creation after a create-permission check. Taps
 * on an appointment offer detail, edit or delete, depending on PodeEditar and PodeExcluir. Deletes
 * flag rows with excluido=1 and cancel local notifications by appointment id.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Syncfusion.SfSchedule.XForms;
using IxlaVo.Classes;
using System;
using System.Data;
using System.Linq;
using System.Net.Mime;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using DraroVio.UI;
using DraroVio.UI.Form;
using OblaTra.Client.Mobile;

namespace IxlaVo.Modulo

{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Agenda : ContentPage
    {
        bool clickedChangedVizu = false;
        /// <summary>
        /// Holds the agen_repete value of the appointment being deleted, so the series prompt can
        /// show how it repeats; it is shared across calls and only overwritten when a repeating row
        /// is found.
        /// </summary>
        string repete;
        public ICommand ScheduleCellTapped { get; set; }

        public bool FirstOpen { get; set; }

        /// <summary>
        /// Owning Dashboard used when the page is not hosted in a TabbedAgenda; this field hides
        /// Element.Parent, so the visual-tree parent is reached through base.Parent.
        /// </summary>
        public Dashboard Parent;
        /// <summary>
        /// Single-tap counter paired with TapsAux, the date of the last tapped cell; together they
        /// turn two taps on the same date into a create action.
        /// </summary>
        public int Taps { get; set; }
        public DateTime TapsAux { get; set; }

        /// <summary>
        /// Start of the visible grid range passed to Compromissos; it stays default(DateTime) until
        /// the first VisibleDatesChangedEvent, and Fim likewise holds the last visible date.
        /// </summary>
        public DateTime Inicio { get; set; }

        public DateTime Fim { get; set; }

        /// <summary>
        /// FirstOpen is an auto-property that is false on a new instance, so the setup block runs
        /// on every construction; the initial Compromissos load uses Inicio and Fim before the
        /// schedule has reported any visible dates.
        /// </summary>
        public Agenda()
        {
            InitializeComponent();
            
            if (FirstOpen == false)
            {
                MonthViewSettings appointmentSettings = new MonthViewSettings();
                appointmentSettings.ShowAgendaView = true;
                appointmentSettings.AgendaViewHeight = 300;
                appointmentSettings.MonthNavigationDirection = MonthNavigationDirections.Horizontal;

                SelectionStyle selectionStyle = new SelectionStyle();
                selectionStyle.BackgroundColor = Color.LightGray;
                selectionStyle.BorderColor = Color.Black;
                selectionStyle.BorderThickness = 1;
                selectionStyle.BorderCornerRadius = 5;
                schedule.SelectionStyle = selectionStyle;

                schedule.MonthViewSettings = appointmentSettings;
                // Handlers are attached here once per page instance; VisibleDatesChangedEvent is
                // what fills Inicio and Fim and triggers Refresh.
                schedule.VisibleDatesChangedEvent += Schedule_VisibleDatesChangedEvent;
                schedule.CellTapped += Schedule_CellTapped;
                schedule.CellDoubleTapped += Schedule_CellDoubleTapped;
                schedule.MonthInlineAppointmentTapped += Schedule_MonthInlineAppointmentTapped;
                schedule.SelectedDate = DateTime.Now;
                FirstOpen = true;

                // The page's own BindingContext is cleared and the appointment collection is bound
                // to the schedule alone, matching what Refresh does later.
                BindingContext = null;
                Classes.Compromissos meetings = new Classes.Compromissos(Inicio, Fim);
                schedule.BindingContext = meetings;

                schedule.DataSource = meetings.Meetings;
            }

            #region Toolbaritem
            // The toolbar icon is a font glyph rendered in white; clicking it runs
            // MudaVisualizacao.
            var tbiVisualizacao = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 0,
            };
            tbiVisualizacao.IconImageSource = FontAwesome.Get("\uf0ca", Color.White);
            tbiVisualizacao.Clicked += TbiVisualizacao_Clicked;
            this.ToolbarItems.Add(tbiVisualizacao);
            #endregion

        }
        private void TbiVisualizacao_Clicked(object sender, EventArgs e)
        {
            MudaVisualizacao();
        }
        async void MudaVisualizacao()
        {
            // Inside TabbedAgenda the view switch shows the other tab; otherwise it is delegated
            // to the owning Dashboard.
            if (base.Parent.Parent is TabbedAgenda tabs)
                tabs.CurrentPage = tabs.Children[0];
            else
                await Parent.AbrirCompromisso();
        }

        /// <summary>
        /// Recomputes the visible range and selected date whenever the month grid changes, then
        /// reloads the appointments.
        /// </summary>
        private void Schedule_VisibleDatesChangedEvent(object sender, VisibleDatesChangedEventArgs e)
        {
            var datas = e.visibleDates;
            Inicio = datas[0];
            // Index 41 assumes the 42-date (six-week) month grid; a shorter visibleDates array
            // would throw here.
            Fim = datas[41];
            // Index 20 sits in the third row of the grid, inside the displayed month. If that
            // month is the current one, today is selected; otherwise the first day of the
            // displayed month is selected.
            if (datas[20].Month == DateTime.Now.Month)
            {
                schedule.SelectedDate = DateTime.Now;
            }
            else
            {
                schedule.SelectedDate = new DateTime(datas[20].Year, datas[20].Month,1);
            }
            Refresh();

        }

        /// <summary>
        /// Reloads on every appearance, so edits made in pushed forms show when navigating back.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            Refresh();



        }

        /// <summary>
        /// Resets FirstOpen so the next creation of this state is treated as a first open again.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            BindingContext = null;
           
            FirstOpen = false;
        }

        /// <summary>
        /// Creates a new appointment on the double-tapped day, after the create-permission check.
        /// </summary>
        private async void Schedule_CellDoubleTapped(object sender, CellTappedEventArgs e)
        {
            if (await User.CheckPermission((int)MenuItens.Compromisso, 3) == false)
            {
                await DisplayAlert(AppInfo.Name, "Você não tem permissão de incluir um novo compromisso."
                    + "", "OK");
                return;
            }

            var form = new AgendaForm(0);
            var hora = DateTime.Now.Hour;
            var min = DateTime.Now.Minute;
            TimeSpan ts = new TimeSpan(hora, min, 0);
            // Keeps the tapped day's date and the current clock time. If the current time is
            // 14:35, the start is 14:35 on that day and the end, set below, is 15:35.
            var dataHora = e.Datetime.Date + ts;
            form.BuscaCampoPorId((int)FormCampos.Inicio).Valor = dataHora;
            form.BuscaCampoPorId((int)FormCampos.Fim).Valor = dataHora.AddHours(1);
            await Navigation.PushAsync(form, true);

        }

        /// <summary>
        /// Also treats two consecutive single taps on the same date as a request to create an
        /// appointment, alongside the double-tap handler.
        /// </summary>
        private async void Schedule_CellTapped(object sender, CellTappedEventArgs e)
        {
            Taps++;
            var aux = TapsAux;
            TapsAux = e.Datetime;
            // aux is the date tapped before this one. Tapping day A twice gives Taps=2 with
            // matching dates, so the form opens and Taps resets to 0. Tapping A then B gives
            // Taps=2 with different dates, so nothing opens.
            if (Taps == 2 && aux == TapsAux)
            {
                if (await User.CheckPermission((int)MenuItens.Compromisso, 3) == false)
                {
                    await DisplayAlert(AppInfo.Name, "Você não tem permissão de incluir um novo compromisso."
                        + "", "OK");
                    return;
                }

                var form = new AgendaForm(0);
                var hora = DateTime.Now.Hour;
                var min = DateTime.Now.Minute;
                TimeSpan ts = new TimeSpan(hora, min, 0);
                var dataHora = e.Datetime.Date + ts;
                form.BuscaCampoPorId((int)FormCampos.Inicio).Valor = dataHora;
                form.BuscaCampoPorId((int)FormCampos.Fim).Valor = dataHora.AddHours(1);
                Taps = 0;
                await Navigation.PushAsync(form, true);
            }
            // After A then B, the third tap makes Taps 3 and this resets the counter, so a later
            // tap starts a new pair; the date check on the next tap still compares against B.
            if (Taps > 2)
            {
                Taps = 0;
            }
        }

        /// <summary>
        /// async void, so callers do not wait for it. The loading dialog is disposed when the using
        /// block ends, after the new data source is assigned.
        /// </summary>
        async void Refresh()
        {
            using (var uds = UserDialogs.Instance.Loading("Aguarde...", null, null, true))
            {
                // The short await yields once to the UI loop before the appointments for Inicio to
                // Fim are rebuilt.
                await Task.Delay(10);
                this.BindingContext = null;

                Classes.Compromissos meetings = new Classes.Compromissos(Inicio, Fim);
                schedule.BindingContext = meetings;
                schedule.DataSource = meetings.Meetings;
            }
        }
        
        /// <summary>
        /// Handles taps in the inline appointment list below the month; a null Appointment means an
        /// empty area was tapped and leads to creation instead.
        /// </summary>
        private async void Schedule_MonthInlineAppointmentTapped(object sender, MonthInlineAppointmentTappedEventArgs args)
        {

            if (args.Appointment != null)
            {
                var appointment = (AgendaModel)args.Appointment;
                var podeEditar = await PodeEditar(appointment.ID);
                var podeExcluir = await PodeExcluir(appointment.ID);
                var escolhido = "";

                // The action sheet offers Detalhar in every case, and Editar or Excluir only when
                // the matching permission check passed.
                if (podeEditar && podeExcluir)
                {
                    escolhido = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Detalhar Compromisso", "Editar Compromisso", "Excluir Compromisso");
                }
                else if(!podeEditar && podeExcluir)
                {
                    escolhido = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Detalhar Compromisso", "Excluir Compromisso");
                }
                else if(podeEditar && !podeExcluir)
                {
                    escolhido = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Detalhar Compromisso", "Editar Compromisso");
                }
                else
                {
                    escolhido = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Detalhar Compromisso");
                }
                
                if (escolhido == "Editar Compromisso")
                {
                    // Permission is checked again just before acting, not only when the menu was
                    // built.
                    if (await PodeEditar(appointment.ID) == false)
                    {
                        await DisplayAlert(AppInfo.Name, "Você não tem permissão para editar esse compromisso.", "OK");
                        return;
                    }

                    var form = new AgendaForm(0)
                    {
                        Operacao = FormOperacao.Alterar,
                        Title = "Compromisso (Alterando)",
                        RegistroId = appointment.ID
                    };

                    form.BuscaCampo("agen_titulo").Valor = appointment.Titulo;
                    // Dates are passed to the form as text in dd/MM/yyyy HH:mm, unlike the
                    // creation paths, which assign DateTime values.
                    form.BuscaCampoPorId((int)FormCampos.Inicio).Valor = appointment.From.ToString("dd/MM/yyyy HH:mm");
                    form.BuscaCampoPorId((int)FormCampos.Fim).Valor = appointment.To.ToString("dd/MM/yyyy HH:mm");
                    form.BuscaCampo("agen_texto").Valor = appointment.EventDesc;
                    form.BuscaCampo("agen_status").Valor = appointment.Status;
                    form.BuscaCampo("agen_repete").Valor = appointment.Repete;
                    form.BuscaCampo("agen_agti_id").Valor = appointment.TipoID;
                    // An id of 0 is treated as no client or contact and sent to the form as null.
                    form.BuscaCampo("agen_cont_id").Valor = appointment.ClienteId == 0 ? null : appointment.ClienteId;
                    form.BuscaCampo("agen_cola_id").Valor = appointment.ContatoId == 0 ? null : appointment.ContatoId;

                    await Navigation.PushAsync(form, true);
                }
                else if (escolhido == "Detalhar Compromisso")
                {
                    var feedback = new FeedbackAgenda(appointment);
                    await Navigation.PushAsync(feedback, true);
                }
                else if (escolhido == "Excluir Compromisso")
                {
                    if (await PodeExcluir(appointment.ID) == false)
                    {
                        await DisplayAlert(AppInfo.Name, "Você não tem permissão para excluir esse compromisso.", "OK");
                        return;
                    }

                    // One Data instance runs every query of the delete flow; each step sets Sql
                    // and adds its parameters before executing.
                    using (var dados = new DraroVio.Dados.SQLite.Data())
                    {
                        // Reads the parent link and repeat setting of the tapped row, ignoring
                        // rows already flagged as deleted; if none is found, dt is empty and the
                        // flow falls to the single delete below.
                        dados.Sql = "SELECT agen_agen_id,agen_repete\n" +
                            "                            FROM agenda\n" +
                            "                            WHERE excluido = 0 AND agen_id=@agen_id";
                        dados.AddParameter("@agen_id", appointment.ID);
                        var dt = await dados.GetDataTable();

                        var repetiu = false;
                        
                        // Keeps the last non-"Nunca" repeat value for the prompt text; the next
                        // loop only records whether any row repeats.
                        foreach (var dr in dt.AsEnumerable())
                        {
                            if (dr["agen_repete"].ToString() != "Nunca")
                            {
                                repete = dr["agen_repete"].ToString();
                            }

                        }
                        foreach (var dr in dt.AsEnumerable())
                        {
                            if (dr["agen_repete"].ToString() != "Nunca")
                            {
                                repetiu = true;
                                break;
                            }
                        }

                        
                        // A repeating appointment asks how much of its series to delete; choosing
                        // Cancelar or dismissing the sheet matches no branch, so nothing is
                        // deleted and only Refresh runs.
                        if (repetiu == true)
                        {
                            var res = await DisplayActionSheet("O compromisso se repete " + repete + ". Deseja excluir:", "Cancelar", null, "Somente este compromisso", "Todos os compromissos repetidos", "Todos repetidos menos os concluídos");
                            await Task.Delay(15);
                            if (res == "Todos repetidos menos os concluídos")
                            {

                                // The series is found through agen_agen_id: the row itself, rows
                                // sharing its parent, the parent row, and rows whose parent is
                                // this row. Only rows with agen_status 'Emaberto' are flagged
                                // here.
                                dados.Sql = "UPDATE agenda SET excluido=1 WHERE agen_status='Emaberto'AND\n" +
                                                "                                 (agen_id=@agen_id\n" +
                                                "                                 OR agen_agen_id=(SELECT agen_agen_id FROM agenda WHERE agen_id=@agen_id)\n" +
                                                "                                 OR agen_id=(SELECT agen_agen_id FROM agenda WHERE agen_id=@agen_id)\n" +
                                                "                                 OR agen_agen_id=@agen_id)";
                                dados.AddParameter("@agen_id", appointment.ID);
                                await dados.ExecuteQuery();

                                DraroVio.Notification.CancelNotification(appointment.ID);

                                // Follow-ups are cleared for rows of the same series that are now
                                // marked as deleted.
                                dados.Sql = "SELECT agen_id FROM agenda WHERE excluido=1 AND\n" +
                                                "                                 (agen_id=@agen_agen_id\n" +
                                                "                                 OR agen_agen_id=(SELECT agen_agen_id FROM agenda WHERE agen_id=@agen_agen_id)\n" +
                                                "                                 OR agen_id=(SELECT agen_agen_id FROM agenda WHERE agen_id=@agen_agen_id)\n" +
                                                "                                 OR agen_agen_id=@agen_agen_id)";
                                // This select returns every series row now flagged excluido=1,
                                // including rows flagged before this delete; each one gets its
                                // follow-ups flagged and its notification cancelled.
                                dados.AddParameter("@agen_agen_id", appointment.ID);
                                var dt2 = await dados.GetDataTable();

                                foreach (var dr in dt2.AsEnumerable())
                                {
                                    dados.Sql = "UPDATE agenda_followup SET excluido=1 WHERE agfo_agen_id=@agfo_agen_id";
                                    dados.AddParameter("@agfo_agen_id", Convert.ToInt32(dr["agen_id"].ToString()));
                                    await dados.ExecuteQuery();
                                    DraroVio.Notification.CancelNotification(Convert.ToInt32(dr["agen_id"]));
                                }
                            }
                            else if (res == "Somente este compromisso")
                            {
                                // Flags only the tapped row, cancels its notification and flags
                                // its follow-ups; other rows of the series stay.
                                dados.Sql = "UPDATE agenda SET excluido=1 WHERE agen_id=@agen_id";
                                dados.AddParameter("@agen_id", appointment.ID);
                                await dados.ExecuteQuery();

                                DraroVio.Notification.CancelNotification(appointment.ID);

                                dados.Sql = "UPDATE agenda_followup SET excluido=1 WHERE agfo_agen_id=@agfo_agen_id";
                                dados.AddParameter("@agfo_agen_id", appointment.ID);
                                await dados.ExecuteQuery();
                            }
                            else if (res == "Todos os compromissos repetidos")
                            {
                                // Same series match as above, without the status filter, so
                                // completed rows are flagged too.
                                dados.Sql = "UPDATE agenda SET excluido=1 WHERE agen_id=@agen_id\n" +
                                                "                                 OR agen_agen_id=(SELECT agen_agen_id FROM agenda WHERE agen_id=@agen_id)\n" +
                                                "                                 OR agen_id=(SELECT agen_agen_id FROM agenda WHERE agen_id=@agen_id)\n" +
                                                "                                 OR agen_agen_id=@agen_id";
                                dados.AddParameter("@agen_id", appointment.ID);
                                await dados.ExecuteQuery();

                                DraroVio.Notification.CancelNotification(appointment.ID);

                                dados.Sql = "SELECT agen_id FROM agenda WHERE excluido=1 AND\n" +
                                                "                                 (agen_id=@agen_agen_id\n" +
                                                "                                 OR agen_agen_id=(SELECT agen_agen_id FROM agenda WHERE agen_id=@agen_agen_id)\n" +
                                                "                                 OR agen_id=(SELECT agen_agen_id FROM agenda WHERE agen_id=@agen_agen_id)\n" +
                                                "                                 OR agen_agen_id=@agen_agen_id)";
                                dados.AddParameter("@agen_agen_id", appointment.ID);
                                var dt2 = await dados.GetDataTable();

                                foreach (var dr in dt2.AsEnumerable())
                                {
                                    dados.Sql = "UPDATE agenda_followup SET excluido=1 WHERE agfo_agen_id=@agfo_agen_id";
                                    dados.AddParameter("@agfo_agen_id", Convert.ToInt32(dr["agen_id"].ToString()));
                                    await dados.ExecuteQuery();
                                    DraroVio.Notification.CancelNotification(Convert.ToInt32(dr["agen_id"]));
                                }
                            }
                            

                            // Reloads the calendar after any of the three choices, or after
                            // cancelling.
                            Refresh();
                        }
                        else
                        {
                            // A non-repeating appointment is deleted directly, with no extra
                            // prompt, together with its follow-ups.
                            dados.Sql = "UPDATE agenda SET excluido=1 WHERE agen_id=@agen_id";
                            dados.AddParameter("@agen_id", appointment.ID);
                            await dados.ExecuteQuery();

                            DraroVio.Notification.CancelNotification(appointment.ID);

                            dados.Sql = "UPDATE agenda_followup SET excluido=1 WHERE agfo_agen_id=@agfo_agen_id";
                            dados.AddParameter("@agfo_agen_id", appointment.ID);
                            await dados.ExecuteQuery();

                            Refresh();
                        }
                    }                    

                }
            }
            else
            {
                // Creating from the inline list uses the selected date for both the start and end
                // fields, without the one-hour span used by the cell handlers.
                if (await User.CheckPermission((int)MenuItens.Compromisso, 3) == false)
                {
                    await DisplayAlert(AppInfo.Name, "Você não tem permissão de incluir um novo compromisso."
                        + "", "OK");
                    return;
                }

                var form = new AgendaForm(0);

                form.BuscaCampo("agen_inicio").Valor = args.selectedDate;
                form.BuscaCampo("agen_termino").Valor = args.selectedDate;
                await Navigation.PushAsync(form, true);
            }

        }

        /// <summary>
        /// Returns false without the edit permission (code 4), true when it is granted without
        /// restriction, and when it is restricted, true only if the appointment's ys_cola_id equals
        /// the logged-in user.
        /// </summary>
        public async Task<bool> PodeEditar(int id)
        {
            (bool podeFazer, bool com_restricao) = await User.CheckPermissionRestrict((int)MenuItens.Compromisso, 4);

            if (podeFazer == false)
                return false;

            if (podeFazer == true && com_restricao == true)
            {
                using (var dados = new DraroVio.Dados.SQLite.Data())
                {
                    dados.Sql = "select ys_cola_id from agenda where agen_id=@agen_id";
                    dados.AddParameter("@agen_id", id);
                    var idUser = await dados.GetInteger();

                    // If the row does not exist, GetInteger's result decides the comparison, so
                    // access then depends on what it returns for an empty query.
                    return UserSession.UserID == idUser;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Same rule as PodeEditar, using permission code 5.
        /// </summary>
        public async Task<bool> PodeExcluir(int id)
        {
            (bool podeFazer, bool com_restricao) = await User.CheckPermissionRestrict((int)MenuItens.Compromisso, 5);

            if (podeFazer == false)
                return false;

            if (podeFazer == true && com_restricao == true)
            {
                using (var dados = new DraroVio.Dados.SQLite.Data())
                {
                    dados.Sql = "select ys_cola_id from agenda where agen_id=@agen_id";
                    dados.AddParameter("@agen_id", id);
                    var idUser = await dados.GetInteger();

                    return UserSession.UserID == idUser;
                }
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Opens an empty AgendaForm titled "Novo Compromisso" after the create-permission check.
        /// </summary>
        private async void btnNovo_Clicked(object sender, EventArgs e)
        {


            if (await User.CheckPermission((int)MenuItens.Compromisso, 3) == false)
            {
                await DisplayAlert(AppInfo.Name, "Você não tem permissão para incluir um novo compromisso."
                    + "", "OK");
                return;
            }

            var form = new AgendaForm(0);
            form.Title = "Novo Compromisso";
            // Clears FirstOpen before navigating away, as OnDisappearing also does.
            FirstOpen = false;
            await Navigation.PushAsync(form);
        }
    }
}
