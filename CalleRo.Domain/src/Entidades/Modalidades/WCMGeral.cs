/*
 * Bundles the WCM category, Perigo, matrix, variable, option, assessment, task and result lists
 * into one object. The constructor creates none of them, so all start null.
 */
using System.Collections.Generic;

namespace CalleRo.Domain.Entidades.Modalidades
{
    public class WCMGeral
    {
        public WCMGeral() { }
        public List<CategoriaEventoIndesejado> CategoriasPerigo { get; set; }
        public List<Perigo> Perigos { get; set; }
        public List<MatrizRisco> MatrizesRisco { get; set; }
        public List<VariavelRisco> VariaveisRisco { get; set; }
        public List<OpcaoVariavelRisco> OpcoesVariaveisRisco { get; set; }
        public List<MotivoPrediction> Motivos { get; set; }
        public List<WCMAssessment> Assessments { get; set; }
        public List<WCMVariavelAssessment> OpcoesAssessments { get; set; }
        public List<ControleTarefaAssessment> ControlesTarefa { get; set; }
        public List<TarefaWCM> ComplementosTarefa { get; set; }
        public List<ResultadoAssessmentUnidade> Resultados {get;set;}
        /// <summary>
        /// Typed as IEnumerable rather than List, so a deferred LINQ query assigned here runs again
        /// each time it is enumerated.
        /// </summary>
        public IEnumerable<string> Inconsistencias { get; set; }      
    }
}
