/*
 * Declares sharing text or photos, picking media, resizing images by size or percent, opening in
 * the gallery and copying an image. IMediaService has the same members, except that its copy
 * method is named CopyImgToVvmDirectory.
 */
using System.Threading.Tasks;

namespace MobileDiagnosticApp.Core.Contracts
{
    public interface IShareable
    {
        void ShareText(string text);

        void SharePhoto(string text, string imagePath);

        void PickMedia();

        byte[] ResizeImage(byte[] imageData, float width, float height);

        byte[] ResizeImage(System.IO.Stream imageData, float width, float height);

        byte[] ResizeImage(byte[] imageData, double percent);

        byte[] ResizeImage(System.IO.Stream imageData, double percent);

        byte[] ResizeImage(string filename, double percent);

        void OpenInGallery(string path);

        Task CopyImgToMdaDirectory(string path);
    }
}
