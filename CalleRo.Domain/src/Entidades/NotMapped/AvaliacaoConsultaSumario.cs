/*
 * Attribute-free result row that pairs the Probabilidade, Severidade and Risco texts with their
 * background and text colors. It also carries the identifying numbers and the Hierarquia, Tarefa,
 * Condicao and Evento strings.
 */
namespace CalleRo.Domain.Entidades.NotMapped
{
    public class AvaliacaoConsultaSumario
    {
        public int OIDAvaliacao{get;set;}
        public int OIDMapeamento{get;set;}
        public int Unidade{get;set;}
        public string Hierarquia{get;set;}
        public string Tarefa{get;set;}
        public string Condicao{get;set;}
        public string Evento{get;set;}
        public string Probabilidade{get;set;}
        /// <summary>
        /// No default colors are set here, unlike MatrizRisco, so unset colors stay null.
        /// </summary>
        public string ProbabilidadeCorFundo{get;set;}
        public string ProbabilidadeCorTexto{get;set;}
        public string Severidade{get;set;}
        public string SeveridadeCorFundo{get;set;}
        public string SeveridadeCorTexto{get;set;}
        public string Risco{get;set;}
        public string RiscoCorFundo{get;set;}
        public string RiscoCorTexto { get; set; }

        public AvaliacaoConsultaSumario() { }
    }
}
