/*
 * Gathers many typed record lists, plus three lists of inconsistency messages, into one object, so
 * a whole set can be passed along or serialized in a single call.
 */
using CalleRo.Domain.Entidades.Quantitativo;
using System.Collections.Generic;

namespace CalleRo.Domain.Entidades.Modalidades
{
    public class SELSAVIOGeral
    {
        /// <summary>
        /// The constructor creates none of the lists, so every property is null until assigned.
        /// Code that reads a list it did not fill must check for null first.
        /// </summary>
        public SELSAVIOGeral() { }

        public List<Mapeamento> Avaliacoes { get; set; }
        public List<MedidaControle> MedidasControle { get; set; }
        public List<OrigensPerigo> OrigensPerigo { get; set; }
        public List<Energia> Energias { get; set; }
        public List<CondicoesPerigosa> CondicoesPerigosas { get; set; }
        public List<CondicoesOperacao> CondicoesOperacao { get; set; }
        public List<Ambiente> Ambientes { get; set; }
        public List<Agente> Agentes { get; set; }
        public List<EventosIndesejado> EventosIndesejados { get; set; }
        public List<LesoesDano> LesoesDanos { get; set; }
        public List<Dominio> Dominios { get; set; }
        public List<EficaciasControle> EficaciasControle { get; set; }
        public List<QualidadesControle> QualidadesControle { get; set; }
        public List<ConscienciasPerigo> ConscienciasPerigo { get; set; }
        public List<Abrangencia> Abrangencias { get; set; }
        public List<TemposExposicao> TemposExposicao { get; set; }
        public List<ClasseExposicao> ClassesExposicao { get; set; }
        public List<IntensidadesExposicao> IntensidadesExposicao { get; set; }
        public List<Incidencia> Incidencias { get; set; }
        public List<Temporalidade> Temporalidades { get; set; }
        public List<TiposExposicao> TiposExposicao { get; set; }
        public List<Consequencia> Consequencias { get; set; }
        public List<PessoasExposta> PessoasExpostas { get; set; }
        public List<Probabilidade> Probabilidades { get; set; }
        public List<Severidade> Severidades { get; set; }
        public List<ClassesRisco> ClassesRisco { get; set; }
        /// <summary>
        /// Sumario holds ResultadoMapeamentoUnidade items, and its property name differs from its
        /// type name, so search by type when tracing its use.
        /// </summary>
        public List<ResultadoMapeamentoUnidade> Sumario { get; set; }
        public List<MedicaoQuanti> MedicoesQuanti { get; set; }
        /// <summary>
        /// These three lists hold plain text messages rather than records, kept apart as
        /// InconsistenciasAvaliacoes, InconsistenciasJustificativas and InconsistenciasMedidas.
        /// </summary>
        public List<string> InconsistenciasAvaliacoes { get; set; }
        public List<string> InconsistenciasJustificativas { get; set; }
        public List<string> InconsistenciasMedidas { get; set; }
    }
}
