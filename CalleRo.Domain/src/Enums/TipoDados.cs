/*
 * Data category codes numbered 1 to 9, covering risk matrix, probability, severity and other
 * kinds.
 */
namespace CalleRo.Domain.Enums
{
    public enum TipoDados
    {
        MatrizRisco = 1,
        Probabilidade = 2,
        Severidade = 3,
        Condicao_Perigosa = 4,
        TempoExposicao = 5,
        EventoIndesejado = 6,
        LesaoDano = 7,
        ListaPadrao = 8,
        Usuario = 9
    }
}
