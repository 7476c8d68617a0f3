/*
 * A Xamarin.Forms base view for one form field, set up from a DataRow whose foca_* columns give
 * its label, type, database column, hint, validation pattern and permission ids. Subclasses add
 * their input control through AddControl, keep the field's value in Valor and override Salvar,
 * Atualizar and Popular. When the first added control loses focus, Validar runs Invalido and tints
 * that control's background to show the result.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DraroVio.Dados.SQLite;
using DraroVio.AccessControl;

namespace DraroVio.UI.Form
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormCampo : ContentView
    {
        /// <summary>
        /// Makes sure the Unfocused handler is attached only once, even when AddControl is called
        /// several times.
        /// </summary>
        bool eventosInicializados;
        public int ID;
        public View ControlePrincipal
        {
            get; set;
        }
        public bool Obrigatorio
        {
            get; set;
        }
        public bool RotuloVisivel
        {
            get { return lblRotulo.IsVisible; }
            set { lblRotulo.IsVisible = value; }
        }
        public virtual String Rotulo
        {
            get { return lblRotulo.Text; }
            // The value must not be null, since ToUpper is called on it; the getter returns the
            // upper-cased text.
            set { lblRotulo.Text = value.ToUpper(); }
        }
        public String Name 
        { 
            get; set; 
        }
        public String Tipo
        {
            get; set;
        }
        public String CampoDB
        {
            get; set;
        }
        public String ExpressaoRegularValidacao { get; set; }
        public Int32 IdFormCampo
        {
            get; set;
        }
        /// <summary>
        /// Guardar o valor como objeto para não precisar definir qual é o tipo
        /// </summary>
        public virtual Object Valor
        {
            get; set;
        }
        public int IdModulo { get; set; }
        public int IdAcao { get; set; }
        public string Dica
        {
            get { return lblDica.Text;}
            set {
                // A null or empty hint only hides the label and keeps the old text, so the getter
                // can still return a previous hint.
                if (String.IsNullOrEmpty(value))
                {
                    lblDica.IsVisible = false;
                    return;
                }
                lblDica.TextColor = Color.Gray;
                this.lblDica.Text = value;
                this.lblDica.IsVisible = true;

            }
        }
        public Boolean Invalido
        {
            // The required check runs first, then the type-specific check, then the regular
            // expression. An empty value on a field that is not required skips all checks.
            get {
                // Valida obrigatoriedade
                if (Obrigatorio && (Valor == null || Valor.ToString().Length == 0))
                {
                    return true;
                }
                // Valida CNPJ e CPF
                if (Tipo.Equals("CampoCnpjCpf"))
                {
                    if (Valor == null || Valor.ToString().Length == 0)
                    {
                        return false;
                    }
                    // A 14-character value is checked as CPF and an 18-character value as CNPJ;
                    // any other length is invalid, so 11 bare digits fail.
                    if (Valor.ToString().Length == 14)
                    {
                        if (!Utilities.ValidarCPF(Valor.ToString()))
                        {
                            return true;
                        }
                    }
                    else if (Valor.ToString().Length == 18)
                    {
                        if (!Utilities.ValidarCNPJ(Valor.ToString()))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                else if (Tipo.Equals("CampoEmail"))
                {
                    if (Valor == null || Valor.ToString().Length == 0)
                    {
                        return false;
                    }
                    // Only requires that an "@" and a "." appear somewhere, in any order.
                    if (!Valor.ToString().Contains("@")  || !Valor.ToString().Contains("."))
                    {
                        return true;
                    }
                }
                // Validar com expressão regular
                if (ExpressaoRegularValidacao != null)
                {
                    if (Valor != null && Valor.ToString().Length>0)
                    {
                        Regex valida = new Regex(ExpressaoRegularValidacao);
                        if (!valida.Match(Valor.ToString()).Success)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        public String MensagemCampoInvalido { get; set; }
        
        public FormCampo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The first control added becomes ControlePrincipal unless a subclass set one earlier, and
        /// only that control gets the validation handler.
        /// </summary>
        protected void AddControl(View controle)
        {
            if (ControlePrincipal == null)
            {
                ControlePrincipal = controle;
            }
            layMain.Children.Add(controle);
            if (!eventosInicializados)
            {
                ControlePrincipal.Unfocused += async (sender, e) =>
                {
                   await this.Validar();
                };
                eventosInicializados = true;
            }

        }
        /// <summary>
        /// foca_campo_db fills both CampoDB and Name, and a missing module id becomes -1 and a
        /// missing action id becomes 1. The permission check can only hide a field that flmo_ativo
        /// made visible, and it runs only when both ids are positive.
        /// </summary>
        public async Task SetarPropriedadesComum(DataRow l){
            Obrigatorio = Convert.ToBoolean(l["foca_obrigatorio"]);
            // The asterisk is added before the Rotulo setter upper-cases the text, so a required
            // "nome" shows "NOME*".
            Rotulo = l["foca_rotulo"].ToString() + (Obrigatorio ? "*" : "");
            IdFormCampo = Convert.ToInt32(l["foca_id"]);
            CampoDB = l["foca_campo_db"] is DBNull ? null : Convert.ToString(l["foca_campo_db"]);
            this.Name = l["foca_campo_db"] is DBNull ? null : Convert.ToString(l["foca_campo_db"]);
            Tipo = l["foca_tipo"].ToString();
            ID = Convert.ToInt32(l["foca_id"]);
            IdModulo = l["foca_modu_id"] is DBNull ? -1 : Convert.ToInt32(l["foca_modu_id"]);
            IdAcao = l["foca_acao_id"] is DBNull ? 1 : Convert.ToInt32(l["foca_acao_id"]);
            this.IsVisible = Convert.ToBoolean(l["flmo_ativo"]);
            if (IdModulo > 0 && IdAcao > 0)
            {
                if (!await DraroVio.AccessControl.User.CheckPermission(IdModulo, IdAcao))
                {
                    this.IsVisible = false;
                }
            }
            // A hint or pattern set before this call is kept, and the row only fills them when
            // they are empty.
            if (String.IsNullOrEmpty(Dica))
            {
                Dica = l["foca_dica"] is DBNull ? null : Convert.ToString(l["foca_dica"]);
            }
            
            if (String.IsNullOrEmpty(ExpressaoRegularValidacao))
            {
                ExpressaoRegularValidacao = l["foca_expressao_regular"] is DBNull ? null : Convert.ToString(l["foca_expressao_regular"]);
            }
        }
        /// <summary>
        /// Salvar, Atualizar and Popular do nothing here; subclasses give them their behavior.
        /// </summary>
        public virtual async Task Salvar(Data dados, int idRegistro)
        {
        }

        public virtual async Task Atualizar(Data dados, int idRegistro)
        {
        }

        public virtual async Task Popular()
        {
        }
        /// <summary>
        /// Needs ControlePrincipal, so at least one control must have been added. Invalid fields
        /// get a light red background and valid ones get white; the valid branch reads Invalido
        /// again and returns true.
        /// </summary>
        public virtual async Task<Boolean> Validar()
        {
            if (this.Invalido)
            {
                ControlePrincipal.BackgroundColor = Color.FromHex("#f6d5d5");
                return false;
            }
            else
            {
                ControlePrincipal.BackgroundColor = Color.White;
                return !Invalido;
            }
        }
   }
}
