namespace CalleRo.Domain.Entidades.Not_Mapped
{
    /// <summary>
    /// Objeto utilizado para ItemSources como Picker, Lista, etc.
    /// Ocupa espaço de um objeto que não está propriamente mapeado
    /// </summary>
    public class ItemSourceEntity
    {
        public string Descricao { get; set; }
        /// <summary>
        /// Valor is an object, so callers cast it back to the type they stored.
        /// </summary>
        public object Valor { get; set; }
    }
}
