/*
 * Plain record with an integer id and one boolean flag for each named variable, plus
 * ExposicaoTela; no SQLite or JSON attributes are applied.
 */
namespace CalleRo.Domain.Entidades
{
    public class Variaveis
    {
        public int VariaveisId { get; set; }
        public bool Exposicao { get; set; }
        public bool PessoaExposta { get; set; }
        public bool ConscienciaPerigo { get; set; }
        public bool EficaciaControle { get; set; }
        public bool Consequencia { get; set; }
        public bool Abrangencia { get; set; }
        public bool Probabilidade { get; set; }
        public bool Severidade { get; set; }
        public bool ExposicaoTela { get; set; }
    }
}
