using System;

namespace DraroVio
{
    /// <summary>
    /// Raised when a row's selection marker changes (UI and report grids).
    /// </summary>
    public class ColunaSimplesSelecaoAlteradaEventArgs : EventArgs
    {
        /// <summary>True when a tap changed it, false when a binding or a long press did.</summary>
        public bool FoiClique { get; set; }
    }
}
