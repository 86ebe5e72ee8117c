/*
 * Contract with a single method that returns a base URL as a string.
 */
namespace CalleRo.PCL.Dependency
{
    public interface IBaseUrl
    {
        string Get();
    }
}
