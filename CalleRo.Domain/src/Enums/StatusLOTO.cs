/*
 * LOTO status codes; Renovado and ComLitigio share Arquivado's value 2, so stored values cannot
 * tell them apart.
 */
namespace CalleRo.Domain.Enums
{
    public enum StatusLOTO
    {
        Rascunho = -1,
        OK = 0,
        Vencido = 1,
        Arquivado = 2,
        EmAberto = 3,
        Pendente = 4,
        Renovado = Arquivado,
        ComLitigio = Arquivado,
        Erro = 7,
        Planejado = 8
    }
}
