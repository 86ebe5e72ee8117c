/*
 * Carries a unit's risk evolution: its full hierarchy, monthly summaries, risk matrix classes,
 * yearly targets and a probability-by-severity matrix, with a status message. The empty
 * constructor leaves every list null.
 */
using System.Collections.Generic;
using CalleRo.Domain.Entidades.Not_Mapped;

namespace CalleRo.Domain.Entidades.ObjetosConsulta
{
    public class EvolucaoSELSAVIO
    {
        public EvolucaoSELSAVIO()
        {
            
        }

        public string StatusMessage
        {
            get;
            set;
        }
        public int Unidade { get; set; }
        public string HierarquiaCompleta { get; set; }
        public List<SumarioMensal> Sumarios { get; set; }
        public List<MatrizRisco> Classes { get; set; }
        public List<Meta> Metas { get; set; }
        public List<MatrizDiferencial> MatrizPxS { get; set; }
    }
}
