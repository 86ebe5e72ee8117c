/*
 * Contract with a single KeepAwake call, taking no arguments and returning nothing.
 */
namespace CalleRo.PCL.Dependency
{
    public interface IBateriaService
    {
        void KeepAwake();
    }
}
