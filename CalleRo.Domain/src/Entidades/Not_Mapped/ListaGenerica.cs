namespace CalleRo.Domain.Entidades.Not_Mapped
{
    /// <summary>
    /// Utilizada para montar listas conforme necessidade
    /// simplificando a manipulação de cada objeto, principalmente
    /// na apresentação, caso de WCM 
    /// </summary>
    public class ListaGenerica
    {
        public string Descricao { get; set; }
        public string Imagem { get; set; }
        /// <summary>
        /// Data is untyped, so readers cast it to whatever type was stored.
        /// </summary>
        public object Data { get; set; }
    }
}
