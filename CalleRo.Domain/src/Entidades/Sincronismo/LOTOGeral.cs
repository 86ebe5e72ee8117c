/*
 * Bundles the LOTO data of a sync: maps, locks, energy types, auxiliary options, machines and a
 * list of inconsistency messages.
 */
using System;
using System.Collections.Generic;
using CalleRo.Domain.Entidades.LOTOS;

namespace CalleRo.Domain.Entidades.Sincronismo
{
    public class LOTOGeral
    {
        public List<LOTO> LOTOs { get; set; }
        public List<BloqueioLOTO> Bloqueios { get; set; }
        public List<EnergiaLOTO> Energias { get; set; }
        public List<LOTOAuxiliar> Auxiliares { get; set; }
        public List<Maquina> Maquinas { get; set; }
        public List<String> Inconsistencias { get; set; }
    }
}
