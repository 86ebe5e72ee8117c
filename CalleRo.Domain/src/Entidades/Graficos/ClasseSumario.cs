/*
 * Groups monthly summaries under one class number and date. The constructor starts Sumarios as an
 * empty list, so callers can add to it without a null check.
 */
using CalleRo.Domain.Entidades.ObjetosConsulta;
using System;
using System.Collections.Generic;

namespace CalleRo.Domain.Entidades.Graficos
{
    public class ClasseSumario
    {
        public ClasseSumario()
        {
            Sumarios = new List<SumarioMensal>();
        }
        public int Classe { get; set; }
        public DateTime Data { get; set; }
        public List<SumarioMensal> Sumarios { get; set; }
        
    }
}
