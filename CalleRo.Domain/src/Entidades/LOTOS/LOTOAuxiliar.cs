/*
 * Holds one auxiliary option for an energy type. Its three boolean flags mark whether it is
 * offered as a location, a method or an observation.
 */
using System;

namespace CalleRo.Domain.Entidades.LOTOS
{
    public class LOTOAuxiliar
    {
        public int OID { get; set; }
        public string Descricao { get; set; }
        public int Energia { get; set; }
        public bool TipoLocal { get; set; }
        public bool TipoMetodo { get; set; }
        public bool TipoObservacao { get; set; }
        public DateTime SYNC_DATE { get; set; }
        public string GCRecord { get; set; }
    }
}
