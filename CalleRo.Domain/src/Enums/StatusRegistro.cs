namespace CalleRo.Domain.Enums
{
    /// <summary>
    /// Sync state, which starts at NovoOuAtualizado as the default 0.
    /// </summary>
    public enum StatusRegistro
    {
        NovoOuAtualizado,
        Enviado,
        Processado,
        /// <summary>
        /// Mapeamento soft-deleted on the device; MapeamentoRepository.GetMapeamentoForPost sends it whatever its OID.
        /// </summary>
        PendenteAnexar = 3

    }
}
