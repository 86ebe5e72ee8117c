/*
 * Plain data holder of four integers, with no attributes, validation or logic.
 */
namespace CalleRo.Domain.Entidades
{
    public class ControleConfiguracao
    {
        public int ControleConfiguracaoId { get; set; }
        public int VariaveisId { get; set; }
        public int Categoria { get; set; }
        public int Quantidade { get; set; }
    }
}
