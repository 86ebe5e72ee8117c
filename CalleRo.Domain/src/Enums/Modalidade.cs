/*
 * Screen mode codes starting at 1: new, edit or view only.
 */
namespace CalleRo.Domain.Enums
{
    public enum Modalidade
    {
        Novo = 1,
        Edicao = 2,
        Visualizacao = 3
    }
}
