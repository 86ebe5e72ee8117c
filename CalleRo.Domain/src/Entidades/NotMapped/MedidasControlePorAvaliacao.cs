/*
 * Links an Avaliacao string to integer Controle and Qualidade values, with no storage or
 * serialization attributes.
 */
using System;

namespace CalleRo.Domain.Entidades.NotMapped
{
    public class MedidasControlePorAvaliacao
    {
        public String Avaliacao { get; set; }
        public int Controle { get; set; }
        public int Qualidade { get; set; }
        public MedidasControlePorAvaliacao() { }
    }
}
