// Stand-in for the company server the app signs in to and syncs with: ASP.NET Core on 127.0.0.1.
// Sign-in (api/Auth) is a plain stand-in over its own accounts and tokens; the sync endpoints work on the
// tenant's SQLite database (TenantDb); api/log appends to a file; api/cliente/status is the billing status,
// which answers unpaid ("NP") unless a test sets BillingStatus; api/drive/* answer the tenant's drive settings;
// cep/{digits}/json answers the postal addresses of its cep table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace IxlaVo.Server
{
    public sealed class ServerHost : IDisposable
    {
        /// <summary>One lock for every database write; this is a stand-in, not a load-bearing server.</summary>
        internal static readonly object Gate = new object();

        readonly WebApplication app;
        readonly string dataDir, serverDb;
        readonly Dictionary<string, TenantDb> tenants = new Dictionary<string, TenantDb>(StringComparer.OrdinalIgnoreCase);

        public string BaseUrl { get; }

        /// <summary>What api/cliente/status answers: "NP" (unpaid) unless a test sets it ("AT" = active).</summary>
        public string BillingStatus { get; set; } = "NP";
        /// <summary>A paid ("AT") account's next due date; 30 days from today unless a test sets it.</summary>
        public DateTime? PaidUntil { get; set; }

        public static void Main(string[] args)
        {
            var config = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json", true)
                .AddEnvironmentVariables("IXLAVO_SERVER_").AddCommandLine(args).Build();
            // A relative data folder lies beside the server's own files.
            using (var host = Start(Path.Combine(AppContext.BaseDirectory, config["DataDir"] ?? "data"), int.Parse(config["Port"] ?? "5080")))
            {
                Console.WriteLine($"Server on {host.BaseUrl}, data in {host.dataDir}; sign in as vera@demo.example / demo1234. Ctrl+C stops it.");
                host.app.WaitForShutdown();
            }
        }

        /// <summary>Builds the data folder if it is new and starts listening on 127.0.0.1 (port 0 picks a free one).</summary>
        public static ServerHost Start(string dataDir, int port = 0) => new ServerHost(dataDir, port);

        public TenantDb Tenant(string schema = "demo")
        {
            lock (tenants)
            {
                if (!tenants.TryGetValue(schema, out var db))
                {
                    lock (Gate)
                        using (var c = Sql.Open(serverDb))
                            Sql.Exec(c, "INSERT OR IGNORE INTO tenant VALUES (@s, @t)", ("@s", schema), ("@t", TenantDb.Stamp(DateTime.UtcNow)));
                    tenants[schema] = db = new TenantDb(Path.Combine(dataDir, schema), schema);
                }
                return db;
            }
        }

        ServerHost(string dataDir, int port)
        {
            this.dataDir = dataDir;
            Directory.CreateDirectory(dataDir);
            serverDb = Path.Combine(dataDir, "server.db3");
            if (!File.Exists(serverDb))
                using (var c = Sql.Open(serverDb))
                    Sql.Exec(c, Sql.Resource("server.sql"));
            foreach (DataRow r in Query("SELECT DISTINCT schema FROM conta_acesso").Rows)
                Tenant(r[0].ToString());

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseKestrel(o => o.Listen(IPAddress.Loopback, port));
            app = builder.Build();
            // The client builds UrlBaseApi + "/api/Auth", so a doubled slash is taken as one.
            app.Use((ctx, next) =>
            {
                if (ctx.Request.Path.Value.StartsWith("//"))
                    ctx.Request.Path = "/" + ctx.Request.Path.Value.TrimStart('/');
                return next();
            });
            app.UseRouting();
            Map();
            app.StartAsync().GetAwaiter().GetResult();
            var address = app.Services.GetService(typeof(Microsoft.AspNetCore.Hosting.Server.IServer)) is Microsoft.AspNetCore.Hosting.Server.IServer s
                ? s.Features.Get<IServerAddressesFeature>().Addresses.First() : $"http://127.0.0.1:{port}";
            BaseUrl = address.TrimEnd('/') + "/";
        }

        DataTable Query(string sql, params (string, object)[] ps)
        {
            lock (Gate)
                using (var c = Sql.Open(serverDb))
                    return Sql.Query(c, sql, ps);
        }

        int Exec(string sql, params (string, object)[] ps)
        {
            lock (Gate)
                using (var c = Sql.Open(serverDb))
                    return Sql.Exec(c, sql, ps);
        }

        static Task Json(HttpContext ctx, object body, int status = 200, string reason = null)
        {
            ctx.Response.StatusCode = status;
            if (reason != null)
                ctx.Features.Get<IHttpResponseFeature>().ReasonPhrase = reason;
            return ctx.Response.WriteAsJsonAsync(body);
        }

        static string Iso(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);

        /// <summary>The account behind sv-token, or null with the reason the client shows ("Token expirado." opens its password popup).</summary>
        DataRow Authorize(HttpContext ctx, out string reason)
        {
            reason = null;
            var rows = Query("SELECT * FROM token JOIN conta_acesso USING (email) WHERE token=@t", ("@t", ctx.Request.Headers["sv-token"].ToString()));
            if (rows.Rows.Count == 0)
                reason = "Token invalido.";
            else if (ctx.Request.Headers["sv-validate-expiration"].ToString().ToLowerInvariant() != "false"
                && DateTime.ParseExact(rows.Rows[0]["expiracao"].ToString(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) < DateTime.Now)
                reason = "Token expirado.";
            return reason == null ? rows.Rows[0] : null;
        }

        /// <summary>Trial (Test) until clie_dias_teste_liberado days after the tenant's database was made; paid when BillingStatus is "AT".</summary>
        (bool test, DateTime expiration) Billing(string schema)
        {
            if (BillingStatus == "AT")
                return (false, PaidUntil ?? DateTime.Today.AddDays(30));
            var created = DateTime.SpecifyKind(DateTime.ParseExact(Query("SELECT criado FROM tenant WHERE schema=@s", ("@s", schema)).Rows[0][0].ToString(),
                "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture), DateTimeKind.Utc).ToLocalTime();
            return (true, created.AddDays(Convert.ToInt32(Tenant(schema).Scalar("SELECT clie_dias_teste_liberado FROM public__cliente LIMIT 1"))));
        }

        object AuthInfo(DataRow account, string token, string system, string expiracao)
        {
            var schema = account["schema"].ToString();
            var db = Tenant(schema);
            var billing = Billing(schema);
            return new Dictionary<string, object>
            {
                ["Token"] = token,
                ["Schema"] = schema,
                ["UserEmail"] = account["email"],
                ["CustomerId"] = Convert.ToInt32(account["clie_id"]),
                ["UserId"] = Convert.ToInt32(account["cola_id"]),
                ["CustomerName"] = db.Scalar("SELECT clie_nome_fantasia FROM public__cliente WHERE clie_id=@id", ("@id", account["clie_id"])),
                ["UserName"] = db.Scalar("SELECT cola_nome FROM colaborador WHERE cola_id=@id", ("@id", account["cola_id"])),
                ["UserPhone"] = db.Scalar("SELECT cola_celular FROM colaborador WHERE cola_id=@id", ("@id", account["cola_id"])),
                ["System"] = system,
                ["SystemId"] = Convert.ToInt32(account["system_id"]),
                ["Svd"] = Convert.ToBoolean(account["svd"]),
                ["Test"] = billing.test,
                ["ExpirationDate"] = Iso(billing.expiration),
                ["Expiration"] = Iso(DateTime.ParseExact(expiracao, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)),
            };
        }

        void Map()
        {
            app.MapPost("/api/Auth", async ctx =>
            {
                var form = await ctx.Request.ReadFormAsync();
                var rows = Query("SELECT * FROM conta_acesso WHERE email=@e", ("@e", form["email"].ToString()));
                if (rows.Rows.Count == 0 || rows.Rows[0]["senha"].ToString() != form["password"].ToString()
                    || (form.ContainsKey("schema") && !string.Equals(form["schema"].ToString(), rows.Rows[0]["schema"].ToString(), StringComparison.OrdinalIgnoreCase)))
                {
                    await Json(ctx, new { error = "E-mail ou senha inválidos." }, 400);
                    return;
                }
                var expiracao = DateTime.TryParseExact(form["expiration"].ToString(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var e)
                    ? e : DateTime.Now.AddMonths(6);
                var token = Guid.NewGuid().ToString("N");
                var expiracaoText = expiracao.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                Exec("INSERT INTO token VALUES (@t, @e, @s, @x)", ("@t", token), ("@e", rows.Rows[0]["email"]), ("@s", form["system"].ToString()), ("@x", expiracaoText));
                await Json(ctx, AuthInfo(rows.Rows[0], token, form["system"].ToString(), expiracaoText));
            });

            app.MapGet("/api/Auth", async ctx =>
            {
                var account = Authorize(ctx, out var reason);
                if (account == null)
                    await Json(ctx, new { error = reason }, 401, reason);
                else
                    await Json(ctx, AuthInfo(account, account["token"].ToString(), account["system"].ToString(), account["expiracao"].ToString()));
            });

            app.MapGet("/api/sync/datetime", ctx => Signed(ctx, account => Json(ctx, new { dateTime = DateTime.SpecifyKind(Truncate(DateTime.UtcNow), DateTimeKind.Utc) })));

            app.MapGet("/api/sync/{sgdb}/init", ctx => Signed(ctx, account =>
            {
                Exec("INSERT INTO sincronia (token, tipo, inicio) VALUES (@t, @k, @i)", ("@t", account["token"]), ("@k", ctx.Request.RouteValues["sgdb"]),
                    ("@i", TenantDb.Stamp(DateTime.UtcNow)));
                return Json(ctx, new { syncId = Convert.ToInt32(Query("SELECT MAX(sync_id) FROM sincronia").Rows[0][0]) });
            }));

            app.MapGet("/api/sync/{id:int}/full", ctx => Signed(ctx, account =>
            {
                var bytes = Tenant(account["schema"].ToString()).Pack(Convert.ToInt32(ctx.Request.RouteValues["id"]));
                ctx.Response.ContentType = "application/octet-stream";
                return ctx.Response.Body.WriteAsync(bytes, 0, bytes.Length);
            }));

            app.MapGet("/api/sync/{id:int}/finish", ctx => Signed(ctx, account =>
            {
                Exec("UPDATE sincronia SET fim=@f WHERE sync_id=@id", ("@f", TenantDb.Stamp(DateTime.UtcNow)), ("@id", ctx.Request.RouteValues["id"].ToString()));
                return Json(ctx, new { });
            }));

            app.MapPost("/api/sync/incremental", ctx => Signed(ctx, async account =>
            {
                DataSet upload = null;
                var body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                if (ctx.Request.Headers["sv-has-content"].ToString().ToLowerInvariant() == "true" && body.Trim().Length > 0)
                {
                    upload = new DataSet();
                    upload.ReadXml(new StringReader(body), XmlReadMode.ReadSchema);
                }
                var since = DateTime.TryParse(ctx.Request.Headers["sv-last-server-sync"].ToString(), CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var s) ? s : DateTime.MinValue;
                var schema = account["schema"].ToString();
                var answer = Tenant(schema).Incremental(upload, since, out var until);
                Exec("INSERT INTO sincronia (token, tipo, inicio, fim) VALUES (@t, 'Incremental', @i, @i)", ("@t", account["token"]), ("@i", TenantDb.Stamp(until)));
                var billing = Billing(schema);
                var headers = ctx.Response.Headers;
                headers["sv-last-server-sync"] = DateTime.SpecifyKind(until, DateTimeKind.Utc).ToString("o", CultureInfo.InvariantCulture);
                headers["sv-sync-id"] = Query("SELECT MAX(sync_id) FROM sincronia").Rows[0][0].ToString();
                headers["sv-user-test"] = billing.test.ToString();
                headers["sv-payment-expiration"] = Iso(billing.expiration);
                headers["sv-has-content"] = (answer.Tables.Count > 0).ToString().ToLowerInvariant();
                if (answer.Tables.Count > 0)
                {
                    var xml = new StringWriter();
                    answer.WriteXml(xml, XmlWriteMode.WriteSchema);
                    ctx.Response.ContentType = "application/xml; charset=utf-8";
                    await ctx.Response.WriteAsync(xml.ToString());
                }
            }));

            app.MapPost("/api/log", async ctx =>
            {
                var body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                lock (Gate)
                    File.AppendAllText(Path.Combine(dataDir, "log.txt"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {ctx.Request.Headers["sv-system"]}\n{body}\n\n");
                await Json(ctx, new { });
            });

            // The app's default logo (IxlaVo.Classes.LogoGerenciar.UrlLogoPadrao): a blank 1x1 image.
            app.MapGet("/img/logo/{name}", ctx => ctx.Response.Body.WriteAsync(Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==")).AsTask());

            // The drive settings BrinoDor.RegrasNegocio.Api.Azure asks, from the tenant's row in server.sql's drive table.
            app.MapGet("/api/drive/espacoGratuito", ctx => Signed(ctx, account =>
                Json(ctx, new { espacoGratuito = Convert.ToInt32(Drive(account)["espaco_gratuito_mb"]) })));
            app.MapGet("/api/drive/extensoesValidas", ctx => Signed(ctx, account =>
                Json(ctx, new { extensoesValidas = Drive(account)["extensoes_validas"].ToString() })));

            // The stock API (IxlaVo.Modulo.EstoquePopup.UrlApi): a product's stock, and a purchase entry that adds to it.
            app.MapGet("/api/Estoque/{id:int}", ctx => Signed(ctx, account =>
                Json(ctx, new { estoque = Tenant(account["schema"].ToString()).Scalar("SELECT IFNULL(prod_estoque, 0) FROM produto WHERE prod_id=@id",
                    ("@id", ctx.Request.RouteValues["id"].ToString())) })));
            app.MapPut("/api/estoque", ctx => Signed(ctx, async account =>
            {
                var e = (await System.Text.Json.JsonDocument.ParseAsync(ctx.Request.Body)).RootElement;
                var db = Tenant(account["schema"].ToString());
                var id = e.GetProperty("prod_id").GetInt32();
                var qtde = e.GetProperty("quantidade").GetDecimal();
                if (db.Execute("UPDATE produto SET prod_estoque=IFNULL(prod_estoque, 0)+@q WHERE prod_id=@id AND excluido=0", ("@q", qtde), ("@id", id)) == 0)
                {
                    await Json(ctx, new { error = "Produto não encontrado." }, 400);
                    return;
                }
                db.Execute("INSERT INTO produto_estoque (pres_prod_id, pres_prod_codigo, pres_data, pres_qtde_novo, pres_preco_compra, pres_obs, ys_cola_id) " +
                    "SELECT prod_id, prod_codigo, @d, @q, @p, @o, @c FROM produto WHERE prod_id=@id", ("@id", id), ("@q", qtde),
                    ("@d", e.GetProperty("data_compra").GetDateTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)),
                    ("@p", e.GetProperty("preco").GetDecimal()), ("@o", e.GetProperty("obs").GetString()), ("@c", account["cola_id"]));
                await Json(ctx, new { });
            }));

            // The CEP lookup DraroVio.Utilities.ConsultarCep asks (ViaCEP's shape), from server.sql's cep table.
            app.MapGet("/cep/{cep}/json", ctx =>
            {
                var rows = Query("SELECT * FROM cep WHERE cep=@c", ("@c", ctx.Request.RouteValues["cep"].ToString()));
                if (rows.Rows.Count == 0)
                    return Json(ctx, new { erro = true });
                var r = rows.Rows[0];
                // ViaCEP also answers complemento, ibge, ddd and other fields; this stub gives
                // only these five.
                return Json(ctx, new { cep = r["cep"].ToString().Insert(5, "-"), logradouro = r["logradouro"], bairro = r["bairro"], localidade = r["localidade"], uf = r["uf"] });
            });

            // The billing status DraroVio.Utilities.ConsultarStatusDoCliente asks: {"status":"NP"|"AT","proximoVencimento":...}.
            app.MapGet("/api/cliente/status", ctx =>
            {
                var account = Authorize(ctx, out _);
                var billing = Billing(account?["schema"].ToString() ?? "demo");
                return Json(ctx, new { status = BillingStatus, proximoVencimento = Iso(billing.expiration) });
            });
        }

        DataRow Drive(DataRow account) => Query("SELECT * FROM drive WHERE schema=@s", ("@s", account["schema"])).Rows[0];

        static DateTime Truncate(DateTime d) => d.AddTicks(-(d.Ticks % TimeSpan.TicksPerMillisecond));

        Task Signed(HttpContext ctx, Func<DataRow, Task> next)
        {
            var account = Authorize(ctx, out var reason);
            return account == null ? Json(ctx, new { error = reason }, 401, reason) : next(account);
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }
    }
}
