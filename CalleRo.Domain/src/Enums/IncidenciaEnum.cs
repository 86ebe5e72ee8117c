/*
 * Distinguishes direct from indirect incidence; members take the default values 0 and 1.
 */
namespace CalleRo.Domain.Enums
{
    public enum IncidenciaEnum
    {
        Direta,
        Indireta
    }
}
