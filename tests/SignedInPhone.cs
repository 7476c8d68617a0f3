using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using DraroVio;
using DraroVio.Dados.SQLite;
using IxlaVo.Server;
using OblaTra.Client;
using OblaTra.Client.Mobile;
using OblaTra.Common;
using Xunit;

namespace IxlaVo.Tests
{
    /// <summary>
    /// The server stand-in in-process on 127.0.0.1 and a phone data folder, both temporary; SignInAndFullSync
    /// signs the seed account in and unpacks the tenant database, as the app's first sync does.
    /// </summary>
    public abstract class SignedInPhone : IDisposable
    {
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "ixlavo-tests", Guid.NewGuid().ToString("N"));
        protected readonly ServerHost Server;

        protected SignedInPhone()
        {
            Server = ServerHost.Start(Path.Combine(Root, "server"));
            TestHost.InitForms(Path.Combine(Root, "phone"));
            OblaTra.Client.Config.UrlBaseApi = Server.BaseUrl;
        }

        public virtual void Dispose()
        {
            // Sync's finishSync call is not awaited by the app; let it land before the server stops.
            Task.Delay(500).Wait();
            Server.Dispose();
            Directory.Delete(Root, true);
        }

        protected static Task<AuthInfo> SignIn(string password = "demo1234") =>
            Auth.Authenticate("vera@demo.example", password, "IxlaVo", null, true, DateTime.Now.AddMonths(6));

        protected static async Task<AuthInfo> SignInAndFullSync()
        {
            var auth = await SignIn();
            Reg.AcessoPorUser = true;
            Reg.AuthInfo = auth;
            Assert.True(await Sync.FullSync(auth, Reg.CaminhoArquivoSincroniaTotal, Reg.CaminhoXSD, null, Reg.DiretorioUsuario));
            return auth;
        }

        protected static async Task<DataTable> Phone(string sql, params (string, object)[] ps)
        {
            using (var data = new Data { Sql = sql })
            {
                foreach (var (name, value) in ps)
                    data.AddParameter(name, value);
                return await data.GetDataTable();
            }
        }

        protected static async Task PhoneExec(string sql, params (string, object)[] ps)
        {
            using (var data = new Data { Sql = sql })
            {
                foreach (var (name, value) in ps)
                    data.AddParameter(name, value);
                await data.ExecuteQuery();
            }
        }
    }
}
