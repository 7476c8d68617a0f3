/*
 * Implements a form field where the user picks a value from a grid page, and the field shows that
 * value's display text. Setting DataSource parses JSON for the value column, display column and
 * grid id. It then loads the grid's SQL asynchronously, wraps it in a query filtered by the value
 * column, and calls popular. Setting Valor also calls popular, which fetches the first matching
 * row, fills the text and swaps the button icon. Tapping the field or button opens GridPage, or
 * offers to change or remove an existing value.
 */
using System;
using System.Data;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DraroVio.UI.SyncFusion;
using DraroVio.Dados.SQLite;
using Xamarin.Forms;
using System.Collections.Generic;
using DraroVio.AccessControl;

namespace DraroVio.UI.Form
{
    public class CampoEscolha : FormCampo
    {
        public RalviLor btn;
        public YsSFTextBox txt;
        bool readOnly;

        public bool Aberto
        { get; set; }

        /// <summary>
        /// Only setting true touches the controls; setting false afterwards changes the flag but
        /// leaves the text box read-only and the button disabled.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return readOnly;
            }
            set
            {
                readOnly = value;
                if (value)
                {
                    txt.IsReadOnly = true;
                    btn.IsEnabled = false;
                    CorIcone = Color.LightGray;
                    // The icon is rebuilt because the earlier ImageSource was created with the
                    // previous CorIcone colour.
                    btn.ImageSource = FontAwesome.Get("\uF002", CorIcone, 18.0);
                }
            }
        }
        public event EventHandler<string> OnEscolhaChanged;
        DraroVio.Dados.YsDataRow info;
        /// <summary>
        /// The setter routes the value column through Valor, which triggers a popular query, and
        /// writes the display column straight into the text box.
        /// </summary>
        public DraroVio.Dados.YsDataRow Info
        {
            get
            {
                return info;
            }
            set
            {
                info = value;
                this.Valor = info[campoValor];
                txt.Text = info[campoDisplay].ToString();
            }
        }

        string sqlAlterado;
        public string MudarConsultaGrid
        {
            get
            {
                return sqlAlterado;
            }
            set
            {
                sqlAlterado = value;
                StringBuilder sb = new StringBuilder();
                sb.Append("SELECT * FROM (");
                sb.Append(sqlAlterado);
                sb.Append($") WHERE {campoValor}=@{campoValor}");
                sqlConsulta = sb.ToString().Replace("excluido=0", "excluido IN (0,1)");
            }
        }
        private string campoValor
        {
            get;
            set;
        }

        private string campoDisplay
        {
            get;
            set;
        }
        private int gridId
        {
            get;
            set;
        }

        public string TituloGrade
        { get; set; }

        string dataSource;
        public string DataSource
        {
            get
            {
                return dataSource;
            }
            set
            {
                dataSource = value;
                // The JSON must contain campoValor, campoDisplay and gridId; a missing key yields
                // null from the indexer and ToString then throws.
                JObject JsonObject = JObject.Parse(value);
                campoValor = JsonObject["campoValor"].ToString();
                campoDisplay = JsonObject["campoDisplay"].ToString();
                gridId = Convert.ToInt32(JsonObject["gridId"].ToString());
                // obterSqlConsulta is async void, so this setter returns before sqlConsulta is
                // filled; its closing popular call covers a Valor assigned in the meantime.
                obterSqlConsulta();
            }
        }

        public string sqlConsulta;
        /// <summary>
        /// Reads grad_sql_consulta for gridId from mobile.grade and builds the same wrapped,
        /// excluido-widened lookup query as MudarConsultaGrid.
        /// </summary>
        public async void obterSqlConsulta()
        {
            using (Data dados = new Data())
            {
                StringBuilder sb = new StringBuilder();
                dados.Sql = "SELECT grad_sql_consulta FROM mobile.grade WHERE grad_id=@grad_id";
                dados.AddParameter("@grad_id", gridId);
                sb.Append("SELECT * FROM (");
                sb.Append(await dados.GetString());
                sb.Append($") WHERE {campoValor}=@{campoValor}");
                sqlConsulta = sb.ToString().Replace("excluido=0", "excluido IN (0,1)");
            }
            popular();
        }

        public Color CorIcone
        { get; set; } = Color.Black;

        public CampoEscolha() { SetarPropriedades("", false); }
        public CampoEscolha(string rotulo = "", bool obrigatorio = false) { SetarPropriedades(rotulo, obrigatorio); }
        /// <summary>
        /// The text box grows to fill the row and the button sits in a padded stack. The same tap
        /// handler is attached to the layout, stack, entry and text box, so a tap anywhere on the
        /// field acts like a button click.
        /// </summary>
        void SetarPropriedades(string rotulo = "", bool obrigatorio = false)
        {
            FlexLayout ly = new FlexLayout();
            bool ios = false;
            if (Device.RuntimePlatform == Device.iOS)
            {
                ios = true;
            }
            txt = new YsSFTextBox();
            txt.WidthRequest = 300;
            if (!String.IsNullOrEmpty(rotulo))
            {
                txt.Rotulo = rotulo + (obrigatorio ? " *" : "");
            }
            txt.Obrigatorio = obrigatorio;
            // The entry is read-only, so its text changes only through selection or popular.
            txt.entry.IsReadOnly = true;
            ly.Children.Add(txt);
            FlexLayout.SetGrow(txt, 1);
            txt.entry.TextChanged += Entry_TextChanged;

            btn = new RalviLor();
            btn.Tipo = RalviLorTipo.Link;
            btn.WidthRequest = 45;
            btn.HeightRequest = 35;
            btn.ImageSource = FontAwesome.Get("\uF002", CorIcone, 18.0);
            btn.Clicked += Btn_Clicked;
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => { Btn_Clicked(s, e); };
            StackLayout treco = new StackLayout();
            treco.Padding = new Thickness(0, ios ? 17 : 20, 0, 0);
            treco.Children.Add(btn);
            ly.Children.Add(treco);
            treco.GestureRecognizers.Add(tap);
            ly.GestureRecognizers.Add(tap);
            txt.entry.GestureRecognizers.Add(tap);
            txt.GestureRecognizers.Add(tap);

            this.ControlePrincipal = txt;
            this.AddControl(ly);
        }
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Valor is reported as a string, or "" when it is DBNull.
            OnEscolhaChanged?.Invoke(this, this.Valor == DBNull.Value ? "" : Valor.ToString());
        }

        private async void Btn_Clicked(object sender, EventArgs e)
        {
            // When a value is set, the user chooses between changing and removing it. Cancelling
            // or dismissing the sheet returns something other than both options, so nothing
            // happens.
            if (this.Valor != DBNull.Value)
            {
                if (this.IsReadOnly)
                {
                    return;
                }

                string opcao_selecionada = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet(txt.Rotulo, "Cancelar", null, "Alterar opção", "Remover");
                if (opcao_selecionada == "Remover")
                {
                    // Assigning null runs popular, which resets the icon and clears the text as
                    // well.
                    Valor = null;
                    txt.Text = "";
                }
                else if (opcao_selecionada == "Alterar opção")
                {
                    Clicado();
                }
            }
            else
            {
                Clicado();
            }
        }

        /// <summary>
        /// Clicado repeats the read-only check because the no-value branch of Btn_Clicked calls it
        /// without one. Aberto is set here and not reset in this class.
        /// </summary>
        private async void Clicado()
        {
            if (IsReadOnly)
            {
                return;
            }

            Aberto = true;
            GridPage z = new GridPage(this.gridId, true);
            z.CampoEscolha = this;
            if (!String.IsNullOrEmpty(this.MudarConsultaGrid))
            {
                z.sqlAlterado = this.MudarConsultaGrid;
            }
            if (!String.IsNullOrEmpty(this.TituloGrade))
            {
                z.Titulo = this.TituloGrade;
            }
            await this.Navigation.PushAsync((Page)z);
        }

        public override object Valor
        {
            // Null is mapped to DBNull.Value, so callers compare against DBNull rather than null.
            get
            {
                if (valor != null)
                    return this.valor;
                else
                    return DBNull.Value;
            }
            set
            {
                this.valor = value;
                popular();
            }
        }

        object valor;
        private async void popular()
        {
            // Nothing changes while sqlConsulta is still null; obterSqlConsulta calls popular
            // again once the query is ready.
            if (this.valor != DBNull.Value & this.valor != null & sqlConsulta != null)
            {
                using (Data dados = new Data())
                {
                    // The " {0}" placeholder is stripped and @clie_id is replaced with the
                    // customer ID as literal text, while the value is bound as a parameter named
                    // after campoValor.
                    dados.Sql = sqlConsulta.Replace(" {0}", "").Replace("@clie_id", UserSession.CustomerID.ToString());
                    dados.AddParameter($"@{campoValor}", valor);
                    Dictionary<string, object> row = await dados.GetFirstRow();
                    // If no row matches, the previous text is kept.
                    if(row != null)
                    {
                        txt.Text = row[campoDisplay].ToString();

                    }
                }
                btn.ImageSource = FontAwesome.Get("\uF044", CorIcone, 18.0);
            }
            else
            {
                if (this.valor == DBNull.Value || this.valor == null)
                {
                    btn.ImageSource = FontAwesome.Get("\uF002", CorIcone, 18.0);
                    txt.Text = "";
                }
            }
        }
    }
}
