/*
 * Combo box form field whose items are loaded by name once the control gets a parent; it exposes
 * the chosen item's Id as its value. Items arrive asynchronously in OnParentSet, so a value
 * assigned before loading is held in valorPendente and applied once the list exists. Selection
 * changes are forwarded through OnComboChanged with the value as a string.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Syncfusion.SfAutoComplete.XForms;
using DraroVio.UI.SyncFusion;
using static DraroVio.UI.Form.CampoCodigoBarras;
using DraroVio.UI.Form;

using static Syncfusion.SfAutoComplete.XForms.SfAutoComplete;
using System.Linq;

namespace DraroVio.UI.Form
{
    public class CampoComboBox : FormCampo
    {
        public YsSFAutoComplete cmb;

        /// <summary>
        /// Holds a value assigned while cmb.DataSource is still null; any assignment made after the
        /// source exists clears it.
        /// </summary>
        private object valorPendente;

        public event EventHandler<string> OnComboChanged;

        public string DataSource { get; set; }

        public CampoComboBox(string rotulo = "", bool obrigatorio = false)
        {

            cmb = new YsSFAutoComplete(YsSFAutoComplete.Tipo.Combobox);

            if (!string.IsNullOrEmpty(rotulo))
            {
                cmb.Rotulo = rotulo + (obrigatorio ? " *" : "");
            }
            cmb.Obrigatorio = obrigatorio;
            cmb.ComboSelectionChanged = ComboSelectionChanged;

            this.AddControl(cmb);
        }
        private void ComboSelectionChanged(object sender, EventArgs e)
        {
            // A null Valor, from no selection or from the default item, is sent as an empty
            // string.
            var teste = Valor == null ? string.Empty : Valor.ToString();

            if (this.OnComboChanged != null)
                this.OnComboChanged(this, teste);
        }
        protected override async void OnParentSet()
        {
            base.OnParentSet();

            // With no DataSource name nothing is loaded, and a pending value is never applied.
            if (DataSource != null)
            {
                cmb.DataSource = await DataSourceUtil.ObterDataSource(DataSource, false, "[NENHUM]");

                cmb.ItemDisplayBinding = "Descricao";

                // The load is awaited above, so the pending value is matched against items that
                // already exist.
                if (valorPendente != null)
                    Valor = valorPendente;
            }
        }

        public override object Valor
        {
            get
            {
                if (this.cmb.SelectedItem == null)
                    return null;

                if (this.cmb.SelectedItem.ToString() == "")
                    return null;

                // An item flagged Default reads as no value, the same as no selection.
                if (((CampoComboBoxItem)cmb.SelectedItem).Default)
                    return null;

                if (cmb.SelectedItem != null && cmb.SelectedItem is CampoComboBoxItem)
                    return ((CampoComboBoxItem)cmb.SelectedItem).Id;

                return null;
            }

            set
            {
                // Before the items load the value is only stored; after loading it is matched at
                // once.
                valorPendente = cmb.DataSource == null ? value : null;

                if (cmb.DataSource != null && value != null)
                {
                    // Ids are compared as strings, so an int 5 and a string "5" select the same
                    // item; with no match the selection is cleared.
                    CampoComboBoxItem valorSelecionado = ((IEnumerable<CampoComboBoxItem>)(object)cmb.DataSource)
                                        .Where(x => x.Id.ToString() == value.ToString())
                                        .FirstOrDefault();
                    if (valorSelecionado != null)
                        cmb.SelectedItem = valorSelecionado;
                    else
                        cmb.SelectedItem = null;
                }
                else if (value == null)
                    cmb.SelectedItem = null;
            }
        }
    }

    public class CampoComboBoxItem
    {
        public object Id { get; set; }
        public string Descricao { get; set; }
        /// <summary>
        /// When true, the item acts as a placeholder and Valor returns null for it.
        /// </summary>
        public bool Default { get; set; }
    }
}
