// The agenda on the phone stand-in against the server stand-in.
using System;
using System.Linq;
using IxlaVo.Modulo;
using Syncfusion.SfSchedule.XForms;
using Xamarin.Forms;
using Xunit;

namespace IxlaVo.Tests
{
    public class AgendaTests : AppTest
    {
        /// <summary>
        /// The test moves the day view from tomorrow to the day after. Each day must show only its
        /// own seed appointment.
        /// </summary>
        [Fact]
        public void Day_view_from_the_dashboard_shows_the_days_appointments_and_moves_between_dates()
        {
            SignIn();
            S.Tap("Agenda");
            // The day view's schedule is named schedule2, and the month view's schedule is named
            // schedule. The helpers look each one up by these names.
            var schedule = S.RunUntilPage<CompromissosDia>().FindByName<SfSchedule>("schedule2");
            Show(schedule, DateTime.Today.AddDays(1), "Visitar Loja Primavera");
            // This checks that the other day's appointment is gone, so the view really moved
            // instead of showing both days.
            Assert.DoesNotContain(Shown(schedule), t => t.Contains("Ligar para Sol Nascente"));
            Show(schedule, DateTime.Today.AddDays(2), "Ligar para Sol Nascente");
            Assert.DoesNotContain(Shown(schedule), t => t.Contains("Visitar Loja Primavera"));
        }

        /// Signs in and opens a new appointment with the day view's "+" (from the Dashboard's Agenda tile).
        AgendaForm NewFromDayView()
        {
            SignIn();
            S.Tap("Agenda");
            S.RunUntilPage<CompromissosDia>();
            S.Tap("btnNovo");
            var form = S.RunUntilPage<AgendaForm>();
            // The phone runs until it has been idle for 300 ms, giving up after 10 s. This lets
            // the form finish loading before a test types into or sets its fields.
            S.RunUntilIdle(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(10));
            return form;
        }

        [Fact]
        public void New_appointment_from_the_plus_button_saves_it_with_its_reminder_and_timeline_entry()
        {
            var form = NewFromDayView();
            var start = DateTime.Today.AddDays(3).AddHours(15);
            // Type 1 is stored as agen_agti_id 1, which the test checks further down.
            Fill(form, "Reunião de pedido", "Levar o catálogo novo", start, start.AddHours(1), tipo: 1);
            PickCustomer(form, "Loja Primavera");
            // Picking a customer fills the contact field later, so the test waits until its value
            // is no longer DBNull. Saving before then would store the appointment without its
            // contact.
            S.RunUntil(() => form.CampoContato.Valor is not DBNull);
            S.Tap("Salvar");
            S.RunUntilPage<CompromissosDia>();

            var row = Rows("SELECT * FROM agenda WHERE agen_titulo='Reunião de pedido'").Single();
            Assert.Equal("Levar o catálogo novo", row["agen_texto"]);
            Assert.Equal(start, Convert.ToDateTime(row["agen_inicio"]));
            Assert.Equal(start.AddHours(1), Convert.ToDateTime(row["agen_termino"]));
            Assert.Equal(1L, Convert.ToInt64(row["agen_agti_id"]));
            // The ids 3 for the contact and 3 for the collaborator are what the seed yields for
            // this customer and the signed-in user.
            Assert.Equal(3L, Convert.ToInt64(row["agen_cont_id"]));
            Assert.Equal(3L, Convert.ToInt64(row["agen_cola_id"]));
            var id = Convert.ToInt32(row["agen_id"]);
            // The reminder uses the appointment's row id as its id and fires at the appointment's
            // start.
            Assert.Contains(S.Device.Notifications, n => n.Id == id && n.NotifyTime == start);
            // Saving a new appointment writes exactly one timeline row tied to it.
            Assert.Equal(1L, Value("SELECT COUNT(*) FROM timeline WHERE time_agen_id=@id", ("@id", id)));
        }

        [Fact]
        public void Month_view_from_the_menu_shows_the_months_appointments_and_moves_between_months()
        {
            SignIn();
            S.OpenMenu();
            S.Tap("Agenda");
            // The day page opened from the side menu sits two levels under a TabbedAgenda. This is
            // how the test checks that the menu route opens the tabbed container.
            var tabs = ((Element)S.RunUntilPage<CompromissosDia>()).Parent.Parent as TabbedAgenda;
            Assert.NotNull(tabs);
            // This second tap on "Agenda" hits the tab with that name, not the menu entry.
            S.Tap("Agenda");        // the tab
            var schedule = S.RunUntilPage<Agenda>().FindByName<SfSchedule>("schedule");
            var tomorrow = DateTime.Today.AddDays(1);
            // The month view matches only a prefix of the appointment's title.
            Show(schedule, tomorrow, "Visitar Loja P");
            // This is the first day of tomorrow's month plus two months. For example, if tomorrow
            // falls in May, nextMonth is the first of July.
            var nextMonth = new DateTime(tomorrow.Year, tomorrow.Month, 1).AddMonths(2);
            // The date is selected again on the UI thread in every retry until tomorrow's
            // appointment no longer shows.
            S.RunUntil(() => { S.Platform.Run(() => schedule.SelectedDate = nextMonth); return !Shown(schedule).Any(t => t.Contains("Visitar Loja P")); });
            Show(schedule, tomorrow, "Visitar Loja P");

            // the view toggle (an icon) shows the other tab
            S.CurrentPage.ToolbarItems[0].AutomationId = "test-toggle";
            S.Tap("test-toggle");
            // The toggle has no text to tap by, so each page's first toolbar item gets the same
            // test id before it is tapped.
            S.RunUntilPage<CompromissosDia>().ToolbarItems[0].AutomationId = "test-toggle";
            S.Tap("test-toggle");
            S.RunUntilPage<Agenda>();
        }

        [Fact]
        public void Double_tapping_a_day_in_the_month_view_opens_a_new_appointment_on_that_day()
        {
            SignIn();
            S.Tap("Agenda");
            S.RunUntilPage<CompromissosDia>().ToolbarItems[0].AutomationId = "test-toggle";   // the view toggle (an icon)
            S.Tap("test-toggle");
            var schedule = S.RunUntilPage<Agenda>().FindByName<SfSchedule>("schedule");
            var day = DateTime.Today.AddDays(5);
            // The day is reselected until the schedule has drawn a label for its cell. The next
            // line taps that label.
            S.RunUntil(() => { S.Platform.Run(() => schedule.SelectedDate = day); return DayLabel(schedule, day) != null; });
            // Tapping the day's label opens the new appointment form with its start on that day.
            S.Tap(DayLabel(schedule, day));
            var form = S.RunUntilPage<AgendaForm>();
            S.RunUntilIdle(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(10));
            // Only the date part is compared, because the form chooses the hour.
            Assert.Equal(day, Convert.ToDateTime(form.CampoDataNormalInicio.Valor).Date);
            // Only the title is typed here. Every other field keeps the default the form gave it.
            S.Type("TÍTULO*", "Amostras");
            S.Tap("Salvar");
            S.RunUntilPage<Agenda>();
            Assert.Equal(day, Convert.ToDateTime(Value("SELECT agen_inicio FROM agenda WHERE agen_titulo='Amostras'")).Date);
            // The schedule shows the title joined by " - " to the name that follows it, so the
            // check matches that joined text.
            Show(schedule, day, "Amostras - Vera Demo");
        }

        [Fact]
        public void Editing_an_appointment_changes_it_its_reminder_and_its_timeline_entry()
        {
            SignIn();
            var schedule = OpenDay(DateTime.Today.AddDays(1), "Visitar Loja Primavera");
            TapAppointment(schedule, "Visitar Loja Primavera");
            // A tap on an appointment opens an action sheet. "Editar Compromisso" leads to the
            // form.
            S.AnswerActionSheet("Editar Compromisso");
            var form = S.RunUntilPage<AgendaForm>();
            S.RunUntilIdle(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(10));
            S.Type("TÍTULO*", "Visitar Loja Primavera com a coleção");
            S.Type("DESCRIÇÃO", "Levar amostras");
            S.Tap("Salvar");
            S.RunUntilPage<CompromissosDia>();
            // agen_id 1 is the seed appointment that was opened tomorrow.
            Assert.Equal("Visitar Loja Primavera com a coleção", Value("SELECT agen_titulo FROM agenda WHERE agen_id=1"));
            Assert.Equal("Levar amostras", Value("SELECT agen_texto FROM agenda WHERE agen_id=1"));
            // The reminder with the same id is rewritten, and its body now starts with the new
            // description.
            Assert.Contains(S.Device.Notifications, n => n.Id == 1 && n.Body.StartsWith("Levar amostras"));
            // The timeline row is rewritten in a "Titulo: ... - Descrição: ..." format built from
            // the new values.
            Assert.StartsWith("Titulo: Visitar Loja Primavera com a coleção - Descrição: Levar amostras", (string)Value("SELECT time_mensagem FROM timeline WHERE time_agen_id=1"));
            Assert.Equal("Visita", Value("SELECT time_assunto FROM timeline WHERE time_agen_id=1"));
            Show(schedule, DateTime.Today.AddDays(1), "Visitar Loja Primavera com a coleção");
        }

        [Fact]
        public void A_weekly_series_of_four_gives_four_appointments_a_week_apart_each_with_its_reminder()
        {
            SignIn();
            // NewSeries creates the series three days ahead at 09:00 and returns that start.
            var start = NewSeries("Revisar estoque", "Semanalmente", 4);
            var rows = Rows("SELECT agen_id, agen_inicio, agen_termino FROM agenda WHERE agen_titulo='Revisar estoque' ORDER BY agen_inicio");
            // The i-th row starts i weeks after the first. With start on day 3 from today, the
            // rows start on days 3, 10, 17 and 24.
            Assert.Equal(Enumerable.Range(0, 4).Select(i => start.AddDays(7 * i)), rows.Select(r => Convert.ToDateTime(r["agen_inicio"])));
            // Each row ends one hour after its own start.
            Assert.Equal(Enumerable.Range(0, 4).Select(i => start.AddHours(1).AddDays(7 * i)), rows.Select(r => Convert.ToDateTime(r["agen_termino"])));
            foreach (var r in rows)
                Assert.Contains(S.Device.Notifications, n => n.Id == Convert.ToInt32(r["agen_id"]) && n.NotifyTime == Convert.ToDateTime(r["agen_inicio"])
                    && n.Body.StartsWith("Revisar estoque: "));
        }

        [Fact]
        public void Deleting_one_appointment_or_the_whole_series_removes_them_their_follow_ups_and_reminders()
        {
            SignIn();
            var start = NewSeries("Revisar estoque", "Semanalmente", 3);
            // The ids are ordered by start, so ids[0] is the first appointment, the one the series
            // hangs from.
            var ids = Rows("SELECT agen_id FROM agenda WHERE agen_titulo='Revisar estoque' ORDER BY agen_inicio").Select(r => Convert.ToInt32(r["agen_id"])).ToList();
            // The trailing SELECT 1 gives Rows a result table to read. Without it the insert would
            // return no rows.
            Rows("INSERT INTO agenda_followup (agfo_agen_id, agfo_texto, agfo_datahora) VALUES (@a, 'feito', '2026-01-01'); SELECT 1", ("@a", ids[0]));

            // the single appointment of the seed
            var schedule = FindByDay(DateTime.Today.AddDays(2), "Ligar para Sol Nascente");
            // FindByDay reuses the day view that is already open after NewSeries returns.
            TapAppointment(schedule, "Ligar para Sol Nascente");
            S.AnswerActionSheet("Excluir Compromisso");
            // Deleting only marks the row with excluido = 1. The test polls because the delete
            // finishes on the phone's loop.
            S.RunUntil(() => Convert.ToInt64(Value("SELECT excluido FROM agenda WHERE agen_id=2")) == 1);
            S.RunUntil(() => !Shown(schedule).Any(t => t.Contains("Ligar para Sol Nascente")));

            // the whole series, from its second appointment: the first, its parent, goes too, with its follow-up
            Show(schedule, start.AddDays(7), "Revisar estoque");
            TapAppointment(schedule, "Revisar estoque");
            S.AnswerActionSheet("Excluir Compromisso");
            // When the appointment belongs to a series, a second action sheet asks whether to
            // delete that one appointment or every repeat.
            S.RunUntil(() => S.OpenActionSheet != null);
            S.AnswerActionSheet("Todos os compromissos repetidos");
            // Every row of the series must end with excluido = 1, including the first row, which
            // was not the one tapped.
            S.RunUntil(() => Convert.ToInt64(Value("SELECT COUNT(*) FROM agenda WHERE agen_titulo='Revisar estoque' AND excluido=0")) == 0);
            // The follow-up added to the first appointment is also marked as deleted.
            Assert.Equal(1L, Convert.ToInt64(Value("SELECT excluido FROM agenda_followup WHERE agfo_agen_id=@a", ("@a", ids[0]))));
            // No reminder is left for any appointment of the series or for the single appointment
            // with id 2.
            Assert.DoesNotContain(S.Device.Notifications, n => ids.Contains(n.Id) || n.Id == 2);
            S.RunUntil(() => !Shown(schedule).Any(t => t.Contains("Revisar estoque")));
        }

        [Fact]
        public void A_follow_up_added_in_the_detail_shows_in_its_list_and_in_the_customers_timeline()
        {
            SignIn();
            var schedule = OpenDay(DateTime.Today.AddDays(1), "Visitar Loja Primavera");
            TapAppointment(schedule, "Visitar Loja Primavera");
            S.AnswerActionSheet("Detalhar Compromisso");
            var page = S.RunUntilPage<FeedbackAgenda>();
            S.RunUntilIdle(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(10));
            Assert.Equal("Visitar Loja Primavera", page.FindByName<Label>("lblTituloCompromisso").Text);
            S.Type("txtFeedback", "Cliente pediu a tabela nova");
            S.Tap("btnAdicionarFeedback");
            // The test waits until the follow-up list is visible and has at least one item. The
            // list fills only after the follow-up has been stored.
            S.RunUntil(() => page.FindByName<DLToolkit.Forms.Controls.FlowListView>("lstUltimosFeedbacks") is var list && list.IsVisible
                && list.FlowItemsSource?.Cast<object>().Any() == true);
            Assert.Equal("Cliente pediu a tabela nova", Value("SELECT agfo_texto FROM agenda_followup WHERE agfo_agen_id=1"));
            // The follow-up is also written to the timeline, tied to both the appointment and
            // customer 3.
            S.RunUntil(() => Convert.ToInt64(Value("SELECT COUNT(*) FROM timeline WHERE time_agen_id=1 AND time_clie_id=3 AND time_mensagem='Cliente pediu a tabela nova'")) == 1);

            // Concluded in the detail, the appointment is then edited and saved again.
            var status = page.FindByName<DraroVio.UI.SyncFusion.YsSFAutoComplete>("combobox");
            // The item whose description is "Concluído" is taken from the combo's data source and
            // selected on the UI thread, as a pick would be.
            S.Platform.Run(() => status.SelectedItem = status.DataSource.Cast<DraroVio.UI.Form.CampoComboBoxItem>().First(i => i.Descricao == "Concluído"));
            S.Back();
            // Going back is followed by a wait until the stored status reads "Concluído".
            S.RunUntil(() => "Concluído".Equals(Value("SELECT agen_status FROM agenda WHERE agen_id=1")));
            TapAppointment(schedule, "Visitar Loja Primavera");
            S.AnswerActionSheet("Editar Compromisso");
            S.RunUntilPage<AgendaForm>();
            S.RunUntilIdle(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(10));
            S.Type("DESCRIÇÃO", "Tabela entregue");
            S.Tap("Salvar");
            S.RunUntilPage<CompromissosDia>();
            Assert.Equal("Tabela entregue", Value("SELECT agen_texto FROM agenda WHERE agen_id=1"));
            // Saving through the form keeps the status that was set in the detail page.
            Assert.Equal("Concluído", Value("SELECT agen_status FROM agenda WHERE agen_id=1"));
        }

        [Fact]
        public void Saving_syncs_the_appointment_and_the_menus_sync_carries_a_follow_up_to_the_server()
        {
            SignIn();
            // With "Nunca" and 0, NewSeries leaves the count field alone and waits for exactly one
            // row, since Math.Max(0, 1) is 1.
            NewSeries("Visita de cobrança", "Nunca", 0);
            // The appointment counts as synced once the server tenant's database has it. The test
            // waits up to 60 s.
            S.RunUntil(() => Convert.ToInt64(Server.Tenant().Scalar("SELECT COUNT(*) FROM agenda WHERE agen_titulo='Visita de cobrança'")) == 1,
                TimeSpan.FromSeconds(60));

            var schedule = FindByDay(DateTime.Today.AddDays(1), "Visitar Loja Primavera");
            TapAppointment(schedule, "Visitar Loja Primavera");
            S.AnswerActionSheet("Detalhar Compromisso");
            S.RunUntilPage<FeedbackAgenda>();
            S.Type("txtFeedback", "Pedido fechado na visita");
            S.Tap("btnAdicionarFeedback");
            S.RunUntil(() => Rows("SELECT agfo_id FROM agenda_followup WHERE agfo_texto='Pedido fechado na visita'").Count == 1);
            S.Back();
            S.RunUntilPage<CompromissosDia>();
            S.OpenMenu();
            // Only the menu's sync is expected to carry the follow-up to the server, so the test
            // asks for it explicitly.
            S.Tap("Sincronizar");
            S.RunUntil(() => Convert.ToInt64(Server.Tenant().Scalar("SELECT COUNT(*) FROM agenda_followup WHERE agfo_agen_id=1 AND agfo_texto='Pedido fechado na visita'")) == 1,
                TimeSpan.FromSeconds(60));
        }

        [Fact]
        public void The_start_dates_wheel_sets_a_December_date()
        {
            var form = NewFromDayView();
            // The date box has no name to tap by, so it is given a test id first.
            form.CampoDataNormalInicio.txt.AutomationId = "test-inicio";
            S.Tap("test-inicio");        // the first tap shows the wheel
            // The wheel's Pickers are indexed by column in the order year, month, day, which the
            // loop below relies on.
            var wheel = form.CampoDataNormalInicio.Descendants().OfType<Picker>().ToList();
            var year = (DateTime.Today.Year + 1).ToString();
            // Each column is set on the UI thread, and the phone idles after each change. This
            // lets each change's handlers run before the next column is set. The month is given as
            // the wheel lists it, "dez".
            foreach (var (column, value) in new[] { (0, year), (1, "dez"), (2, "18") })
            {
                S.Platform.Run(() => wheel[column].SelectedItem = value);
                S.RunUntilIdle(TimeSpan.FromMilliseconds(200), TimeSpan.FromSeconds(5));
            }
            S.Tap("OK");
            // The text box shows the chosen date in day/month/year order.
            Assert.StartsWith("18/12/" + year, form.CampoDataNormalInicio.txt.Text);
        }

        [Fact]
        public void An_end_before_the_start_is_refused()
        {
            var form = NewFromDayView();
            var start = DateTime.Today.AddDays(3).AddHours(15);
            // The end is one hour before the start.
            Fill(form, "Ao contrário", "", start, start.AddHours(-1), tipo: 2);
            S.Tap("Salvar");
            S.RunUntil(() => S.Device.Toasts.Any(t => t.Contains("A hora final deve ser maior que a hora inicial")));
            // The form stays open after the refusal.
            Assert.Same(form, S.CurrentPage);
            // Nothing is stored under that title.
            Assert.Equal(0L, Convert.ToInt64(Value("SELECT COUNT(*) FROM agenda WHERE agen_titulo='Ao contrário'")));
        }

        /// The phone's database read off the UI thread while the phone's main loop goes on (a sync may be writing).
        System.Collections.Generic.List<System.Data.DataRow> Rows(string sql, params (string, object)[] ps)
        {
            // The query runs on a worker thread while RunUntil keeps the phone's loop going, for
            // up to 60 s. Result is read only after IsCompleted, so it never blocks.
            var read = System.Threading.Tasks.Task.Run(() => Query(sql, ps));
            S.RunUntil(() => read.IsCompleted, TimeSpan.FromSeconds(60));
            return read.Result.Rows.Cast<System.Data.DataRow>().ToList();
        }

        /// <summary>
        /// Value returns the first column of the first row, or null when there are no rows.
        /// </summary>
        object Value(string sql, params (string, object)[] ps) => Rows(sql, ps).Select(r => r[0]).FirstOrDefault();

        // ---- a user's steps on the agenda pages ----
        void Show(SfSchedule schedule, DateTime date, string text)
        {
            // The date is selected again inside each retry, and this repeats until a shown label
            // contains the text.
            S.RunUntil(() => { S.Platform.Run(() => schedule.SelectedDate = date); return Shown(schedule).Any(t => t.Contains(text)); });
        }

        /// The text of a date's cell as the schedule shows it.
        static string DayLabel(SfSchedule schedule, DateTime day) =>
            schedule.Descendants().OfType<Label>().Select(l => l.Text).FirstOrDefault(t =>
                t == day.ToString("d", System.Globalization.CultureInfo.GetCultureInfo("pt-BR")) || t == day.ToString("d"));

        /// What the schedule shows: each visible date and the appointments under it.
        static string[] Shown(SfSchedule schedule) =>
            schedule.Descendants().OfType<Label>().Select(l => l.Text ?? "").ToArray();

        /// Fills the form: the texts typed, the dates and the type as their pickers set them.
        void Fill(AgendaForm form, string titulo, string texto, DateTime inicio, DateTime termino, int tipo)
        {
            S.Type("TÍTULO*", titulo);
            S.Type("DESCRIÇÃO", texto);
            // The dates and the type are set on the UI thread, as their pickers would set them.
            // Only the two texts go through typing.
            S.Platform.Run(() =>
            {
                form.CampoDataNormalInicio.Valor = inicio;
                form.CampoDataNormalTermino.Valor = termino;
                form.CampoTipoCompromisso.Valor = tipo;
            });
        }

        /// Opens the day view from the home Dashboard on a date showing an appointment.
        SfSchedule OpenDay(DateTime date, string text)
        {
            S.Tap("Agenda");
            var schedule = S.RunUntilPage<CompromissosDia>().FindByName<SfSchedule>("schedule2");
            Show(schedule, date, text);
            return schedule;
        }

        /// <summary>
        /// Unlike OpenDay, FindByDay does not navigate. It uses schedule2 on the page that is
        /// already current.
        /// </summary>
        SfSchedule FindByDay(DateTime date, string text)
        {
            var schedule = ((Page)S.CurrentPage).FindByName<SfSchedule>("schedule2");
            Show(schedule, date, text);
            return schedule;
        }

        void TapAppointment(SfSchedule schedule, string text)
        {
            // The first label containing the text is the one tapped. It is given a test id because
            // labels have no name to tap by.
            var label = schedule.Descendants().OfType<Label>().First(l => l.Text?.Contains(text) == true);
            label.AutomationId = "test-appointment";
            S.Tap("test-appointment");
            // The method returns only once the appointment's action sheet is open, so callers can
            // answer it straight away.
            S.RunUntil(() => S.OpenActionSheet != null);
        }

        /// A new appointment from the day view's "+", three days ahead at 09:00, repeating as given; returns its start.
        DateTime NewSeries(string titulo, string repete, int vezes)
        {
            S.Tap("Agenda");
            S.RunUntilPage<CompromissosDia>();
            S.Tap("btnNovo");
            var form = S.RunUntilPage<AgendaForm>();
            S.RunUntilIdle(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(10));
            // The start is three days from today at 09:00, and the end passed to Fill is one hour
            // later.
            var start = DateTime.Today.AddDays(3).AddHours(9);
            // The description is the title followed by ": conferir as grades". The series test
            // checks its reminders against that prefix.
            Fill(form, titulo, titulo + ": conferir as grades", start, start.AddHours(1), tipo: 2);
            // on the phone's UI thread, as a pick is: the field's async handlers then run on its main loop
            S.Platform.Run(() =>
            {
                form.CampoRepete.Valor = repete;
                // A count of 0 leaves the repeat-count field untouched.
                if (vezes > 0)
                    form.CampoQtdeRepete.Valor = vezes.ToString();
            });
            S.Tap("Salvar");
            S.RunUntilPage<CompromissosDia>();
            // The test waits for as many rows as the count, or one row when the count is 0. For
            // example, 4 gives 4 rows and 0 gives 1 row.
            S.RunUntil(() => Convert.ToInt64(Value("SELECT COUNT(*) FROM agenda WHERE agen_titulo=@t", ("@t", titulo))) == Math.Max(vezes, 1));
            return start;
        }

        void PickCustomer(AgendaForm form, string name)
        {
            form.CampoCliente.txt.AutomationId = "test-cliente";
            S.Tap("test-cliente");
            // The customer field opens a grid page to pick from.
            S.RunUntilPage<DraroVio.UI.GridPage>();
            // S.Tap throws InvalidOperationException while the name is not yet on the grid, so the
            // tap is retried until it succeeds.
            S.RunUntil(() => { try { S.Tap(name); return true; } catch (InvalidOperationException) { return false; } });
            S.RunUntilPage<AgendaForm>();
        }
    }
}
