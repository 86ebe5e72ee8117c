/*
 * Change flag starting at 1, so default(TipoModificado), which is 0, matches neither member.
 */
namespace CalleRo.Domain.Enums
{
    public enum TipoModificado
    {
        NaoModificado = 1,
        Modificado = 2,
    }
}
