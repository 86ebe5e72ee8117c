/*
 * Evaluation mode codes: new (1) or edit (2); zero matches neither.
 */
namespace CalleRo.Domain.Enums
{
    public enum ModalidadeAvaliacao
    {
        Novo = 1,
        Edicao = 2
    }
}
