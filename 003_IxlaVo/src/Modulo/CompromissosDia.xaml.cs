/*
 * Shows one day of appointments in a Syncfusion schedule and lets the user create, view, edit or
 * soft-delete them. Each visible-date change sets a one-day Inicio–Fim window, and both that
 * change and OnAppearing bind the schedule to a new Compromissos loaded for the window. A single
 * tap on an empty cell stores its time in DataAux, which the selection button then uses to prefill
 * a new AgendaForm; a double tap does both in one step. Tapping an appointment offers only the
 * actions PodeEditar and PodeExcluir allow, and deletions set excluido=1 on agenda and
 * agenda_followup rows and cancel their notifications.
 */
using Syncfusion.SfSchedule.XForms;
using IxlaVo.Classes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio;
using DraroVio.Dados.SQLite;
using DraroVio.UI;
using DraroVio.UI.Form;
using DraroVio.AccessControl;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompromissosDia : ContentPage
    {
        /// <summary>
        /// Set by the Dashboard before navigation. Inside TabbedAgenda it stays null and
        /// MudaVisualizacao shows the other tab.
        /// </summary>
        public Dashboard Parent;
        public ICommand ScheduleCellTapped { get; set; }
        /// <summary>
        /// Set to true once the constructor attaches the schedule handlers, and cleared in
        /// OnDisappearing and btnNovo_Clicked.
        /// </summary>
        public bool FirstOpen { get; set; }
        /// <summary>
        /// Time of the last tapped empty cell, used as the start of a new appointment; it holds
        /// default(DateTime) until a cell is tapped.
        /// </summary>
        public DateTime DataAux { get; set; }
        /// <summary>
        /// Inicio and Fim form the window passed to Compromissos; both stay default(DateTime) until
        /// VisibleDatesChangedEvent first fires.
        /// </summary>
        public DateTime Inicio { get; set; }
        public DateTime Fim { get; set; }

        /// <summary>
        /// Holds the agen_repete text of a recurring appointment only so the delete prompt can show
        /// it.
        /// </summary>
        private string repete;

        public CompromissosDia()
        {
            InitializeComponent();

            if (FirstOpen == false)
            {
                // Used as the schedule's SelectionView, so the button is drawn on the selected
                // cell and clicking it runs CustomView_Clicked with the time stored by the
                // preceding tap.
                Button customView = new Button() { Text = "+ Novo Compromisso", BackgroundColor = Color.LightBlue, TextColor = Color.White };
                schedule2.SelectionView = customView;
              

                schedule2.CellTapped += Schedule_CellTapped;
                customView.Clicked += CustomView_Clicked;

                schedule2.CellDoubleTapped += Schedule2_CellDoubleTapped;
                // Keeps Inicio/Fim in step with the displayed day and reloads the data on each
                // change.
                schedule2.VisibleDatesChangedEvent += Schedule_VisibleDatesChangedEvent;
                FirstOpen = true;
            }

            // Replaces the whole DayViewSettings object, so only the time label size is set here.
            schedule2.DayViewSettings = new DayViewSettings()
            {
                DayLabelSettings = new DayLabelSettings()
                {
                    TimeLabelSize = 10,                  
                }
            };

            // Toolbar button that switches to the other agenda view through MudaVisualizacao.
            ToolbarItem tbiVisualizacao = new ToolbarItem { Order = ToolbarItemOrder.Primary, Priority = 0, IconImageSource = FontAwesome.Get("\uf073", Color.White) };
            tbiVisualizacao.Clicked += TbiVisualizacao_Clicked;
            ToolbarItems.Add(tbiVisualizacao);
        }

        private void TbiVisualizacao_Clicked(object sender, EventArgs e)
        {
            MudaVisualizacao();
        }

        private void Schedule_VisibleDatesChangedEvent(object sender, VisibleDatesChangedEventArgs e)
        {
            var datas = e.visibleDates;
            // Only the first visible date is used: if the schedule shows day D from midnight,
            // Inicio is D and Fim is D plus one day, so Compromissos loads exactly that day.
            Inicio = datas[0];
            Fim = datas[0];
            Fim = Fim.AddDays(1);

            Refresh();
        }

        private async void MudaVisualizacao()
        {
            // base.Parent is the page's container in the visual tree, not the Dashboard field; if
            // the container's parent is TabbedAgenda its second child is selected, otherwise the
            // Dashboard field must be set for AbrirAgenda to be reached.
            if (base.Parent.Parent is TabbedAgenda tabs)
                tabs.CurrentPage = tabs.Children[1];
            else
                await Parent.AbrirAgenda();
        }

        private async void CustomView_Clicked(object sender, System.EventArgs e)
        {
            // Same permission check as the double-tap and btnNovo paths; without it the user only
            // sees the alert.
            if (!await User.CheckPermission(72, 3))
            {
                await DisplayAlert(AppInfo.Name, "Você não tem permissão de incluir um novo compromisso.", "OK");
                return;
            }

            AgendaForm form = new AgendaForm(0);
            // Field 70038 gets DataAux and field 70039 one hour later, e.g. 14:00 and 15:00, as
            // DateTime.ToString text in the current culture's format.
            form.BuscaCampoPorId(70038).Valor = DataAux.ToString();
            form.BuscaCampoPorId(70039).Valor = DataAux.AddHours(1).ToString();
            await Navigation.PushAsync(form, true);
        }

        private async void Schedule2_CellDoubleTapped(object sender, CellTappedEventArgs e)
        {
            if (!await User.CheckPermission(72, 3))
            {
                await DisplayAlert(AppInfo.Name, "Você não tem permissão de incluir um novo compromisso.", "OK");
                return;
            }

            // A double tap takes the cell time straight from the event rather than relying on a
            // prior single tap having set DataAux.
            DataAux = e.Datetime;

            AgendaForm form = new AgendaForm(0);
            form.BuscaCampoPorId(70038).Valor = DataAux.ToString();
            form.BuscaCampoPorId(70039).Valor = DataAux.AddHours(1).ToString();
            await Navigation.PushAsync(form, true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing reloads the window so appointments added, edited or deleted on a pushed
            // form appear when the user navigates back.
            BindingContext = null;
            Compromissos Companies = new Compromissos(Inicio, Fim);

            // The schedule gets both the new Compromissos as binding context and its Meetings
            // collection as data source.
            this.schedule2.BindingContext = Companies;
            this.schedule2.DataSource = Companies.Meetings;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            BindingContext = null;
            FirstOpen = false;
        }

        private void Refresh()
        {
            // Same reload as OnAppearing; called after the visible dates change and after each
            // deletion.
            BindingContext = null;

            Compromissos Companies = new Compromissos(Inicio, Fim);

            this.schedule2.BindingContext = Companies;
            this.schedule2.DataSource = Companies.Meetings;
        }

        async private void Schedule_CellTapped(object sender, CellTappedEventArgs e)
        {
            // On an empty cell Appointment is null, so the cast yields null and the else branch
            // only records the tapped time.
            var appointment = (AgendaModel)e.Appointment;
            if (appointment != null)
            {
                // Both permissions are read first to choose one of four action sheets; "Detalhar
                // Compromisso" is offered in every case. A dismissed sheet returns a value no
                // branch below matches, so nothing happens.
                bool podeEditar = await PodeEditar(appointment.ID);
                bool podeExcluir = await PodeExcluir(appointment.ID);

                string result;
                if (podeEditar && podeExcluir)
                {
                    result = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Detalhar Compromisso", "Editar Compromisso", "Excluir Compromisso");
                }
                else if (!podeEditar && podeExcluir)
                {
                    result = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Detalhar Compromisso", "Excluir Compromisso");
                }
                else if (podeEditar && !podeExcluir)
                {
                    result = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Detalhar Compromisso", "Editar Compromisso");
                }
                else
                {
                    result = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Detalhar Compromisso");
                }
                

                if (result == "Editar Compromisso")
                {
                    // Permission is checked again after the choice, before the form is opened.
                    if (!await PodeEditar(appointment.ID))
                    {
                        await DisplayAlert(AppInfo.Name, "Você não tem permissão para editar esse compromisso.", "OK");
                        return;
                    }

                    // The form is created like a new one and then switched to Alterando with
                    // RegistroId, and the dates are written as dd/MM/yyyy HH:mm, unlike the
                    // creation paths that use ToString.
                    AgendaForm form = new AgendaForm(0);
                    form.Operacao = FormOperacao.Alterando;
                    form.Title = "Compromisso (Alterando)";
                    form.RegistroId = appointment.ID;
                    form.BuscaCampo("agen_titulo").Valor = appointment.Titulo;
                    form.BuscaCampoPorId(70038).Valor = $"{appointment.From:dd/MM/yyyy HH:mm}" ;
                    form.BuscaCampoPorId(70039).Valor  = $"{appointment.To:dd/MM/yyyy HH:mm}";
                    form.BuscaCampo("agen_texto").Valor = appointment.EventDesc;
                    form.BuscaCampo("agen_status").Valor = appointment.Status;
                    form.BuscaCampo("agen_repete").Valor = appointment.Repete;
                    form.BuscaCampo("agen_agti_id").Valor = appointment.TipoID;
                    // A ClienteId of 0 or null both become null in the field; the same rule
                    // applies to ContatoId below.
                    form.BuscaCampo("agen_cont_id").Valor = appointment.ClienteId == 0 || appointment.ClienteId == null ? null : appointment.ClienteId;
                    form.BuscaCampo("agen_cola_id").Valor = appointment.ContatoId == 0 || appointment.ContatoId == null ? null : appointment.ContatoId;

                    await Navigation.PushAsync(form, true);
                }
                else if(result == "Detalhar Compromisso")
                {
                    FeedbackAgenda FeedbackAgendaPage = new FeedbackAgenda(appointment);
                    await Navigation.PushAsync(FeedbackAgendaPage, true);
                }
                else if (result == "Excluir Compromisso")
                {
                    if (!await PodeExcluir(appointment.ID))
                    {
                        await DisplayAlert(AppInfo.Name, "Você não tem permissão para excluir esse compromisso.", "OK");
                        return;
                    }

                    using (Data dados = new Data())
                    {
                        // Only agen_repete is read from the result; any row whose value is not
                        // "Nunca" marks the appointment as recurring and stores the value in
                        // repete.
                        dados.Sql = @"SELECT agen_agen_id,agen_repete
                            FROM agenda
                            WHERE excluido = 0 AND agen_id=@agen_id";
                        dados.AddParameter("@agen_id", appointment.ID);
                        DataTable dt = await dados.GetDataTable();
                        bool Existe = false;
                        foreach (DataRow d in dt.AsEnumerable())
                        {
                            if (d["agen_repete"].ToString() != "Nunca")
                            {
                                repete = d["agen_repete"].ToString();
                                Existe = true;
                            }
                        }

                        // Recurring appointments get a three-way choice and return after it;
                        // non-recurring ones fall through to the single deletion below. Cancelling
                        // matches no branch, so nothing is deleted but the view still reloads.
                        if (Existe)
                        {
                            string escolha = await DisplayActionSheet("O compromisso se repete " + repete + ". Deseja excluir:", "Cancelar", null, new string[]{"Somente este compromisso",
                    "Todos os compromissos repetidos","Todos repetidos menos os concluídos"});

                            await Task.Delay(15);

                            if (escolha == "Todos repetidos menos os concluídos")
                            {
                                // The series is this row, siblings sharing its agen_agen_id, the
                                // row named by its agen_agen_id and rows pointing to it. E.g.
                                // parent 10 with children 11 and 12: deleting 11 matches 11, 12
                                // and 10. Only rows with status 'Emaberto' are marked.
                                dados.Sql = @"UPDATE agenda SET excluido=1 WHERE agen_status='Emaberto'AND
                                 (agen_id=@agen_id
                                 OR agen_agen_id=(SELECT agen_agen_id FROM agenda WHERE agen_id=@agen_id)
                                 OR agen_id=(SELECT agen_agen_id FROM agenda WHERE agen_id=@agen_id)
                                 OR agen_agen_id=@agen_id)";
                                dados.AddParameter("@agen_id", appointment.ID);
                                await dados.ExecuteQuery();

                                // Only this appointment's notification is cancelled here; the loop
                                // below cancels the others.
                                Notification.CancelNotification(appointment.ID);


                                // This looks at the same series as the update above: this record,
                                // its children, the parent and siblings reached through a shared parent.
                                dados.Sql = @"SELECT agen_id FROM agenda WHERE excluido=1 AND
                                 (agen_id=@agen_agen_id
                                 OR agen_agen_id=@agen_agen_id
                                 OR agen_agen_id=(SELECT agen_agen_id FROM agenda WHERE agen_id=@agen_agen_id)
                                 OR agen_id=(SELECT agen_agen_id FROM agenda WHERE agen_id=@agen_agen_id))";
                                dados.AddParameter("@agen_agen_id", appointment.ID);
                                DataTable dt2 = await dados.GetDataTable();
                                // Because the query filters on excluido=1 and not on status, kept
                                // concluded rows are skipped, while series rows excluded earlier
                                // are included and processed again.
                                foreach (DataRow dr in dt2.AsEnumerable())
                                {
                                    var item = dr;
                                    dados.Sql = "UPDATE agenda_followup SET excluido=1 WHERE agfo_agen_id=@agfo_agen_id";
                                    dados.AddParameter("@agfo_agen_id", Convert.ToInt32(item["agen_id"].ToString()));
                                    await dados.ExecuteQuery();

                                    Notification.CancelNotification(Convert.ToInt32(item["agen_id"]));
                                }
                            }
                            else if (escolha == "Somente este compromisso")
                            {
                                // Marks only this row and its follow-ups, leaving the rest of the
                                // series as it is.
                                dados.Sql = "UPDATE agenda SET excluido=1 WHERE agen_id=@agen_id";
                                dados.AddParameter("@agen_id", appointment.ID);
                                await dados.ExecuteQuery();

                                Notification.CancelNotification(appointment.ID);

                                dados.Sql = "UPDATE agenda_followup SET excluido=1 WHERE agfo_agen_id=@agfo_agen_id";
                                dados.AddParameter("@agfo_agen_id", appointment.ID);
                                await dados.ExecuteQuery();
                            }
                            else if (escolha == "Todos os compromissos repetidos")
                            {
                                // Same series as the option above but without the status filter,
                                // so concluded appointments are also marked.
                                dados.Sql = @"UPDATE agenda SET excluido=1 WHERE agen_id=@agen_id
                                 OR agen_agen_id=(SELECT agen_agen_id FROM agenda WHERE agen_id=@agen_id)
                                 OR agen_id=(SELECT agen_agen_id FROM agenda WHERE agen_id=@agen_id)
                                 OR agen_agen_id=@agen_id";
                                dados.AddParameter("@agen_id", appointment.ID);
                                await dados.ExecuteQuery();

                                Notification.CancelNotification(appointment.ID);


                                dados.Sql = @"SELECT agen_id FROM agenda WHERE excluido=1 AND
                                 (agen_id=@agen_agen_id
                                 OR agen_agen_id=@agen_agen_id
                                 OR agen_agen_id=(SELECT agen_agen_id FROM agenda WHERE agen_id=@agen_agen_id)
                                 OR agen_id=(SELECT agen_agen_id FROM agenda WHERE agen_id=@agen_agen_id))";
                                dados.AddParameter("@agen_agen_id", appointment.ID);
                                DataTable dt2 = await dados.GetDataTable();
                                foreach (DataRow dr in dt2.AsEnumerable())
                                {
                                    var item = dr;
                                    dados.Sql = "UPDATE agenda_followup SET excluido=1 WHERE agfo_agen_id=@agfo_agen_id";
                                    dados.AddParameter("@agfo_agen_id", Convert.ToInt32(item["agen_id"].ToString()));
                                    await dados.ExecuteQuery();

                                    Notification.CancelNotification(Convert.ToInt32(item["agen_id"]));
                                }
                            }

                            // Returning here keeps the single-appointment deletion below from also
                            // running.
                            Refresh();
                            return;
                        }

                        // Non-recurring case: soft-deletes the row, cancels its notification and
                        // soft-deletes its follow-ups.
                        dados.Sql = "UPDATE agenda SET excluido=1 WHERE agen_id=@agen_id";
                        dados.AddParameter("@agen_id", appointment.ID);
                        await dados.ExecuteQuery();

                        Notification.CancelNotification(appointment.ID);

                        dados.Sql = "UPDATE agenda_followup SET excluido=1 WHERE agfo_agen_id=@agfo_agen_id";
                        dados.AddParameter("@agfo_agen_id", appointment.ID);
                        await dados.ExecuteQuery();

                        Refresh();
                    }
                }
            }
            else
            {
                DataAux = e.Datetime;
            }
        }

        public async Task<bool> PodeEditar(int id)
        {
            // Without the permission the answer is false; with a restricted permission the user
            // may only act on appointments whose ys_cola_id equals UserSession.UserID; otherwise
            // any appointment is allowed.
            var (result, restrict) = await User.CheckPermissionRestrict(72, 4);

            if (!result)
            {
                return false;
            }
            else
            {
                if (result && restrict)
                {
                    using (Data dados = new Data())
                    {
                        dados.Sql = "select ys_cola_id from agenda where agen_id=@agen_id";
                        dados.AddParameter("@agen_id", id);
                        int colaId = await dados.GetInteger();

                        return UserSession.UserID == colaId;
                    }
                }

                return true;
            }
        }

        public async Task<bool> PodeExcluir(int id)
        {
            // Same logic as PodeEditar, using the permission level for deletion instead of
            // editing.
            var (result, restrict) = await User.CheckPermissionRestrict(72, 5);

            if (!result)
            {
                return false;
            }
            else
            {
                if (result && restrict)
                {
                    using (Data dados = new Data())
                    {
                        dados.Sql = "select ys_cola_id from agenda where agen_id=@agen_id";
                        dados.AddParameter("@agen_id", id);
                        int colaId = await dados.GetInteger();

                        return UserSession.UserID == colaId;
                    }
                }

                return true;
            }
        }

        async void btnNovo_Clicked(System.Object sender, System.EventArgs e)
        {
            if (!await User.CheckPermission(72, 3))
            {
                await DisplayAlert(AppInfo.Name, "Você não tem permissão para incluir um novo compromisso.", "OK");
                return;
            }

            // Unlike the cell-based paths, this form opens with no prefilled start or end time.
            AgendaForm form = new AgendaForm(0);
            form.Title = "Novo Compromisso";
            FirstOpen = false;
            await Navigation.PushAsync(form);
        }
    }
}
