/*
 * Pairs a variable's description with an integer option value.
 */
namespace CalleRo.Domain.Entidades.Not_Mapped
{
    public class VariavelAvaliacaoMapeamento
    {
        public string VariavelDescricao { get; set; }
        public int OpcaoDescricao { get; set; }
    }
}
