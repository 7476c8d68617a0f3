using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DraroVio.Dados.SQLite;
using IxlaVo.Server;
using Phone;
using Xamarin.Forms;

namespace IxlaVo.Tests
{
    /// <summary>
    /// A job's start: the server stand-in in-process on 127.0.0.1 and the app started on the phone stand-in
    /// (new IxlaVo.App, SplashScreen first) with a temporary LocalApplicationData. SignIn goes through Acesso as a
    /// user does and waits for the home Dashboard.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "ixlavo-tests", Guid.NewGuid().ToString("N"));
        protected readonly ServerHost Server;
        protected PhoneSession S;
        /// What the phone's camera, gallery and file picker give (camera.*, gallery.*, pick.*, scan.*).
        protected string Files => Path.Combine(Root, "files");

        protected AppTest()
        {
            Server = ServerHost.Start(Path.Combine(Root, "server"));
            Start();
        }

        /// Starts the app (again) on the same phone data folder, as a user who opens it anew.
        protected void Start()
        {
            S?.Dispose();
            // A new app process starts with empty caches: the permissions, the forms and the seller answer are static.
            DraroVio.AccessControl.User.ClearCache();
            DraroVio.UI.Form.Formularios.ClearCache();
            IxlaVo.Classes.Vendedor.EuSouVendedor = null;
            Directory.CreateDirectory(Files);
            S = PhoneApp.Start(Server.BaseUrl, Path.Combine(Root, "phone"), Files);
            S.TimeScale = 20;
        }

        protected void SignIn(string email = "vera@demo.example", string password = "demo1234")
        {
            S.RunUntilPage<Acesso>();
            S.Type("txtEmail", email);
            S.Type("txtSenha", password);
            S.Tap("Acessar");
            S.RunUntilPage<IxlaVo.Modulo.Dashboard>(TimeSpan.FromSeconds(60));
        }

        /// Opens a menu entry by its name, as the user does from the side menu.
        protected T OpenMenu<T>(string entry) where T : Page
        {
            S.OpenMenu();
            S.Tap(entry);
            return S.RunUntilPage<T>();
        }

        protected static async Task<DataTable> Query(string sql, params (string, object)[] ps)
        {
            using (var data = new Data { Sql = sql })
            {
                foreach (var (name, value) in ps)
                    data.AddParameter(name, value);
                return await data.GetDataTable();
            }
        }

        protected static object Scalar(string sql, params (string, object)[] ps) =>
            Query(sql, ps).Result.Rows.Cast<DataRow>().Select(r => r[0]).FirstOrDefault();

        public virtual void Dispose()
        {
            S?.Dispose();
            Task.Delay(300).Wait();
            Server.Dispose();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
