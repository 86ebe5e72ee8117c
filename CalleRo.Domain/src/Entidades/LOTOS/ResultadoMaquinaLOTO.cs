/*
 * Pairs a machine with its LOTO map, if it has one, including the map's issue date and issuing
 * user.
 */
using System;

namespace CalleRo.Domain.Entidades.LOTOS
{
    public class ResultadoMaquinaLOTO
    {
        public int OIDMaquina { get; set; }
        public string DescricaoMaquina { get; set; }
        public string AtivoMaquina { get; set; }
        public int OIDLOTO { get; set; }
        public string MobileIDLOTO { get; set; }
        public DateTime DataEmissaoLOTO { get; set; }
        public string UsuarioEmissaoLOTO { get; set; }
        public bool ContemLoto
        {
            get
            {
                // A LOTO counts as present when it has a server OID or a local MobileID. An
                // unsynced map with OID 0 but a MobileID still returns true.
                return OIDLOTO != 0 || !String.IsNullOrEmpty(MobileIDLOTO);
            }
        }
    }
}
