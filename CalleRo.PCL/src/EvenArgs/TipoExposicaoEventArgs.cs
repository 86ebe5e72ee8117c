/*
 * Event payload carrying a single selected integer value for subscribers.
 */
using System;

namespace CalleRo.PCL.EvenArgs
{
    public class TipoExposicaoEventArgs : System.EventArgs
    {
        public int ValorSelecionado {
            get; set;
        }
    }
}
