/*
 * Event payload carrying a Unidade instance through its Estrutura property.
 */
using System;

namespace CalleRo.PCL.EvenArgs
{
    public class MenuInicialEventArgs : System.EventArgs
    {
        public Unidade Estrutura { get; set; }
    }
}
