using System.Collections.Generic;

namespace CalleRo.Domain.Entidades
{
    /// <summary>
    /// Entidade para desserializar o arquivo de configuração que é enviado pela operação mobile em formato Json.
    /// </summary>
    public class ConfiguracaoRootObject
    {
        /// <summary>
        /// Absent JSON keys leave Variaveis and Controles null and the flags false, so readers must
        /// check before use.
        /// </summary>
        public Variaveis Variaveis { get; set; }

        public List<ControleConfiguracao> Controles { get; set; }

        public bool SELSAVIO { get; set; }
        public bool AssessmentWCM { get; set; }
        public bool AssessmentWCMOpcoes { get; set; }
        public bool PredictionWCM { get; set; }

        public string BowtieLoginURL { get; set; }
        public string BowtieTarefasGetURL { get; set; }
        public string BowtieTarefasPostURL { get; set; }
        public string BowtieParametros { get; set; }

        public bool QuantiHabilitado { get; set; }
        public string LOTOParametros { get; set; }

    }
}
