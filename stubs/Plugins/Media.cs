// Stand-in for Plugin.Media (Xam.Plugin.Media): the camera and the gallery of this machine are the photo file
// named by the environment variable CALLERO_PHOTO_FILE. Unset (or no such file): no camera, no gallery.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice { Rear, Front }

    public enum PhotoSize { Full, Small }

    public class StoreCameraMediaOptions
    {
        public string Name { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public bool? AllowCropping { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public bool SaveToAlbum { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public bool RotateImage { get; set; } = true;
    }

    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; } = 100;
        public PhotoSize PhotoSize { get; set; }
        public bool RotateImage { get; set; } = true;
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        // Each call opens the file anew, also after Dispose (callers read the stream lazily).
        public Stream GetStream() => File.OpenRead(Path);

        // The file is stored upright already, so the rotated stream is the file itself.
        public Stream GetStreamWithImageRotatedForExternalStorage() => GetStream();

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; set; } = new MediaImplementation();
    }

    class MediaImplementation : IMedia
    {
        public const string VariavelFoto = "CALLERO_PHOTO_FILE";

        static string ArquivoFoto
        {
            get
            {
                var caminho = Environment.GetEnvironmentVariable(VariavelFoto);
                return !string.IsNullOrEmpty(caminho) && File.Exists(caminho) ? caminho : null;
            }
        }

        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsCameraAvailable => ArquivoFoto != null;

        public bool IsTakePhotoSupported => ArquivoFoto != null;

        public bool IsPickPhotoSupported => ArquivoFoto != null;

        // null = no photo taken/picked (as when the user cancels).
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(Foto());

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult(Foto());

        static MediaFile Foto()
        {
            var caminho = ArquivoFoto;
            return caminho == null ? null : new MediaFile(caminho);
        }
    }
}
