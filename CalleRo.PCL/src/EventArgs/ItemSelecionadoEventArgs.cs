/*
 * Event payload carrying a selected item as an untyped object, which handlers must cast.
 */
using System;


namespace CalleRo.PCL.EvenArgs
{
    public class ItemSelecionadoEventArgs : System.EventArgs
    {
        public object ItemSelecionado { get; set; }

    }
}
