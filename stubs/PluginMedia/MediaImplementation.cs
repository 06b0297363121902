// Stand-in for Plugin.Media's CrossMedia (Xam.Plugin.Media, not served here). There is no camera
// or gallery off a phone: both are the folder named by the environment variable MDA_PHOTO_DIR.
// Without that folder nothing is available or supported.
// - Pick: the folder's image files (.jpg .jpeg .png .bmp .gif; videos: .mp4 .3gp .mov), one a
//   call in name order, starting again after the last; null (cancelled) when there is none.
// - Take: the newest such file in the folder is the shot; it is copied to a new file
//   IMG_/VID_<time> in the folder's Camera subfolder, as a camera writes a new file.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation : IMedia
    {
        public const string FolderSetting = "MDA_PHOTO_DIR";
        static readonly string[] PhotoTypes = { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };
        static readonly string[] VideoTypes = { ".mp4", ".3gp", ".mov" };
        int _nextPhoto;
        int _nextVideo;

        static string Folder => Environment.GetEnvironmentVariable(FolderSetting);

        static bool HasFolder => !string.IsNullOrEmpty(Folder) && Directory.Exists(Folder);

        public Task<bool> Initialize()
        {
            return Task.FromResult(HasFolder);
        }

        public bool IsCameraAvailable => HasFolder;

        public bool IsTakePhotoSupported => HasFolder;

        public bool IsPickPhotoSupported => HasFolder;

        public bool IsTakeVideoSupported => HasFolder;

        public bool IsPickVideoSupported => HasFolder;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(Take(PhotoTypes, "IMG_"));
        }

        public Task<MediaFile> PickPhotoAsync()
        {
            return Task.FromResult(Pick(PhotoTypes, ref _nextPhoto));
        }

        public Task<MediaFile> PickVideoAsync()
        {
            return Task.FromResult(Pick(VideoTypes, ref _nextVideo));
        }

        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options)
        {
            return Task.FromResult(Take(VideoTypes, "VID_"));
        }

        static FileInfo[] Files(string[] types)
        {
            if (!HasFolder)
                return new FileInfo[0];
            return new DirectoryInfo(Folder).GetFiles()
                .Where(f => types.Contains(f.Extension.ToLowerInvariant()))
                .OrderBy(f => f.Name, StringComparer.Ordinal)
                .ToArray();
        }

        static MediaFile Pick(string[] types, ref int next)
        {
            var files = Files(types);
            if (files.Length == 0)
                return null;
            var file = files[next % files.Length];
            next = (next + 1) % files.Length;
            return new MediaFile(file.FullName);
        }

        static MediaFile Take(string[] types, string prefix)
        {
            var shot = Files(types).OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault();
            if (shot == null)
                return null;
            var camera = Directory.CreateDirectory(Path.Combine(Folder, "Camera")).FullName;
            var path = Path.Combine(camera, $"{prefix}{DateTime.Now:yyyyMMdd_HHmmss_fff}{shot.Extension}");
            shot.CopyTo(path);
            return new MediaFile(path);
        }
    }
}
