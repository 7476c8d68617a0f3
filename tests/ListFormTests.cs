// The list and form framework on customers, contacts and categories,
// on the phone stand-in against the server stand-in. The grids and forms are the seed's rows in
// mobile.grade/grade_coluna and mobile.form/form_grupo/form_campo.
using System;
using System.Linq;
using DraroVio.UI;
using DraroVio.UI.Form;
using IxlaVo.Modulo;
using Xamarin.Forms;
using Xunit;

namespace IxlaVo.Tests
{
    /// <summary>
    /// Drives the app through S by tapping, typing and waiting, checking the screen and then the
    /// data: Scalar reads the phone's database and Server.Tenant() the server's. cola_id 2 is the
    /// signed-in user, as the ys_cola_id checks on saved customers show.
    /// </summary>
    public class ListFormTests : AppTest
    {
        public ListFormTests()
        {
            // A new app process starts with no cached seller answer or permissions (the tests share one process).
            IxlaVo.Classes.Vendedor.EuSouVendedor = null;
            DraroVio.AccessControl.User.ClearCache();
        }

        public override void Dispose()
        {
            base.Dispose();
            // and ends with them: the next test's app must not take this one's seller for its own.
            IxlaVo.Classes.Vendedor.EuSouVendedor = null;
            DraroVio.AccessControl.User.ClearCache();
        }

        // ---- the list framework on the customers' list ----

        [Fact]
        public void Customers_list_loads_the_grid_rows_and_creates_the_users_layout_rows_on_first_open()
        {
            // Before the list is opened, grid 77's columns have no layout rows at all, so any rows
            // found later come from the first open.
            SignIn();
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM grade_layout_mobile WHERE glmo_grco_id IN (SELECT grco_id FROM mobile.grade_coluna WHERE grco_grad_id=77)"));
            var grid = OpenList<Clientes>("Clientes");
            // The names come back in ascending order, the grid's default sort on the name.
            Assert.Equal(new[] { "Ana Souza", "Loja Primavera", "Mercado Sol Nascente" }, Shown(grid));
            // The page title carries the number of rows loaded.
            Assert.Equal("Clientes (3)", grid.TituloPagina.Text);
            // After the first open, user 2 has eight active layout rows on grid 77's columns.
            Assert.Equal(8L, Scalar("SELECT COUNT(*) FROM grade_layout_mobile WHERE glmo_cola_id=2 AND glmo_ativo AND glmo_grco_id IN (SELECT grco_id FROM mobile.grade_coluna WHERE grco_grad_id=77)"));
        }

        [Fact]
        public void Search_shows_only_the_customers_matching_the_text()
        {
            SignIn();
            var grid = OpenList<Clientes>("Clientes");
            // The search box only appears after Buscar is tapped.
            S.Tap("Buscar");
            // A lowercase fragment still finds "Loja Primavera", so the search ignores case;
            // RunUntil waits because the list reloads after the typing.
            S.Type("txtSearch", "primav");
            S.RunUntil(() => Shown(grid).Length == 1);
            Assert.Equal(new[] { "Loja Primavera" }, Shown(grid));
            // "londrina" appears in no shown name, yet it finds a customer, so the search also
            // reads fields beyond cont_nome_mostrar.
            S.Type("txtSearch", "londrina");
            S.RunUntil(() => Shown(grid).SequenceEqual(new[] { "Mercado Sol Nascente" }));
        }

        [Fact]
        public void Filter_and_sort_from_more_actions_narrow_and_order_the_customers()
        {
            SignIn();
            var grid = OpenList<Clientes>("Clientes");
            S.Tap("Mais Ações");
            S.AnswerActionSheet("Filtros e Ordenação");
            S.RunUntilPage<GridFilterPage>();
            S.Tap("BtnOrdem");          // the first sortable column, the name: from ascending (the grid's default) to descending
            S.Tap("btnAdd");
            S.RunUntilPage<DraroVio.UI.GridViewFilters.GridViewFiltroEscolher>();
            // Curitiba-PR is a value offered for the filter; choosing it returns to the filter
            // page.
            S.Tap("Curitiba-PR");
            S.Tap("btnAplicar");
            S.RunUntilPage<GridFilterPage>();
            // Only this second Aplicar, on the filter page, applies both the filter and the sort
            // to the grid.
            S.Tap("btnAplicar");
            // Mercado Sol Nascente is filtered out, and the Curitiba pair comes back in descending
            // name order.
            S.RunUntil(() => Shown(grid).SequenceEqual(new[] { "Loja Primavera", "Ana Souza" }));
        }

        [Fact]
        public void Display_mode_is_changed_and_kept_for_the_user()
        {
            SignIn();
            var grid = OpenList<Clientes>("Clientes");
            S.Tap("Mais Ações");
            S.AnswerActionSheet("Tipo de Exibição");
            // Choosing the mode opens a second action sheet, and the test waits for it before
            // answering.
            S.RunUntil(() => S.OpenActionSheet != null);
            S.AnswerActionSheet("Lado a Lado");
            // The test waits on the stored column instead of the screen, because the next check
            // reopens the list and needs the value saved.
            S.RunUntil(() => "Lado a Lado".Equals(Scalar("SELECT cola_tipo_visualizacao_grade FROM colaborador WHERE cola_id=2")));
            Assert.Equal(GridPageModoExibicao.ColunaLadoALado, grid.ModoExibicao);
            S.Back();
            // A fresh list page reads the saved mode rather than a default.
            var again = OpenList<Clientes>("Clientes");
            Assert.Equal(GridPageModoExibicao.ColunaLadoALado, again.ModoExibicao);
        }

        [Fact]
        public void Personalising_the_list_hides_a_column_for_the_user()
        {
            SignIn();
            var grid = OpenList<Clientes>("Clientes");
            S.Tap("Mais Ações");
            S.AnswerActionSheet("Personalizar Visualização");
            S.RunUntilPage<PersonalizarGrid>();
            // The switches are built after the page opens, so Toggle would find no row without
            // this wait.
            S.RunUntil(() => S.All<Switch>().Any());
            Toggle("Telefone", false);
            // The Telefone switch clears glmo_ativo on user 2's layout row for column 7704.
            S.RunUntil(() => Convert.ToInt32(Scalar("SELECT glmo_ativo FROM grade_layout_mobile WHERE glmo_grco_id=7704 AND glmo_cola_id=2")) == 0);
            S.Back();
            // Back on the list, cont_telefone is gone from the grid's columns while all three rows
            // still show: hiding a column removes no records.
            S.RunUntil(() => grid.TabelaColunas.Rows.Cast<System.Data.DataRow>().All(c => c["grco_campo"].ToString() != "cont_telefone") && Shown(grid).Length == 3);
        }

        [Fact]
        public void Pull_to_refresh_reloads_the_list()
        {
            SignIn();
            var grid = OpenList<Clientes>("Clientes");
            // The row goes straight into the phone's SQLite, without the UI, so only a reload can
            // make it appear.
            using (var data = new DraroVio.Dados.SQLite.Data { Sql = "INSERT INTO conta (cont_tipo, cont_nome_fantasia, ys_cola_id) VALUES ('CLIENTE', 'Bazar Estrela', 2)" })
                data.ExecuteQuery().Wait();
            // IsRefreshing is set on the UI thread, as a pull gesture would set it.
            S.Platform.Run(() => grid.Lista.IsRefreshing = true);
            S.RunUntil(() => Shown(grid).Contains("Bazar Estrela"));
        }

        // ---- select several and delete, with the restricted-permission check ----

        [Fact]
        public void Selected_customers_are_deleted()
        {
            SignIn();
            var grid = OpenList<Clientes>("Clientes");
            SelectAndDelete(grid, "Ana Souza", "Mercado Sol Nascente");
            S.RunUntil(() => Shown(grid).SequenceEqual(new[] { "Loja Primavera" }));
            // Deleting only marks the rows: cont_id 4 and 5 stay in conta with excluido=1.
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM conta WHERE cont_id IN (4, 5) AND excluido=1"));
        }

        /// "Selecionar Clientes" from Mais Ações, the rows ticked, Excluir and its confirmation.
        void SelectAndDelete(Clientes grid, params string[] names)
        {
            S.Tap("Mais Ações");
            S.AnswerActionSheet("Selecionar Clientes");
            // Rows can be ticked only once grid.selecting is true; tapping earlier would open a
            // row instead.
            S.RunUntil(() => grid.selecting);
            Select(grid, names);
            S.Tap("btnExcluir");
            S.RunUntil(() => S.OpenAlert != null);
            // Answering true confirms the deletion.
            S.AnswerAlert(true);
        }

        [Fact]
        public void A_restricted_user_cannot_delete_another_users_customer()
        {
            // The test restricts user 2's permission row for module 26 and action 5 before signing
            // in, so the app starts with it.
            Server.Tenant().Execute("UPDATE permissao SET perm_restrito=1 WHERE perm_cola_id=2 AND perm_modu_id=26 AND perm_acao_id=5");
            // Customer 4, Mercado Sol Nascente, now belongs to user 9 and not to the signed-in
            // user.
            Server.Tenant().Execute("UPDATE conta SET ys_cola_id=9 WHERE cont_id=4");
            SignIn();
            var grid = OpenList<Clientes>("Clientes");
            SelectAndDelete(grid, "Ana Souza", "Mercado Sol Nascente");
            S.RunUntil(() => (S.OpenAlert?.Title + S.OpenAlert?.Message).Contains("falta de permissão"));
            S.AnswerAlert(true);
            // The check is made per record: Ana Souza, owned by user 2, is still deleted while
            // Mercado Sol Nascente stays.
            S.RunUntil(() => Shown(grid).SequenceEqual(new[] { "Loja Primavera", "Mercado Sol Nascente" }));
            // The refused record keeps excluido=0 in the phone's database.
            Assert.Equal(0L, Scalar("SELECT excluido FROM conta WHERE cont_id=4"));
            Assert.Equal(1L, Scalar("SELECT excluido FROM conta WHERE cont_id=5"));
        }

        // ---- customers ----

        [Fact]
        public void A_seller_sees_only_the_customers_assigned_to_him()
        {
            // As a PREPOSTO, user 2 sees only linked customers; dropping customer 4's link hides
            // Mercado Sol Nascente.
            Server.Tenant().Execute("UPDATE colaborador SET cola_tipo='PREPOSTO' WHERE cola_id=2");
            Server.Tenant().Execute("DELETE FROM cliente_x_preposto WHERE cxpr_cont_id=4");
            SignIn();
            var grid = OpenList<Clientes>("Clientes");
            Assert.Equal(new[] { "Ana Souza", "Loja Primavera" }, Shown(grid));
        }

        [Fact]
        public void A_seller_with_regions_sees_only_the_customers_of_his_regions()
        {
            Server.Tenant().Execute("UPDATE colaborador SET cola_tipo='PREPOSTO' WHERE cola_id=2");
            // With every customer link removed, only the zone row added next decides what the
            // seller sees.
            Server.Tenant().Execute("DELETE FROM cliente_x_preposto");
            Server.Tenant().Execute("INSERT INTO preposto_x_zona (pxzo_cola_id, pxzo_zona_id, ys_cola_id) VALUES (2, 2, 2)");
            SignIn();
            var grid = OpenList<Clientes>("Clientes");
            // Only Mercado Sol Nascente is shown, so it is the customer that zone 2 covers.
            Assert.Equal(new[] { "Mercado Sol Nascente" }, Shown(grid));
        }

        [Fact]
        public void A_new_customer_is_saved_from_the_form_updated_and_deleted()
        {
            SignIn();
            var grid = OpenList<Clientes>("Clientes");
            S.Tap("btnNovo");
            var form = S.RunUntilPage<ClienteForm>();
            // The person type is picked through the combo box helper, since it is a list and not a
            // text field.
            Pick(form.BuscaCampo("cont_pessoa"), "Pessoa Jurídica");
            S.Type("Código", "C9");
            S.Type("Nome Fantasia*", "Armarinho Central");
            S.Type("Razão Social", "Armarinho Central Ltda");
            S.Type("CNPJ/CPF", "11.444.777/0001-61");
            S.Type("E-mail", "compras@armarinho.example");
            S.Type("UF", "PR");
            S.Tap("Salvar");
            S.RunUntilPage<Clientes>();
            S.RunUntil(() => Shown(grid).Contains("Armarinho Central"));
            // A customer saved from this form is stored as CLIENTE, PJ and with cont_origem
            // 'Vitrine APP'.
            var id = Convert.ToInt64(Scalar("SELECT cont_id FROM conta WHERE cont_codigo='C9' AND cont_tipo='CLIENTE' AND cont_pessoa='PJ' AND cont_origem='Vitrine APP'"));
            // The new customer is owned by the signed-in user 2.
            Assert.Equal(2L, Scalar("SELECT ys_cola_id FROM conta WHERE cont_id=@id", ("@id", id)));

            // Tapping a row opens an action sheet, not the form.
            S.Tap("Armarinho Central");
            S.RunUntil(() => S.OpenActionSheet != null);
            S.AnswerActionSheet("Editar");
            form = S.RunUntilPage<ClienteForm>();
            // The edit form opens filled with the saved value.
            Assert.Equal("Armarinho Central", form.BuscaCampo("cont_nome_fantasia").Valor);
            S.Type("Telefone", "(41) 3111-2222");
            S.Type("Nome Fantasia*", "Armarinho Central II");
            S.Tap("Salvar");
            S.RunUntilPage<Clientes>();
            S.RunUntil(() => Shown(grid).Contains("Armarinho Central II"));
            Assert.Equal("Armarinho Central II", Scalar("SELECT cont_nome_fantasia FROM conta WHERE cont_id=@id", ("@id", id)));
            // Saving the edit updates the same row: code C9 still appears only once.
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM conta WHERE cont_codigo='C9'"));

            S.Tap("Armarinho Central II");
            S.RunUntil(() => S.OpenActionSheet != null);
            S.AnswerActionSheet("Excluir");
            S.RunUntil(() => S.OpenAlert != null);
            S.AnswerAlert(true);
            S.RunUntil(() => !Shown(grid).Contains("Armarinho Central II"));
            // Deleting from the row's action sheet also only marks the record.
            Assert.Equal(1L, Scalar("SELECT excluido FROM conta WHERE cont_id=@id", ("@id", id)));
        }

        [Fact]
        public void The_form_refuses_a_missing_required_field_a_bad_email_cnpj_and_a_value_off_its_pattern()
        {
            SignIn();
            OpenList<Clientes>("Clientes");
            S.Tap("btnNovo");
            var form = S.RunUntilPage<ClienteForm>();
            Pick(form.BuscaCampo("cont_pessoa"), "Pessoa Jurídica");
            // Each value breaks one rule: no Nome Fantasia, an e-mail without "@", a CNPJ whose
            // check digits fail (…-61 passes in the test above) and a UF longer than its pattern
            // allows.
            S.Type("E-mail", "compras-armarinho");
            S.Type("CNPJ/CPF", "11.444.777/0001-00");
            S.Type("UF", "Paraná");
            S.Tap("Salvar");
            S.RunUntil(() => S.OpenAlert != null);
            // The list of refused fields may arrive as the alert's message or as its title.
            var message = S.OpenAlert.Message ?? S.OpenAlert.Title;
            foreach (var field in new[] { "NOME FANTASIA", "CNPJ/CPF", "E-MAIL", "UF" })
                Assert.Contains(field, message);
            S.AnswerAlert(true);
            // After the alert the form stays open, and nothing reaches conta.
            Assert.Same(form, S.CurrentPage);
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM conta WHERE cont_email='compras-armarinho'"));
        }

        [Fact]
        public void A_second_customer_with_the_same_code_or_cnpj_is_refused()
        {
            SignIn();
            OpenList<Clientes>("Clientes");
            S.Tap("btnNovo");
            var form = S.RunUntilPage<ClienteForm>();
            Pick(form.BuscaCampo("cont_pessoa"), "Pessoa Jurídica");
            S.Type("Nome Fantasia*", "Primavera Filial");
            // This CNPJ already belongs to Loja Primavera, and the alert names that customer.
            S.Type("CNPJ/CPF", "33.444.555/0001-81");
            S.Tap("Salvar");
            S.RunUntil(() => S.OpenAlert != null);
            Assert.Contains("Loja Primavera", S.OpenAlert.Message ?? S.OpenAlert.Title);
            S.AnswerAlert(true);
            // A fresh CNPJ clears the first refusal, but code C1 is already taken, so the second
            // save fails on the code.
            S.Type("CNPJ/CPF", "55.666.777/0001-81");
            S.Type("Código", "C1");
            S.Tap("Salvar");
            S.RunUntil(() => S.OpenAlert != null);
            Assert.Contains("mesmo código", S.OpenAlert.Message ?? S.OpenAlert.Title);
            S.AnswerAlert(true);
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM conta WHERE cont_nome_fantasia='Primavera Filial'"));
        }

        [Fact]
        public void Personalising_the_form_hides_a_field_for_the_user()
        {
            SignIn();
            OpenList<Clientes>("Clientes");
            S.Tap("btnNovo");
            var form = S.RunUntilPage<ClienteForm>();
            S.Tap("Personalizar");
            S.RunUntilPage<PersonalizarForm>();
            S.RunUntil(() => S.All<Switch>().Any());
            Toggle("Telefone", false);
            // The Telefone switch clears flmo_active on user 2's form layout row 1207.
            S.RunUntil(() => Convert.ToInt32(Scalar("SELECT flmo_ativo FROM form_layout_mobile WHERE flmo_foca_id=1207 AND flmo_cola_id=2")) == 0);
            S.Back();
            S.RunUntilPage<ClienteForm>();
            // The open form hides the field once the user returns from Personalizar.
            S.RunUntil(() => !form.BuscaCampo("cont_telefone").IsVisible);
        }

        // ---- contacts, with a record picked in a CampoEscolha field ----

        [Fact]
        public void Contacts_are_listed_added_with_a_picked_customer_edited_and_deleted()
        {
            SignIn();
            var grid = OpenList<Contato>("Contatos");
            // The contacts grid shows cola_nome, not cont_nome_mostrar.
            Assert.Equal(new[] { "Carla Primavera" }, Shown(grid, "cola_nome"));

            S.Tap("btnNovo");
            var form = S.RunUntilPage<ContatoForm>();
            S.Type("Nome*", "Rui Sol");
            S.Tap("Cliente");
            var picker = S.RunUntilPage<GridPage>();
            // The Cliente field opens a picker list with the three customers.
            S.RunUntil(() => Shown(picker).Length == 3);
            S.Tap("Mercado Sol Nascente");
            S.RunUntilPage<ContatoForm>();
            // The field keeps the picked customer's id, 4, while showing its name.
            Assert.Equal("4", form.BuscaCampo("cola_cont_id").Valor.ToString());
            S.Type("Aniversário", "05/07");
            S.Tap("Salvar");
            S.RunUntilPage<Contato>();
            S.RunUntil(() => Shown(grid, "cola_nome").Contains("Rui Sol"));
            // The saved contact gets a cola_senha of 24 characters that is not 'sv123', and keeps
            // the birthday as typed.
            var id = Scalar("SELECT cola_id FROM colaborador WHERE cola_nome='Rui Sol' AND cola_cont_id=4 AND cola_tipo='CONTATO' AND cola_senha<>'sv123' AND LENGTH(cola_senha)=24 AND cola_data_aniversario='05/07'");
            Assert.NotNull(id);

            S.Tap("Rui Sol");
            S.RunUntil(() => S.OpenActionSheet != null);
            S.AnswerActionSheet("Editar");
            S.RunUntilPage<ContatoForm>();
            S.Type("E-mail", "rui@solnascente.example");
            S.Tap("Salvar");
            S.RunUntilPage<Contato>();
            // The contact form's E-mail field is saved to cola_email2.
            S.RunUntil(() => "rui@solnascente.example".Equals(Scalar("SELECT cola_email2 FROM colaborador WHERE cola_id=@id", ("@id", id))));

            // The test waits for the row to be back in the list before tapping it.
            S.RunUntil(() => Shown(grid, "cola_nome").Contains("Rui Sol"));
            S.Tap("Rui Sol");
            S.RunUntil(() => S.OpenActionSheet != null);
            S.AnswerActionSheet("Excluir");
            S.RunUntil(() => S.OpenAlert != null);
            S.AnswerAlert(true);
            S.RunUntil(() => !Shown(grid, "cola_nome").Contains("Rui Sol"));
            Assert.Equal(1L, Scalar("SELECT excluido FROM colaborador WHERE cola_id=@id", ("@id", id)));
        }

        // ---- a new customer, Pessoa Física or Jurídica, from the customer picker, with the CEP lookup ----

        [Fact]
        public void A_person_customer_is_made_from_the_customer_picker_with_its_address_from_the_CEP_and_synced_with_its_contact()
        {
            SignIn();
            var picker = OpenCustomerPicker();
            S.Tap("Pessoa Física");
            var form = S.RunUntilPage<ClientePfForm>();
            // leave: true moves focus off the field; the CEP lookup starts once the field is left.
            S.Type("CEP", "99999999", leave: true);
            // A CEP that is not found only shows a toast, and the address fields stay DBNull.
            S.RunUntil(() => S.Device.Toasts.Contains("Dados para o cep 99999-999 não encontrados."));
            Assert.Equal(DBNull.Value, form.BuscaCampo("cont_endereco").Valor);
            Assert.Equal(DBNull.Value, form.BuscaCampo("cont_cida_id").Valor);

            S.Type("CEP", "80420000", leave: true);
            // The city field shows the city's name in txt while its value holds the city id.
            S.RunUntil(() => ((CampoEscolha)form.BuscaCampo("cont_cida_id")).txt.Text == "Curitiba");
            Assert.Equal("Rua Comendador Araújo", form.BuscaCampo("cont_endereco").Valor);
            Assert.Equal("Batel", form.BuscaCampo("cont_bairro").Valor);
            S.Type("Nome*", "Bruno Lima");
            // The CPF is typed without punctuation and stored as 529.982.247-25; the CEP is stored
            // as 80420-000 in the same way.
            S.Type("CPF", "52998224725", leave: true);
            S.Type("E-mail", "bruno@mail.example");
            S.Type("Telefone", "(41) 99777-1234");
            S.Type("Número", "310");
            S.Tap("Salvar");
            S.RunUntilPage<GridPage>();
            S.RunUntil(() => Shown(picker).Contains("Bruno Lima"));
            // The name fills both cont_nome_fantasia and cont_razao_social, and this form saves
            // cont_origem as 'APP'.
            var id = Scalar("SELECT cont_id FROM conta WHERE cont_nome_fantasia='Bruno Lima' AND cont_razao_social='Bruno Lima' AND cont_tipo='CLIENTE'"
                + " AND cont_pessoa='PF' AND cont_origem='APP' AND cont_status='Ativo' AND cont_cnpj_cpf='529.982.247-25' AND cont_cep='80420-000'"
                + " AND cont_endereco='Rua Comendador Araújo' AND cont_numero='310' AND cont_bairro='Batel' AND cont_cida_id=1 AND cont_cidade='Curitiba' AND cont_uf='PR'");
            Assert.NotNull(id);
            // Saving the customer also creates one CONTATO row with the same name, the e-mail, the
            // phone and cola_comprador=1.
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM colaborador WHERE cola_cont_id=@id AND cola_nome='Bruno Lima' AND cola_tipo='CONTATO'"
                + " AND cola_email2='bruno@mail.example' AND cola_telefone='(41) 99777-1234' AND cola_comprador=1 AND cola_senha<>'sv123'", ("@id", id)));

            S.OpenMenu();
            S.Tap("btnSincronizar");
            var db = Server.Tenant();
            // Sync runs in the background, so the server is polled for up to 60 seconds until the
            // customer arrives there.
            S.RunUntil(() => db.Scalar("SELECT cont_id FROM conta WHERE cont_cnpj_cpf='529.982.247-25' AND cont_pessoa='PF'") != null, TimeSpan.FromSeconds(60));
            Assert.Equal("Bruno Lima", db.Scalar("SELECT cola_nome FROM colaborador JOIN conta ON (cont_id = cola_cont_id) WHERE cont_cnpj_cpf='529.982.247-25'"));
        }

        [Fact]
        public void A_company_customer_is_made_from_the_customer_picker_with_its_address_from_the_CEP()
        {
            SignIn();
            var picker = OpenCustomerPicker();
            S.Tap("Pessoa Jurídica");
            var form = S.RunUntilPage<ClientePjForm>();
            S.Type("CEP", "01310100", leave: true);
            S.RunUntil(() => ((CampoEscolha)form.BuscaCampo("cont_cida_id")).txt.Text == "São Paulo");
            S.Type("Nome Fantasia*", "Papelaria Paulista");
            S.Type("Razão Social", "Paulista Papéis Ltda");
            // The CNPJ is typed without punctuation and stored as 11.444.777/0001-61.
            S.Type("CNPJ", "11444777000161", leave: true);
            S.Tap("Salvar");
            S.RunUntilPage<GridPage>();
            S.RunUntil(() => Shown(picker).Contains("Papelaria Paulista"));
            Assert.NotNull(Scalar("SELECT cont_id FROM conta WHERE cont_nome_fantasia='Papelaria Paulista' AND cont_razao_social='Paulista Papéis Ltda'"
                + " AND cont_tipo='CLIENTE' AND cont_pessoa='PJ' AND cont_origem='APP' AND cont_status='Ativo' AND cont_cnpj_cpf='11.444.777/0001-61'"
                + " AND cont_cep='01310-100' AND cont_endereco='Avenida Paulista' AND cont_bairro='Bela Vista' AND cont_cida_id=3 AND cont_cidade='São Paulo' AND cont_uf='SP' AND ys_cola_id=2"));
        }

        /// Contatos, "+" and the new contact's Cliente field: the customer picker (grid 31).
        GridPage OpenCustomerPicker()
        {
            OpenList<Contato>("Contatos");
            S.Tap("btnNovo");
            S.RunUntilPage<ContatoForm>();
            S.Tap("Cliente");
            var picker = S.RunUntilPage<GridPage>();
            // The picker counts as loaded once it shows the three seeded customers.
            S.RunUntil(() => Shown(picker).Length == 3);
            return picker;
        }

        // ---- categories; then a sync carries the new and changed records to the server ----

        [Fact]
        public void Categories_are_added_and_edited_and_a_sync_carries_them_to_the_server_renumbered()
        {
            // The row is written on the server before sign-in, so the phone already has Malhas
            // when the list opens.
            Server.Tenant().Execute("INSERT INTO produto_categoria (prca_id, prca_nome, ys_cola_id) VALUES (50, 'Malhas', 2)");
            SignIn();
            var grid = OpenList<Categorias>("Categorias");
            Assert.Equal(new[] { "Calçados", "Malhas", "Tecidos" }, Shown(grid, "prca_nome"));
            // A record made on the server after this phone's sync: the phone's next new record takes its id.
            Server.Tenant().Execute("INSERT INTO produto_categoria (prca_id, prca_nome, ys_cola_id) VALUES (51, 'Linhas', 2)");

            S.Tap("btnNovo");
            S.RunUntilPage<CategoriasForm>();
            S.Type("Nome*", "Aviamentos");
            S.Tap("Salvar");
            S.RunUntilPage<Categorias>();
            S.RunUntil(() => Shown(grid, "prca_nome").Contains("Aviamentos"));
            // The phone gives its new record id 51, the same id the server has just given Linhas.
            Assert.Equal(51L, Scalar("SELECT prca_id FROM produto_categoria WHERE prca_nome='Aviamentos'"));

            S.Tap("Tecidos");
            S.RunUntil(() => S.OpenActionSheet != null);
            S.AnswerActionSheet("Editar");
            var form = S.RunUntilPage<CategoriasForm>();
            Assert.Equal("Tecidos", form.BuscaCampo("prca_nome").Valor);
            S.Type("Nome*", "Tecidos planos");
            S.Tap("Salvar");
            S.RunUntilPage<Categorias>();
            S.RunUntil(() => Shown(grid, "prca_nome").Contains("Tecidos planos"));

            S.OpenMenu();
            S.Tap("btnSincronizar");
            var db = Server.Tenant();
            // The sync may take up to 60 seconds to bring Aviamentos to the server.
            S.RunUntil(() => db.Scalar("SELECT prca_id FROM produto_categoria WHERE prca_nome='Aviamentos'") != null, TimeSpan.FromSeconds(60));
            var serverId = Convert.ToInt64(db.Scalar("SELECT prca_id FROM produto_categoria WHERE prca_nome='Aviamentos'"));
            // On the server Aviamentos gets another id, Linhas keeps 51, and the edit to category
            // 1 arrives as an update.
            Assert.NotEqual(51L, serverId);
            Assert.Equal("Linhas", db.Scalar("SELECT prca_nome FROM produto_categoria WHERE prca_id=51"));
            Assert.Equal("Tecidos planos", db.Scalar("SELECT prca_nome FROM produto_categoria WHERE prca_id=1"));
            // The phone then takes on the server's id for Aviamentos.
            S.RunUntil(() => serverId.Equals(Scalar("SELECT prca_id FROM produto_categoria WHERE prca_nome='Aviamentos'")), TimeSpan.FromSeconds(30));
        }

        // ---- helpers: what the user sees and does ----

        T OpenList<T>(string entry) where T : GridPage
        {
            var grid = OpenMenu<T>(entry);
            // A list counts as open once its collection has rows; a list with none would make this
            // wait time out.
            S.RunUntil(() => grid.Source?.Colecao?.Count > 0);
            return grid;
        }

        /// <summary>
        /// Shown gives an empty array while the list is hidden or not yet loaded, so RunUntil
        /// conditions can call it at any moment.
        /// </summary>
        static string[] Shown(GridPage grid, string field = "cont_nome_mostrar") =>
            grid.Lista.IsVisible && grid.Source?.Colecao != null ? grid.Source.Colecao.Select(r => r[field].ToString()).ToArray() : new string[0];

        /// Taps rows of a list in selection mode, each tap marking its row.
        void Select(GridPage grid, params string[] rows)
        {
            foreach (var row in rows)
            {
                S.Tap(row);
                // Each tap is awaited until that row's selecionado reads "true", so the next tap
                // does not race the one before it.
                S.RunUntil(() => grid.DataSource.Any(r => r["cont_nome_mostrar"].ToString() == row && r["selecionado"].ToString() == "true"));
            }
        }

        /// Picks the item reading text in a combo box field, as the user does in its list.
        void Pick(FormCampo field, string text)
        {
            var picker = field.Descendants().OfType<Picker>().First();
            S.Device.Record($"pick: {text}");
            S.Platform.Run(() =>
            {
                var items = picker.ItemsSource.Cast<object>().ToList();
                // The item is chosen on the UI thread; a text that matches no item gives index -1,
                // which selects nothing.
                picker.SelectedIndex = items.FindIndex(i => (i as CampoComboBoxItem)?.Descricao == text);
            });
            S.Step();
        }

        /// Turns the switch beside the label on the front page on or off.
        void Toggle(string label, bool on)
        {
            // The label is matched after trimming and ignoring case; its parent is taken as the
            // row that holds the switch, and First throws if no label matches.
            var row = S.All<Label>().First(l => string.Equals(l.Text?.Trim(), label, StringComparison.OrdinalIgnoreCase)).Parent;
            var sw = row.Descendants().OfType<Switch>().First();
            S.Device.Record($"toggle: {label}");
            S.Platform.Run(() => sw.IsToggled = on);
            S.Step();
        }
    }
}
