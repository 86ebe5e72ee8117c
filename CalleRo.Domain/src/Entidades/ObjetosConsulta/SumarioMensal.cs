/*
 * Holds the summary of one unit for one month: present and future factors, probability, severity,
 * class, and the counts of past, present and future items.
 */
using System;

namespace CalleRo.Domain.Entidades.ObjetosConsulta
{
    public class SumarioMensal
    {
        public int Unidade { get; set; }
        public DateTime MesAno { get; set; }
        public double FatorPresente { get; set; }
        public double FatorFuturo { get; set; }
        public int Probabilidade { get; set; }
        public int Severidade { get; set; }
        public int Classe { get; set; }
        public int QtdePresente { get; set; }
        public int QtdeFuturo { get; set; }
        public int QtdePassado { get; set; }
    }
}
