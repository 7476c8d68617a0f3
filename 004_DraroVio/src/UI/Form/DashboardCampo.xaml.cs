using System;
using System.Data;
using System.Threading.Tasks;
using Xamarin.Forms;
using DraroVio.AccessControl;

namespace DraroVio.UI.Form
{
    public partial class DashboardCampo : ContentView
    {
        public Label campo;

        /// <summary>
        /// Título do campo a ser exibido.
        /// </summary>
        public string Rotulo { get; set; }

        /// <summary>
        /// Id do grupo de componentes.
        /// </summary>
        public int GrupoId { get; set; }

        /// <summary>
        /// Campo que o valor da variável
        /// no dashboard será obtido.
        /// </summary>
        public string CampoDB { get; set; }

        /// <summary>
        /// Nome da SP que retorna o valor do campo.
        /// </summary>
        public string DataSource { get; set; }

        /// <summary>
        /// Id do módulo para controle de acesso.
        /// </summary>
        public int IdModulo { get; set; }

        /// <summary>
        /// Tipo referente a propriedade Valor do campo.
        /// Exemplo: CampoMoeda, CampoPorcentagem, ...
        /// </summary>
        public string Tipo { get; set; }

        /// <summary>
        /// Ação a ser permitida acessar o módulo.
        /// </summary>
        public int IdAcao { get; set; }

        /// <summary>
        /// Valor a ser exibido no campo.
        /// </summary>
        public object Valor
        {
            set
            {
                // Only "CampoMoeda" values are formatted as currency with two decimals, using the
                // current culture; a null value of that type falls through to the else branch.
                if (Tipo == "CampoMoeda" && value != null)
                    campo.Text = Convert.ToDecimal(value).ToString("C2");
                else
                    campo.Text = value.ToString();
            }
            get => campo.Text;
        }

        /// <summary>
        /// Columns dare_campo_bd, dare_datasource and dare_modu_id may be DBNull; the others are
        /// read without a null check.
        /// </summary>
        public DashboardCampo(DataRow Dados)
        {
            InitializeComponent();

            Rotulo = Dados["dare_rotulo"].ToString();
            GrupoId = Convert.ToInt32(Dados["dare_dagr_id"]);
            CampoDB = Dados["dare_campo_bd"] is DBNull ? null : Convert.ToString(Dados["dare_campo_bd"]);
            Tipo = Dados["dare_tipo"].ToString();
            DataSource = Dados["dare_datasource"] is DBNull ? null : Convert.ToString(Dados["dare_datasource"]);
            // -1 marks a tile with no module, which skips the permission check below.
            IdModulo = Dados["dare_modu_id"] is DBNull ? -1 : Convert.ToInt32(Dados["dare_modu_id"]);
            // Tiles only ever need read access, so the action is fixed rather than read from the
            // row.
            IdAcao = 1; // ler

            lblRotulo.Text = Rotulo;

            campo = new Label
            {
                FontSize = 18,
                TextColor = Color.Black
            };

            // The value label is created in code, so Valor works only after this line has run.
            layMain.Children.Add(campo);

            // The permission check runs in the background, so the tile starts visible and is
            // hidden only once the check returns false.
            Task.Run(async () =>
            {
                // The check is skipped unless both the module and the action ids are positive.
                if (IdModulo > 0 && IdAcao > 0 && !await DraroVio.AccessControl.User.CheckPermission(IdModulo, IdAcao))
                {
                    Device.BeginInvokeOnMainThread(() => IsVisible = false);
                }
            });
        }
    }
}
