/*
 * Declares camera and gallery access through Plugin.Media types: capability flags, taking or
 * picking photos and videos as MediaFile, sharing, resizing, opening in the gallery and copying an
 * image into a directory.
 */
using Plugin.Media.Abstractions;
using System.Threading.Tasks;

namespace MobileDiagnosticApp.Core.Contracts
{
    public interface IMediaService
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        bool IsTakeVideoSupported { get; }

        bool IsPickVideoSupported { get; }

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        Task<MediaFile> PickPhotoAsync();

        Task<MediaFile> PickVideoAsync();

        Task<MediaFile> TakeVideoAsync(StoreVideoOptions options);

        void ShareText(string text);

        void SharePhoto(string text, string imagePath);

        void PickMedia();

        /// <summary>
        /// Byte-array and stream overloads scale to a width and height or by percent; the file-name
        /// overload scales only by percent. All return bytes.
        /// </summary>
        byte[] ResizeImage(byte[] imageData, float width, float height);

        byte[] ResizeImage(System.IO.Stream imageData, float width, float height);

        byte[] ResizeImage(byte[] imageData, double percent);

        byte[] ResizeImage(System.IO.Stream imageData, double percent);

        byte[] ResizeImage(string filename, double percent);

        void OpenInGallery(string path);

        Task CopyImgToVvmDirectory(string path);
    }
}
