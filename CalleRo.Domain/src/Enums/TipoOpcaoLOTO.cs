/*
 * LOTO option kinds numbered 1 to 3: observation, lock location, lock method.
 */
namespace CalleRo.Domain.Enums
{
    public enum TipoOpcaoLOTO
    {
        Observação = 1,
        LocalBloqueio = 2,
        MetodoBloqueio = 3,
    }
}
