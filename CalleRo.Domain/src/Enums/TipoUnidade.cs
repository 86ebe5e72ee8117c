namespace CalleRo.Domain.Enums
{
    /// <summary>
    /// Compared with Unidade.Tipo: 0 organisation unit, 1 task, 100 process (the unit that holds tasks).
    /// </summary>
    public enum TipoUnidade
    {
        Unidade = 0,
        Tarefa = 1,
        Processo = 100
    }
}
