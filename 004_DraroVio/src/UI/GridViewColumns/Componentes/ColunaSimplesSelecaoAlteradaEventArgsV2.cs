using System;

namespace DraroVio.UI.GridViewColumns.Componentes
{
	/// <summary>
	/// Evento de seleção alterada
	/// </summary>
	public class ColunaSimplesSelecaoAlteradaEventArgsV2 : EventArgs
	{
        /// <summary>
        /// Se True, foi um clique. Se False, foi selecionado e manteve pressionado (tap + hold)
        /// </summary>
        public Boolean FoiClique { get; set; }
    }
}
