/*
 * Contract that checks internet reachability for a given URL and returns a bool.
 */
namespace CalleRo.PCL.Dependency
{
    public interface ICheckConnection
    {
        bool CheckInternet(string URL);
    }
}
