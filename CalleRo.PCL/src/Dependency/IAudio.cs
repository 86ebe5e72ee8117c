/*
 * Contract for playing an MP3 or WAV file by name, each call returning a bool.
 */
namespace CalleRo.PCL.Dependency
{
    public interface IAudio
    {
        bool PlayMp3File(string fileName);

        bool PlayWavFile(string fileName);
    }
}
