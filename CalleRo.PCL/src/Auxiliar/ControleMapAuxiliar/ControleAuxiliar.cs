/*
 * Holds one static parameterless method whose body is empty, so calling it does nothing.
 */
using CalleRo.PCL.Banco.Repositorios;

namespace CalleRo.PCL.Auxiliar.ControleMapAuxiliar
{
    public static class ControleAuxiliar
    {
        public static void RetornarControles()
        {
        }
    }
}
