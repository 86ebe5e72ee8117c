/*
 * Holds two lists of ID and date pairs, one for superior units and one for mappable units. The
 * constructor starts both as empty lists, so they can be filled without null checks.
 */
using System;
using System.Collections.Generic;

namespace CalleRo.Domain.Entidades.Not_Mapped
{
    public class FiltroUnidade
    {
        public List<WSIDDATE> Superiores { get; set; }
        public List<WSIDDATE> Mapeaveis { get; set; }

        public FiltroUnidade()
        {
            Superiores = new List<WSIDDATE>();
            Mapeaveis = new List<WSIDDATE>();
        }
    }

    public class WSIDDATE
    {
        public int ID { get; set; }
        public DateTime DATA { get; set; }
    }
}
