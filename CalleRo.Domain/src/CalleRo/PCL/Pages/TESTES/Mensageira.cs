/*
 * An empty public class with no members, state or behaviour of its own.
 */
namespace CalleRo.PCL.Pages.TESTES
{
    public class Mensageira
    {
    }
}
