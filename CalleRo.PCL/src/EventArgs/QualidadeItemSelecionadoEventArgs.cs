/*
 * Event payload carrying a selected QualidadesControle along with an integer index held separately
 * from that selection.
 */
using CalleRo.Domain.Entidades;
using System;

namespace CalleRo.PCL.EvenArgs
{
    public class QualidadeItemSelecionadoEventArgs : System.EventArgs
    {
        public QualidadesControle QualidadeSelecionada { get; set; }
        public int IndexAnterior { get; set; }
    }
}
