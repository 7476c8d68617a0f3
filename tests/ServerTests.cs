// The app's own sign-in and sync code (OblaTra.Client.Auth, OblaTra.Client.Mobile.Sync, DraroVio's Data)
// against stubs/Server run in-process on 127.0.0.1, with a temporary data folder and LocalApplicationData.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DraroVio;
using DraroVio.Dados.SQLite;
using IxlaVo.Server;
using OblaTra.Client;
using OblaTra.Client.Mobile;
using OblaTra.Common;
using Xamarin.Forms;
using Xunit;

namespace IxlaVo.Tests
{
    /// <summary>
    /// Calls the app's sign-in and sync code directly against the in-process server, without any
    /// screens. The helpers from SignedInPhone sign in, run a full sync, and read or write the
    /// phone's SQLite database through Phone and PhoneExec. Server.Tenant() reads and changes the
    /// tenant's database on the server. This checks the sign-in result, and checks that an
    /// incremental sync carries changes both ways and gives new records their server ids.
    /// </summary>
    public class ServerTests : SignedInPhone
    {
        [Fact]
        public async Task Authenticate_gives_the_seed_accounts_AuthInfo_and_a_wrong_password_the_servers_message()
        {
            var auth = await SignIn();
            Assert.Equal("demo", auth.Schema);
            Assert.Equal(1, auth.CustomerId);
            Assert.Equal(2, auth.UserId);
            Assert.Equal("Vera Demo", auth.UserName);
            Assert.Equal("Demo Representações", auth.CustomerName);
            Assert.False(string.IsNullOrEmpty(auth.Token));
            Assert.True(auth.Test);
            // The token lasts more than 14 days from now.
            Assert.True(auth.ExpirationDate > DateTime.Now.AddDays(14));

            // A rejected sign-in throws YsHttpClientBadRequestException, and its Message is the
            // server's text.
            var error = await Assert.ThrowsAsync<YsHttpClientBadRequestException>(() => SignIn("wrong"));
            Assert.Equal("E-mail ou senha inválidos.", error.Message);
        }

        [Fact]
        public async Task FullSync_leaves_the_tenant_database_and_the_last_server_sync_time()
        {
            // Taken a second early, so clock rounding cannot make the stored sync time look older
            // than the start.
            var started = DateTime.UtcNow.AddSeconds(-1);
            await SignInAndFullSync();

            var clientes = await Phone("SELECT cont_nome_fantasia FROM conta WHERE cont_tipo='CLIENTE' AND excluido=0 ORDER BY cont_id");
            Assert.Equal(new[] { "Loja Primavera", "Mercado Sol Nascente", "Ana Souza" }, clientes.AsEnumerable().Select(r => r[0].ToString()));
            // After a full sync no customer row still has a pending ys_sync mark.
            Assert.Equal(0, (await Phone("SELECT * FROM conta WHERE ys_sync IS NOT NULL")).Rows.Count);
            // The time of the last server sync is kept in Application.Current.Properties.
            var lastServerSync = (DateTime?)Application.Current.Properties["sv-last-server-sync-dt"];
            Assert.True(lastServerSync.Value.ToUniversalTime() > started);
        }

        [Fact]
        public async Task IncrementalSync_uploads_renumbers_downloads_and_deletes()
        {
            var auth = await SignInAndFullSync();
            var tenant = Server.Tenant();
            // Another device's customer takes the server's next id, so the phone's new customer is renumbered.
            tenant.Execute("INSERT INTO conta (cont_tipo, cont_pessoa, cont_nome_fantasia, cont_status, ys_cola_id) VALUES ('CLIENTE', 'PJ', 'Outro Aparelho', 'Ativo', 2)");
            await PhoneExec("INSERT INTO conta (cont_tipo, cont_pessoa, cont_nome_fantasia, cont_status, ys_cola_id) VALUES ('CLIENTE', 'PF', @nome, 'Ativo', 2)",
                ("@nome", "Cliente do Celular"));
            var localId = Convert.ToInt64((await Phone("SELECT cont_id FROM conta WHERE cont_nome_fantasia='Cliente do Celular'")).Rows[0][0]);
            await PhoneExec("UPDATE produto SET prod_preco=@preco WHERE prod_id=1", ("@preco", 19.90m));

            // One incremental sync sends both the new customer and the changed price.
            Assert.True(await Sync.IncrementalSync(auth, Reg.CaminhoXSD, Reg.DiretorioSincronia, null, "IxlaVo"));

            var serverId = Convert.ToInt64(tenant.Scalar("SELECT cont_id FROM conta WHERE cont_nome_fantasia='Cliente do Celular'"));
            Assert.NotEqual(localId, serverId);
            Assert.Equal(19.90, Convert.ToDouble(tenant.Scalar("SELECT prod_preco FROM produto WHERE prod_id=1")));
            var renumbered = (await Phone("SELECT cont_id, ys_sync FROM conta WHERE cont_nome_fantasia='Cliente do Celular'")).Rows.Cast<DataRow>().Single();
            Assert.Equal(serverId, Convert.ToInt64(renumbered["cont_id"]));
            // After upload the phone's row takes the server's id, and its ys_sync mark is cleared.
            Assert.Equal(DBNull.Value, renumbered["ys_sync"]);
            // The customer added on the server comes down once, not twice.
            Assert.Single((await Phone("SELECT cont_id FROM conta WHERE cont_nome_fantasia='Outro Aparelho'")).Rows.Cast<DataRow>());

            tenant.Execute("UPDATE conta SET cont_telefone='(43) 3111-2222' WHERE cont_id=4");
            Assert.True(await Sync.IncrementalSync(auth, Reg.CaminhoXSD, Reg.DiretorioSincronia, null, "IxlaVo"));
            // A change made only on the server is brought down by the next incremental sync.
            Assert.Equal("(43) 3111-2222", (await Phone("SELECT cont_telefone FROM conta WHERE cont_id=4")).Rows[0][0]);

            await PhoneExec("DELETE FROM agenda WHERE agen_id=2");
            Assert.True(await Sync.IncrementalSync(auth, Reg.CaminhoXSD, Reg.DiretorioSincronia, null, "IxlaVo"));
            // A row deleted on the phone is removed from the server as well.
            Assert.Equal(0L, Convert.ToInt64(tenant.Scalar("SELECT COUNT(*) FROM agenda WHERE agen_id=2")));
        }
    }
}
