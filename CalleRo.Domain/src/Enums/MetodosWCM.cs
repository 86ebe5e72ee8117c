namespace CalleRo.Domain.Enums
{
    /// <summary>
    /// Calculation method, compared with the Metodo column of VariavelRisco and MatrizRisco;
    /// the WCM assessment pages filter those rows with Metodo 3.
    /// </summary>
    public enum MetodosWCM
    {
        Assessment = 3
    }
}
