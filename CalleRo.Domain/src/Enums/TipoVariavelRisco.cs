namespace CalleRo.Domain.Enums
{
    /// <summary>
    /// Compared with VariavelRisco.Tipo and MatrizRisco.Tipo: 1 probability, 2 severity, 3 risk class.
    /// </summary>
    public enum TipoVariavelRisco
    {
        Probabilidade = 1,
        Severidade = 2,
        Risco = 3
    }
}
