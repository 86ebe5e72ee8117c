/*
 * Plain data holder for a task title, two risk totals, two maximum risk values, an improvement
 * figure and a date, with no logic or storage attributes.
 */
using System;
using CalleRo.Domain.Entidades;


namespace CalleRo.Domain.Entidades
{
    public class TarefaTeste
    {
        public string Titulo { get; set; }
        public int RiscoTotal1 { get; set; }
        public int RiscoTotal2 { get; set; }
        public int Melhoria { get; set; }
        public int MaxRisco1 { get; set; }
        public int MaxRisco2 { get; set; }
        public DateTime Data { get; set; }
    }
}
