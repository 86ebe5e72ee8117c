/*
 * Plain row of probability, severity, risk and action values, with its sync date kept as text.
 */
namespace CalleRo.Domain.Entidades
{
    public class MatrizDiferencial
    {
        public int Probabilidade { get; set; }
        public int Severidade { get; set; }
        public int Risco { get; set; }
        public string Acao { get; set; }
        public string SYNC_DATE { get; set; }
    }
}
