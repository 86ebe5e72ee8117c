namespace CalleRo.Domain.Enums
{
    /// <summary>
    /// Module whose flag (SELSAVIO, Assessment, Prediction) WCMRepository.GetCategoriaEventoByTipo
    /// filters on; compared only with the int its callers take from this enum, never stored.
    /// </summary>
    public enum CategoriaEventoIndesejadoTipo
    {
        SELSAVIO = 1,
        Assessment = 2,
        Prediction = 3
    }
}
