/*
 * Event data that carries a raw response string and a SyncDownload result to handlers.
 */
using CalleRo.Domain.Entidades.Sincronismo;
using System;

namespace CalleRo.Domain.EventArgs
{
    public class SyncEventArgs : System.EventArgs
    {
        public string ResultResponse { get; set; }

        public SyncDownload Resultado { get; set; }
    }
}
