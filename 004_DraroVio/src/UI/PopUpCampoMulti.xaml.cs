/*
 * Shows a popup form that hosts a list of FormCampo views, optionally fills them from a row,
 * validates them and hands their values back through an event. The constructor adds the given
 * fields to the main layout. On appearing, Popular copies DataRow into them unless Acao is Salvar.
 * Saving runs ValidarCampos, then ObterCamposValores gathers every field into Dados keyed by its
 * Name, and the event matching Acao fires before the popup closes. obterFormCampo and
 * SetarPropriedades build a field from a configuration DataRow, whose fcmc_campo_db column becomes
 * the field's Name and so its key in Dados.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfAutoComplete.XForms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio;
using DraroVio.UI.Form;
using OblaTra.Client;
using OblaTra.Common;
using static DraroVio.UI.Form.YsCampoMultiV2;

namespace DraroVio.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpCampoMulti
    {
        /// <summary>
        /// Optional owning component; its Populado flag is set to true after Popular and back to
        /// false when the popup disappears.
        /// </summary>
        public YsCampoMultiV2 Componente { get; set; }
        /// <summary>
        /// Decimal places passed to CampoMoeda fields built by obterFormCampo; the field's own
        /// setting is only overridden when this differs from 2.
        /// </summary>
        public int CasasDecimais { get; set; } = 2;
        /// <summary>
        /// Chooses which event btnSalvar_Clicked raises and which identifier column
        /// ObterCamposValores copies from DataRow.
        /// </summary>
        public enum Acoes
        {
            Salvar,
            Editar,
            EditarNaoSalvo
        }
        /// <summary>
        /// Must be set before the popup appears, since OnAppearing reads it to decide whether to
        /// fill the fields from DataRow.
        /// </summary>
        public Acoes Acao { get; set; }

        /// <summary>
        /// Only the one event matching Acao is raised per save, and each receives the same Dados
        /// instance.
        /// </summary>
        public event EventHandler<Dictionary<string, object>> OnSaved;
        public event EventHandler<Dictionary<string, object>> OnUpdated;
        public event EventHandler<Dictionary<string, object>> OnUpdatedNotSaved;

        private StackLayout stack = new StackLayout();
        /// <summary>
        /// Reused across saves: keys are overwritten field by field, so a dictionary passed to an
        /// earlier handler changes if the popup saves again.
        /// </summary>
        private Dictionary<string, object> Dados = new Dictionary<string, object>();

        /// <summary>
        /// Source row for editing; with Editar or EditarNaoSalvo it must be set before the popup
        /// appears and must hold Id or TempId respectively.
        /// </summary>
        public Dictionary<string, object> DataRow;
        private Dictionary<string, List<Dictionary<string, object>>> Campos;

        /// <summary>
        /// CasasDecimais is stored before the fields are added; Componente may be left null.
        /// </summary>
        public PopUpCampoMulti(List<FormCampo> SourceModal, string Titulo, int CasasDecimais = 2, YsCampoMultiV2 Componente = null)
        {
            InitializeComponent();
            this.Componente = Componente;
            this.Titulo.Text = Titulo;
            this.CasasDecimais = CasasDecimais;
            this.MontaCampos(SourceModal);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Both Editar and EditarNaoSalvo fill the fields; Salvar opens with whatever values
            // the fields already hold.
            if (Acao != Acoes.Salvar)
            {
                this.Popular(DataRow);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Every child is cast to FormCampo, so main must only contain FormCampo views for this
            // loop to succeed.
            foreach (View item in main.Children)
            {
                ((FormCampo)item).Valor = string.Empty;
            }

            // Componente is optional in the constructor, so it is only updated when present.
            if (Componente != null)
                Componente.Populado = false;
        }

        private void MontaCampos(List<FormCampo> SourceModal)
        {

            // Null entries are skipped, such as the null obterFormCampo returns for an unknown
            // type, so the popup shows only the fields that were built.
            foreach (var contentView in SourceModal)
            {
                if (contentView != null)
                {
                    this.main.Children.Add(contentView);
                }
            }
        }


        /// <summary>
        /// Every field's Name must be a key in row, because the dictionary indexer is used directly
        /// and throws on a missing key. A null value leaves the field unchanged.
        /// </summary>
        private void Popular(Dictionary<string, object> row)
        {
            if (row != null)
            {
                foreach (var item in this.main.Children)
                {
                    FormCampo campo = (FormCampo)item;

                    if (row[campo.Name] != null)
                    {
                        campo.Valor = row[campo.Name];
                    }   
                }
            }

            // Runs even when row is null, so the component is marked populated although no field
            // was filled.
            if (Componente != null)
                Componente.Populado = true;
        }

        #region Eventos

        private async void btnCancelar_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// If validation fails the popup stays open, and nothing is collected or raised.
        /// </summary>
        private async void btnSalvar_Clicked(object sender, EventArgs e)
        {
            bool validado = await ValidarCampos();

            if (validado)
            {
                // Values are gathered before the event fires, so handlers see the current contents
                // of every field.
                ObterCamposValores();
                if (Acao == Acoes.Salvar)
                {
                    OnSaved?.Invoke(this, Dados);
                }
                else if (Acao == Acoes.Editar)
                {
                    OnUpdated?.Invoke(this, Dados);
                }
                else
                {
                    OnUpdatedNotSaved?.Invoke(this, Dados);
                }
                
                await PopupNavigation.Instance.PopAsync();

            }
        }
        #endregion 

        #region Metodos

        /// <summary>
        /// Builds one field from a configuration row by matching fcmc_tipo against the supported
        /// type names; any other type yields null. Each branch passes the label and required flag
        /// to the constructor and then runs SetarPropriedades.
        /// </summary>
        private FormCampo obterFormCampo(DataRow l)
        {
            string tipoCampo = l["fcmc_tipo"].ToString();
            if (tipoCampo == "CampoTextoSimples")
            {
                var CampoSimples = new CampoTextoSimples(l["fcmc_rotulo"].ToString(), Convert.ToBoolean(l["fcmc_obrigatorio"]), false);

                // A DBNull maximum length leaves the field's default in place; otherwise the value
                // is converted to int. For example, 50 sets MaxLength to 50.
                object maxlength = l["fcmc_maxlength"] == DBNull.Value ? null : l["fcmc_maxlength"];
                if (maxlength != null)
                    CampoSimples.MaxLength = Convert.ToInt32(maxlength);

                SetarPropriedades(l, CampoSimples);
                return CampoSimples;
            }
            else if (tipoCampo == "CampoTextoMultilinha")
            {
                var CampoTextoMultilinha = new CampoTextoMultilinha(l["fcmc_rotulo"].ToString(), Convert.ToBoolean(l["fcmc_obrigatorio"]));
                SetarPropriedades(l, CampoTextoMultilinha);
                return CampoTextoMultilinha;
            }
            else if (tipoCampo == "CampoEmail")
            {
                var CampoEmail = new CampoEmail(l["fcmc_rotulo"].ToString(), Convert.ToBoolean(l["fcmc_obrigatorio"]));

                object maxlength = l["fcmc_maxlength"] == DBNull.Value ? null : l["fcmc_maxlength"];
                if (maxlength != null)
                    CampoEmail.MaxLength = Convert.ToInt32(maxlength);

                this.SetarPropriedades(l, CampoEmail);
                return CampoEmail;
            }
            else if (tipoCampo == "CampoCnpjCpf")
            {
                var CampoCnpjCpf = new CampoCnpjCpf(l["fcmc_rotulo"].ToString(), Convert.ToBoolean(l["fcmc_obrigatorio"]));

                object maxlength = l["fcmc_maxlength"] == DBNull.Value ? null : l["fcmc_maxlength"];
                if (maxlength != null)
                    CampoCnpjCpf.MaxLength = Convert.ToInt32(maxlength);

                SetarPropriedades(l, CampoCnpjCpf);
                return CampoCnpjCpf;
            }
            else if (tipoCampo == "CampoTelefone")
            {
                var CampoTelefone = new CampoTelefone(l["fcmc_rotulo"].ToString(), Convert.ToBoolean(l["fcmc_obrigatorio"]));

                object maxlength = l["fcmc_maxlength"] == DBNull.Value ? null : l["fcmc_maxlength"];
                if (maxlength != null)
                    CampoTelefone.MaxLength = Convert.ToInt32(maxlength);

                SetarPropriedades(l, CampoTelefone);
                return CampoTelefone;
            }
            else if (tipoCampo == "CampoComboBox")
            {
                var ComboBox = new CampoComboBox(l["fcmc_rotulo"].ToString(), Convert.ToBoolean(l["fcmc_obrigatorio"]));

                SetarPropriedades(l, ComboBox);
                // The data source is assigned after SetarPropriedades, and DBNull maps to null.
                ComboBox.DataSource = l["fcmc_datasource"] is DBNull ? null : l["fcmc_datasource"].ToString();
                return ComboBox;
            }
            else if (tipoCampo == "CampoCep")
            {
                var campo = new CampoCep(l["fcmc_rotulo"].ToString(), Convert.ToBoolean(l["fcmc_obrigatorio"]));

                object maxlength = l["fcmc_maxlength"] == DBNull.Value ? null : l["fcmc_maxlength"];
                if (maxlength != null)
                    campo.MaxLength = Convert.ToInt32(maxlength);

                SetarPropriedades(l, campo);

                return campo;
            }
            else if (tipoCampo == "CampoMoeda")
            {

                var campo = new CampoMoeda(l["fcmc_rotulo"].ToString(), Convert.ToBoolean(l["fcmc_obrigatorio"]));

                object maxlength = l["fcmc_maxlength"] == DBNull.Value ? null : l["fcmc_maxlength"];
                if (maxlength != null)
                    campo.MaxLength = Convert.ToInt32(maxlength);

                if (CasasDecimais != 2)
                {
                    campo.CasasDecimais = CasasDecimais;
                }

                SetarPropriedades(l, campo);
                return campo;
            }
            else if (tipoCampo == "CampoNumero")
            {
                var campo = new CampoNumero(l["fcmc_rotulo"].ToString(), Convert.ToBoolean(l["fcmc_obrigatorio"]));

                object maxlength = l["fcmc_maxlength"] == DBNull.Value ? null : l["fcmc_maxlength"];
                if (maxlength != null)
                    campo.MaxLength = Convert.ToInt32(maxlength);

                SetarPropriedades(l, campo);
                return campo;
            }
            else if (tipoCampo == "CampoData")
            {

                var campo = new CampoData(l["fcmc_rotulo"].ToString(), Convert.ToBoolean(l["fcmc_obrigatorio"]));
                SetarPropriedades(l, campo);
                return campo;
            }
            else if (tipoCampo == "CampoDataHora")
            {
                var campo = new CampoDataHora(l["fcmc_rotulo"].ToString(), Convert.ToBoolean(l["fcmc_obrigatorio"]));
                SetarPropriedades(l, campo);
                return campo;
            }
            else if (tipoCampo == "CampoCodigoBarras")
            {
                var campo = new CampoCodigoBarras(l["fcmc_rotulo"].ToString(), Convert.ToBoolean(l["fcmc_obrigatorio"]));
                SetarPropriedades(l, campo);
                return campo;
            }
            else if (tipoCampo == "CampoEscolha")
            {
                var campo = new CampoEscolha(l["fcmc_rotulo"].ToString(), Convert.ToBoolean(l["fcmc_obrigatorio"]));
                SetarPropriedades(l, campo);
                campo.DataSource = l["fcmc_datasource"] is DBNull ? null : l["fcmc_datasource"].ToString();
                return campo;
            }
            return null;
        }

        /// <summary>
        /// Copies the shared column values onto an already built field. Name and CampoDB both come
        /// from fcmc_campo_db, so that column decides the key under which the field's value is read
        /// in Popular and written in ObterCamposValores.
        /// </summary>
        private void SetarPropriedades(DataRow l, FormCampo campo)
        {
            campo.Rotulo = l["fcmc_rotulo"].ToString();
            campo.Obrigatorio = Convert.ToBoolean(l["fcmc_obrigatorio"]);
            campo.IdFormCampo = Convert.ToInt32(l["fcmc_id"]);
            campo.CampoDB = l["fcmc_campo_db"] is DBNull ? null : Convert.ToString(l["fcmc_campo_db"]);
            campo.Name = l["fcmc_campo_db"] is DBNull ? null : Convert.ToString(l["fcmc_campo_db"]);
            campo.Tipo = l["fcmc_tipo"].ToString();
            // A hint already set by the field's constructor is kept; the column is only used when
            // the hint is null or empty.
            if (string.IsNullOrEmpty(campo.Dica))
            {
                campo.Dica = l["fcmc_dica"] is DBNull ? null : Convert.ToString(l["fcmc_dica"]);
            }

        }

        /// <summary>
        /// Writes each field's value into Dados under its Name, then adds the identifier that lets
        /// the caller find the edited row.
        /// </summary>
        private void ObterCamposValores()
        {

            foreach (FormCampo item in this.main.Children)
            {
                // Date fields are stored as text in day/month/four-digit-year form rather than as
                // a date object; a null value stays null.
                if (item is CampoData)
                {
                    if (item.Valor != null)
                    {
                        Dados[item.Name] = Convert.ToDateTime(item.Valor).ToString("dd/MM/yyyy");
                    }
                    else
                    {
                        Dados[item.Name] = null;
                    }
                }
                else
                {
                    Dados[item.Name] = item.Valor;
                }
            }

            // Only the mode's own key is added: EditarNaoSalvo gets TempId and Editar gets Id.
            // Salvar adds neither.
            if (Acao == PopUpCampoMulti.Acoes.EditarNaoSalvo)
            {
                Dados["TempId"] = DataRow["TempId"];
            }

            if (Acao == PopUpCampoMulti.Acoes.Editar)
            {
                Dados["Id"] = DataRow["Id"];
            }
        }


        /// <summary>
        /// Every field is validated, even after one fails, so each invalid field can show its own
        /// error; fields are awaited one at a time in layout order.
        /// </summary>
        public async Task<bool> ValidarCampos()
        {
            bool valido = true;
            FormCampo controleFocus = null;

            foreach (var item in this.main.Children)
            {
                FormCampo campo = (FormCampo)item;

                // Fields whose Tipo is CampoMulti are not validated here.
                if (campo.Tipo == "CampoMulti")
                {
                    continue;
                }

                bool campoValido = await campo.Validar();
                if (!campoValido)
                {
                    // Only the first invalid field in layout order is kept, so focus lands on the
                    // topmost error.
                    if (controleFocus == null)
                    {
                        controleFocus = campo;
                    }
                    valido = false;
                }
            }

            if (!valido && controleFocus != null)
            {
                controleFocus.ControlePrincipal.Focus();
            }

            return valido;
        }

        /// <summary>
        /// Busca um campo (View) pelo nome
        /// </summary>
        /// <param name="nome">Nome do campo a ser procurado</param> 
        public FormCampo BuscaCampo(string nome)
        {
            FormCampo retorno = null;
            foreach (FormGrupo grupo in main.Children)
            {
                foreach (FormCampo campo in grupo.Campos)
                {
                    if (campo.Name == nome)
                    {
                        retorno = campo;
                    }
                }
            }
            return retorno;
        }

        #endregion
    }
}
