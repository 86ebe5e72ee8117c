/*
 * Event payload pairing a JustificativaAlteracao with the LinhaGrid row it concerns.
 */
using CalleRo.Domain.Entidades;
using System;

namespace CalleRo.PCL.EvenArgs
{
    public class JustificativaEventArgs : System.EventArgs
    {
        public JustificativaEventArgs()
        {
            // The justification starts as a new instance, so handlers get a non-null object unless
            // the property is later reassigned.
            Justificativa = new JustificativaAlteracao();
        }

        public JustificativaAlteracao Justificativa { get; set; }
        public LinhaGrid LinhaDoGrid { get; set; }
    }
}
