/*
 * Tests the phone's SQLite data layer directly, without the app's pages. The constructor sets up
 * the forms host in a temporary folder and signs in as customer 7, user 3, so the database path
 * ends in 7_3. The tests cover parameter binding, the public schema that maps to a public__ table,
 * commit and rollback, and a write that waits for another connection's lock. They also cover
 * errors raised inside a transaction and a business rule that reads through the layer.
 */
using System.Threading.Tasks;
using BrinoDor.RegrasNegocio;
using DraroVio;
using DraroVio.Dados.SQLite;
using OblaTra.BusinessRules;
using OblaTra.Common;
using Xunit;

namespace IxlaVo.Tests
{
    public class DataTests
    {
        public DataTests()
        {
            // The static Reg settings are set again for every test before any Data is created,
            // because the database path depends on them.
            TestHost.InitForms(TestHost.TempFolder());
            Reg.AcessoPorUser = true;
            Reg.AuthInfo = new AuthInfo("token") { CustomerId = 7, UserId = 3, Schema = "t7" };
        }

        /// <summary>
        /// Run opens its own Data for a single statement and disposes of it afterwards.
        /// </summary>
        static async Task Run(string sql)
        {
            using (var data = new Data()) { data.Sql = sql; await data.ExecuteQuery(); }
        }

        [Fact]
        public async Task Parameterised_insert_and_select_reach_public_tables_in_the_user_database()
        {
            // The table is created as public__cliente, while the statements below use
            // public.cliente. The test shows the layer maps one name to the other.
            await Run("CREATE TABLE public__cliente (clie_id INTEGER PRIMARY KEY, clie_nome TEXT)");
            using (var data = new Data())
            {
                data.Sql = "INSERT INTO public.cliente (clie_id, clie_nome) VALUES (@id, @nome)";
                data.AddParameter("@id", 1);
                // The apostrophe in the name shows the value is bound as a parameter rather than
                // pasted into the SQL text.
                data.AddParameter("@nome", "Loja O'Brien");
                await data.ExecuteQuery();

                data.Sql = "SELECT clie_nome FROM public.cliente WHERE clie_id=@id";
                data.AddParameter("@id", 1);
                Assert.Equal("Loja O'Brien", await data.GetString());
            }
            // The database file lives under a folder named from the customer and user ids, 7 and
            // 3.
            Assert.EndsWith("/7_3/db.db3", Reg.CaminhoBaseDados);
            Assert.True(System.IO.File.Exists(Reg.CaminhoBaseDados));
        }

        [Fact]
        public async Task A_committed_transaction_is_kept_and_a_rolled_back_one_is_gone()
        {
            await Run("CREATE TABLE produto (prod_id INTEGER PRIMARY KEY, prod_nome TEXT)");
            using (var data = new Data())
            {
                await data.BeginTransaction();
                data.Sql = "INSERT INTO produto VALUES (1, 'kept')";
                await data.ExecuteQuery();
                data.CommitTransaction();

                await data.BeginTransaction();
                data.Sql = "INSERT INTO produto VALUES (2, 'gone')";
                await data.ExecuteQuery();
                data.RollbackTransaction();

                data.Sql = "SELECT group_concat(prod_nome) FROM produto";
                Assert.Equal("kept", await data.GetString());
                data.Sql = "SELECT * FROM produto WHERE prod_id=2";
                // GetFirstRow gives null when the query returns no row, which shows the
                // rolled-back insert left nothing behind.
                Assert.Null(await data.GetFirstRow());
            }
        }

        [Fact]
        public async Task A_write_waits_for_another_connections_transaction_instead_of_failing_as_locked()
        {
            await Run("CREATE TABLE produto (prod_id INTEGER PRIMARY KEY)");
            using (var holder = new Data())
            {
                await holder.BeginTransaction();
                holder.Sql = "INSERT INTO produto VALUES (1)";
                await holder.ExecuteQuery();
                // The second insert runs on its own connection in a worker task while the first
                // transaction holds the lock.
                var other = Task.Run(() => Run("INSERT INTO produto VALUES (2)"));
                await Task.Delay(1500);
                // After 1.5 s the second insert has neither finished nor failed. It is still
                // waiting for the lock.
                Assert.False(other.IsCompleted);
                holder.CommitTransaction();
                // Once the commit releases the lock, the waiting insert finishes, and the count
                // below is 2.
                await other;
            }
            using (var data = new Data()) { data.Sql = "SELECT COUNT(*) FROM produto"; Assert.Equal("2", await data.GetString()); }
        }

        [Fact]
        public async Task A_failing_statement_inside_a_transaction_surfaces_its_own_error()
        {
            // The Data is disposed with its transaction still open. The assertion is that the
            // exception that comes out is SQLite's own error about the missing table.
            var e = await Assert.ThrowsAsync<Mono.Data.Sqlite.SqliteException>(async () =>
            {
                using (var data = new Data())
                {
                    await data.BeginTransaction();
                    data.Sql = "INSERT INTO tabela_que_falta VALUES (1)";
                    await data.ExecuteQuery();
                }
            });
            Assert.Contains("tabela_que_falta", e.Message);
        }

        [Fact]
        public async Task Rule_R35001_through_Data_is_true_for_a_matching_row_and_throws_its_code_for_none()
        {
            await Run("CREATE TABLE public__cliente (clie_id INTEGER PRIMARY KEY, clie_bloquear_ao_sincronizar BOOLEAN)");
            // Customer 1 has the flag set and customer 2 does not.
            await Run("INSERT INTO public__cliente VALUES (1, 1), (2, 0)");
            var session = new BusinessRuleUserSession { CustomerId = 1 };

            using (var data = new Data())
                Assert.True(new R35001().Get(session, data, 1));
            using (var data = new Data())
            {
                // For a customer without the flag, the rule throws a BusinessRuleException
                // carrying its own code instead of returning false.
                var e = Assert.Throws<BusinessRuleException>(() => new R35001().Get(session, data, 2));
                Assert.Equal("R35001", e.Code);
            }
        }
    }
}
