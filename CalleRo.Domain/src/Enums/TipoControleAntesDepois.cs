/*
 * Selects the before (1) or after (2) side of a control.
 */
namespace CalleRo.Domain.Enums
{
    public enum TipoControleAntesDepois
    {
        Antes = 1,
        Depois = 2
    }
}
