/*
 * Contract that reads an image file at a given path and returns its bytes.
 */
namespace CalleRo.PCL.Dependency
{
    public interface IFotosDisco
    {
        byte[] GetBytesFromImage(string filePath);
    }
}
