using System.IO;
using CalleRo.PCL.Dependency;

namespace CalleRo.Host.Dependencias
{
    /// <summary>Reads an image file (e.g. a photo the media stand-in handed over) as bytes.</summary>
    public class FotosDisco : IFotosDisco
    {
        public byte[] GetBytesFromImage(string filePath) => File.ReadAllBytes(filePath);
    }
}
