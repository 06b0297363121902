/*
 * Gives the app one media service. Photo and video capture and picking go through the Plugin.Media
 * instance, and each call first checks the device's capability flags, throwing
 * NotSupportedException when the action is unavailable. Sharing, resizing, gallery and copy
 * operations are passed unchanged to the platform IShareable resolved from DependencyService.
 */
using System;
using System.Threading.Tasks;
using MobileDiagnosticApp.Core.Contracts;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms.Internals;

[assembly: Xamarin.Forms.Dependency(typeof(MobileDiagnosticApp.Core.Services.MediaService))]
namespace MobileDiagnosticApp.Core.Services
{
    /// <summary>
    /// Keeps all members when the linker strips code it sees as unused.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class MediaService : IMediaService
    {
        Plugin.Media.Abstractions.IMedia _camera;
        IShareable _shareable;

        /// <summary>
        /// Each capability property reads the plugin on every access, so it reflects the device's
        /// current state.
        /// </summary>
        public bool IsCameraAvailable => _camera.IsCameraAvailable;

        public bool IsTakePhotoSupported => _camera.IsTakePhotoSupported;

        public bool IsPickPhotoSupported => _camera.IsPickPhotoSupported;

        public bool IsTakeVideoSupported => _camera.IsTakeVideoSupported;

        public bool IsPickVideoSupported => _camera.IsPickVideoSupported;

        public MediaService()
        {
            _camera = CrossMedia.Current;
            _camera.Initialize();
            // The platform-specific implementation registered with DependencyService; every
            // sharing and resizing call below goes to it.
            _shareable = Xamarin.Forms.DependencyService.Get<IShareable>(); 
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            // Both the camera and photo capture must be available. Because the method is not
            // async, the exception is thrown to the caller directly rather than inside a faulted
            // task.
            if (!IsCameraAvailable || !IsTakePhotoSupported)
                throw new NotSupportedException("Camera not available.");

            return _camera.TakePhotoAsync(options); //returns when taken
        }

        public Task<MediaFile> PickPhotoAsync()
        {
            // Picking needs no camera, so only the pick flag is checked.
            if (!IsPickPhotoSupported)
                throw new NotSupportedException("Photo selection not supported on this device.");

            return _camera.PickPhotoAsync();
        }

        public Task<MediaFile> PickVideoAsync()
        {
            if (!IsPickVideoSupported)
                throw new NotSupportedException("Video selection not supported on this device.");

            return _camera.PickVideoAsync();
        }

        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options)
        {
            // Same checks as TakePhotoAsync, using the video capture flag.
            if (!IsCameraAvailable || !IsTakeVideoSupported)
                throw new NotSupportedException("Camera not available.");

            return _camera.TakeVideoAsync(options);
        }

        public void ShareText(string text)
        {
            _shareable.ShareText(text);
        }

        public void SharePhoto(string text,string imagePath)
        {
            _shareable.SharePhoto(text,imagePath);
        }

        public void PickMedia()
        {
            _shareable.PickMedia();
        }

        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            // Each ResizeImage overload passes its arguments unchanged and returns the bytes from
            // IShareable.
            return _shareable.ResizeImage(imageData, width, height);
        }

        public byte[] ResizeImage(System.IO.Stream imageData, float width, float height)
        {
            return _shareable.ResizeImage(imageData, width, height);
        }

        public byte[] ResizeImage(byte[] imageData, double percent)
        {
            return _shareable.ResizeImage(imageData, percent);
        }

        public byte[] ResizeImage(System.IO.Stream imageData, double percent)
        {
            return _shareable.ResizeImage(imageData, percent);
        }

        public byte[] ResizeImage(string filename,double percent)
        {
            return _shareable.ResizeImage(filename, percent);
        }

        public void OpenInGallery(string path)
		{
			_shareable.OpenInGallery(path);
		}

        public Task CopyImgToVvmDirectory(string path)
        {
           // Forwards to IShareable.CopyImgToMdaDirectory and returns its task without awaiting
           // it.
           return _shareable.CopyImgToMdaDirectory(path);
        }
    }
}
