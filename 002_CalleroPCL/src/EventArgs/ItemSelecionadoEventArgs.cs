using System;


namespace CalleRo.PCL.EventArgs
{
    public class ItemSelecionadoEventArgs : System.EventArgs
    {
        /// <summary>
        /// Typed as object, so handlers must cast to the expected type.
        /// </summary>
        public object ItemSelecionado { get; set; }

    }
}
