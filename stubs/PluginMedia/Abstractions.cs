// Stand-in for Plugin.Media.Abstractions (Xam.Plugin.Media, not served here): the media contract
// and the types the app passes through it. The work is done in MediaImplementation.cs.
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();

        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        bool IsTakeVideoSupported { get; }

        bool IsPickVideoSupported { get; }

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        Task<MediaFile> PickPhotoAsync();

        Task<MediaFile> PickVideoAsync();

        Task<MediaFile> TakeVideoAsync(StoreVideoOptions options);
    }

    /// <summary>
    /// A photo or video taken or picked, as a file on disk.
    /// </summary>
    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }
    }

    public class StoreCameraMediaOptions
    {
    }

    public class StoreVideoOptions
    {
    }
}
