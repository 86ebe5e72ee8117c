/*
 * An empty public class with no members or behaviour of its own.
 */
namespace CalleRo.Domain.Entidades
{
    public class JustificativaMedidaControle
    {
    }
}
