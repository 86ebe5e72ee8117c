/*
 * Holds one machine of a unit with its description, active flag (kept as text), current LOTO
 * reference, sync date, action and GCRecord.
 */
using System;

namespace CalleRo.Domain.Entidades.LOTOS
{
    public class Maquina
    {
        public int OID { get; set; }
        public string Descricao { get; set; }
        public string Ativo { get; set; }
        public int Unidade { get; set; }
        public int LOTOAtual { get; set; }
        public DateTime SYNC_DATE { get; set; }
        public string Acao { get; set; }
        public string GCRecord { get; set; }
    }
}
