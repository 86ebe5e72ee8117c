/*
 * Holds one chart point: present and future counts for a date, with a label.
 */
using System;

namespace CalleRo.Domain.Entidades.Graficos
{
    public class OxyItem
    {
        public int Presente { get; set; }
        public int Futuro { get; set; }
        public DateTime Data { get; set; }
        public string Legenda { get; set; }
    }
}
