/*
 * Holds one row of an assessment grid for a unit and hazard, with risk totals before and after
 * controls, their display colours and texts. The two computed descriptions pick either the numeric
 * total or a text description, based on UtilizarVariaveis.
 */
namespace CalleRo.Domain.Entidades.AssessmentWCM.Grids
{
    /// <summary>
    /// Classe que define o Grid de avaliação de um tipo de risco assessment
    /// </summary>
    public class ResultadoAssessmentUnidadeConsulta
    {
        public int Unidade { get; set; }
        public int Perigo { get; set; }
        public int OIDWCMAssessment { get; set; }
        public string DiretorioImagem { get; set; }
        public string EventoIndesejadoDescricao { get; set; }
        public double TotalAntes { get; set; }
        public double TotalDepois { get; set; }
        public string RiscoAntesCorFundo { get; set; }
        public string RiscoDepoisCorFundo { get; set; }
        public string RiscoAntesCorTexto { get; set; }
        public string RiscoDepoisCorTexto { get; set; }
        public bool UtilizarVariaveis { get; set; }
        public string DescricaoAntes { get; set; }
        public string DescricaoDepois { get; set; }

        public string DescricaoRiscoAntes
        {
            get
            {
                // When UtilizarVariaveis is false, the before total is shown as a number, so
                // TotalAntes 12.5 gives "12.5" in the current culture's format. Otherwise
                // DescricaoAntes is returned as stored, even if it is null.
                if (!this.UtilizarVariaveis)
                    return this.TotalAntes.ToString();
                return this.DescricaoAntes;
            }
        }

        public string DescricaoRiscoDepois
        {
            get
            {
                // Makes the same choice for the after side, using TotalDepois or DescricaoDepois.
                if (!this.UtilizarVariaveis)
                    return this.TotalDepois.ToString();
                return this.DescricaoDepois;
            }
        }
    }
}
