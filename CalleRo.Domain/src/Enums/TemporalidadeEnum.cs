/*
 * Past, present or future timing, numbered 0 to 2 by default.
 */
namespace CalleRo.Domain.Enums
{
    public enum TemporalidadeEnum
    {
        Passado,
        Presente,
        Futuro
    }
}
