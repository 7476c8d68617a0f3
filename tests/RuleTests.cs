// Rules of 004 (DraroVio) and 003 (IxlaVo) that the jobs rest on and that need no page.
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BrinoDor.RegrasNegocio;
using DraroVio;
using IxlaVo.Classes;
using IxlaVo.Modulo.Controles;
using Xunit;

namespace IxlaVo.Tests
{
    /// <summary>
    /// Document number checks that need neither a page nor a server.
    /// </summary>
    public class DocumentRuleTests
    {
        [Fact]
        public void CPF_and_CNPJ_check_digits_and_lengths()
        {
            // A valid CPF, one with a wrong check digit, one a digit short and one with all digits
            // alike; then a valid CNPJ, a wrong check digit and a short one.
            Assert.True(Utilities.ValidarCPF("529.982.247-25"));
            Assert.False(Utilities.ValidarCPF("529.982.247-24"));
            Assert.False(Utilities.ValidarCPF("529.982.247-2"));
            Assert.False(Utilities.ValidarCPF("111.111.111-11"));
            Assert.True(Utilities.ValidarCNPJ("11.222.333/0001-81"));
            Assert.False(Utilities.ValidarCNPJ("11.222.333/0001-80"));
            Assert.False(Utilities.ValidarCNPJ("11.222.333/0001-8"));
        }
    }

    public class SessionRuleTests : SignedInPhone
    {
        /// <summary>
        /// Sets the culture to pt-BR, so the currency text in the cart test and the dd/MM dates in
        /// the visit test follow that culture.
        /// </summary>
        public SessionRuleTests() => CultureInfo.CurrentCulture = CultureInfo.CreateSpecificCulture("pt-BR");

        [Fact]
        public async Task BusinessRule_Get_hands_the_signed_in_session_to_the_rule()
        {
            await SignInAndFullSync();
            await PhoneExec("DELETE FROM conta WHERE cont_nome_fantasia='Indústria Padrão (Vitrine)'");

            // After the showcase account is deleted, getting R29001 creates it again and returns
            // the new id, owned by seller 2; a second call returns the same id instead of adding
            // another row.
            var id = BusinessRule.Get(new R29001());

            var row = (await Phone("SELECT cont_id, ys_cola_id, cont_tipo FROM conta WHERE cont_nome_fantasia='Indústria Padrão (Vitrine)'")).Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal(Convert.ToInt32(row["cont_id"]), id);
            Assert.Equal(2, Convert.ToInt32(row["ys_cola_id"]));
            Assert.Equal(id, BusinessRule.Get(new R29001()));
        }

        [Fact]
        public async Task Commission_base_follows_the_orders_calculation_type_and_an_unknown_type_gives_none()
        {
            await SignInAndFullSync();
            await PhoneExec("UPDATE pedido SET pedi_base_calculo_comissao='2' WHERE pedi_id=1");     // Bruto
            // Type '2' gives the gross sum 100 x 18,90 + 40 x 42,50 = 1890 + 1700 = 3590.
            Assert.Equal(100 * 18.90m + 40 * 42.50m, BusinessRule.Get(new R128002(), 1));
            await PhoneExec("UPDATE pedido SET pedi_base_calculo_comissao='10' WHERE pedi_id=1");
            Assert.Null(BusinessRule.Get(new R128002(), 1));
        }

        /// <summary>
        /// Fills the query's placeholder with an empty string and runs it for seller 2 and customer
        /// 1, returning the first column of each row.
        /// </summary>
        static async Task<string[]> SellerCustomers()
        {
            var sql = await Vendedor.ObterSqlClientesDoVendedor("cont_nome_fantasia", "cont_nome_fantasia ASC");
            var table = await Phone(string.Format(sql, ""), ("@cola_id", 2), ("@clie_id", 1));
            return table.Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()).ToArray();
        }

        [Fact]
        public async Task A_seller_sees_his_assigned_customers_or_else_those_of_his_regions()
        {
            await SignInAndFullSync();
            // With no customer assigned to seller 2, only the customer in region 10, which the
            // seller covers, is returned.
            await PhoneExec("DELETE FROM cliente_x_preposto WHERE cxpr_cola_id=2");
            await PhoneExec("UPDATE conta SET cont_zona_id=NULL");
            await PhoneExec("UPDATE conta SET cont_zona_id=10 WHERE cont_nome_fantasia='Mercado Sol Nascente'");
            await PhoneExec("INSERT INTO preposto_x_zona (pxzo_cola_id, pxzo_zona_id) VALUES (2, 10)");
            Assert.Equal(new[] { "Mercado Sol Nascente" }, await SellerCustomers());

            // Once a customer is assigned to him, the region's customer is no longer listed.
            await PhoneExec("INSERT INTO cliente_x_preposto (cxpr_cont_id, cxpr_cola_id) SELECT cont_id, 2 FROM conta WHERE cont_nome_fantasia='Loja Primavera'");
            Assert.Equal(new[] { "Loja Primavera" }, await SellerCustomers());
        }

        [Fact]
        public async Task Visits_are_found_only_within_the_period_oldest_first()
        {
            await SignInAndFullSync();
            // Visits on 1, 10 and 5 March; only 5 March lies between the bounds 02/03 and 06/03,
            // read day first.
            foreach (var (id, day) in new[] { (1, "2026-03-01 10:00:00"), (2, "2026-03-10 09:00:00"), (3, "2026-03-05 15:00:00") })
            {
                await PhoneExec("INSERT INTO visita_check (vich_id, vich_cont_id, vich_cola_id, vich_check, vich_data) VALUES (@id, 1, 2, 0, @d)", ("@id", 100 + id), ("@d", DateTime.Parse(day, CultureInfo.InvariantCulture)));
                await new Visita().CriarVisitaIn(1, 100 + id);
            }

            var found = await new Visita().BuscarVisitaFiltro("06/03/2026", "02/03/2026");

            Assert.Equal(new[] { new DateTime(2026, 3, 5, 15, 0, 0) }, found.Select(v => v.DataVisita));
        }

        [Fact]
        public async Task Changing_an_item_quantity_updates_the_cart_total()
        {
            await SignInAndFullSync();
            var cart = new VendaResumo();
            // The item is tied to the cart through Resumo and Colecao, which is what lets a
            // quantity change reach the cart total.
            var item = new VendaItem { ValorUnitario = 10m, Quantidade = 1, Resumo = cart, Colecao = cart.Items };
            cart.Items.Add(item);

            item.Quantidade = 3;
            // Runs the queued UI work, so the total label is updated before it is read: 3 x 10 =
            // 30.
            TestHost.Platform.RunPending();

            Assert.Equal(30m, cart.ValorTotal);
            Assert.Equal("R$ 30,00", ((Xamarin.Forms.Label)cart.FindByName("lblValorTotal")).Text);
        }
    }
}
