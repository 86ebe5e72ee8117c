/*
 * Exposure type: qualitative is 0 and quantitative is 1, so qualitative is the default.
 */
namespace CalleRo.Domain.Enums
{
    public enum TipoExposicao
    {
        Qualitativa = 0,
        Quantitativa  = 1
    }
}
