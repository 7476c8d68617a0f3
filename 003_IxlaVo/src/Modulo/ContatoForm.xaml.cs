/*
 * Edits or creates a contact, with a client chooser and a birthday field masked as you type. The
 * constructor narrows the chooser's lookup SQL to the session customer and can preselect a client
 * from idConta. Entry_TextChanged formats the birthday as two characters, a slash and two more,
 * and ManipularSqlSalvar adds a random cola_senha value to the save statement.
 */
using IxlaVo.Classes;
using IxlaVo.YSPages;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DraroVio.Dados.SQLite;
using DraroVio.UI.Form;
using DraroVio.AccessControl;
using OblaTra.Common;
using Acr.UserDialogs;
using Xamarin.Essentials;

using Plugin.Geolocator;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContatoForm : SVFormPage
    {
        Usuario user { get; set; }
        CampoEscolha CampoCliente { get; set; }

        CampoTextoSimples cola_data_aniversario;
        public ContatoForm(int idConta = 0) : base(15)
        {
            InitializeComponent();

            CampoCliente = (CampoEscolha)BuscaCampo("cola_cont_id");

            cola_data_aniversario = (CampoTextoSimples)BuscaCampo("cola_data_aniversario");
            cola_data_aniversario.txt.Keyboard = Xamarin.Forms.Keyboard.Numeric;

            cola_data_aniversario.txt.entry.TextChanged += Entry_TextChanged;
            // Strips the chooser query's SELECT * wrapper and cont_id filter, puts the session
            // CustomerID in as literal text for @clie_id, and turns IN (0,1) into =0. Each Replace
            // changes nothing if its text is absent.
            string sql = CampoCliente.sqlConsulta.Replace("SELECT * FROM (", "").Replace(") WHERE cont_id=@cont_id", "")
                .Replace("@clie_id", DraroVio.AccessControl.UserSession.CustomerID.ToString())
                .Replace("IN (0,1)", "=0");
            CampoCliente.MudarConsultaGrid = sql;
            if (idConta != 0)
            {
                CampoCliente.Valor = idConta;
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            var valor = CampoCliente.Valor;
        }


        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            string texto = cola_data_aniversario.Valor.ToString();

            // The slash is added only when the text grew, so deleting back to two characters does
            // not re-add it; typing 1 then 2 gives 12/. A null OldTextValue skips this step.
            if (e.OldTextValue != null && (e.NewTextValue.Length > e.OldTextValue.Length))
            {
                if (texto.Count() == 2)
                {
                    texto += "/";
                    cola_data_aniversario.Valor = texto;
                }
            }

            // Anything past five characters, as in 12/05, is cut off, which also trims pasted
            // text.
            if (texto.Length > 5)
            {
                texto = texto.Substring(0, 5);
                cola_data_aniversario.Valor = texto;
            }
        }

        protected override async Task ManipularSqlSalvar(Data dados)
        {
            // Relies on the save SQL containing ,ys_cola_id in both its column and value lists;
            // cola_senha is slotted in just before it in each.
            dados.Sql = dados.Sql
                        .Replace(",ys_cola_id", ",cola_senha,ys_cola_id")
                        .Replace("@ys_cola_id", "@cola_senha,@ys_cola_id");

            // 16 bytes from a cryptographic generator, stored as a 24-character Base64 string.
            var senhaBytes = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(senhaBytes);
            }
            dados.AddParameter("@cola_senha", Convert.ToBase64String(senhaBytes));
        }

    }
}
