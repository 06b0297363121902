using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GenericDataAccess.Profile;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Globalization.Resx;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace MobileDiagnosticApp.ViewModels
{
    /// <summary>
    /// Collects the photos to add to a session report, taken with the camera or picked from the
    /// gallery; Save hands the session and the photos to the callback.
    /// </summary>
    public class PhotoSelectionViewModel : BasePageViewModel
    {
        private readonly IProfileSession _session;
        private readonly Action<IProfileSession, List<MediaFile>> _callback;

        /// <summary>
        /// Each photo with its preview. The page rebuilds its previews when this property changes.
        /// </summary>
        public Dictionary<MediaFile, ImageSource> SelectedImages { get; } = new Dictionary<MediaFile, ImageSource>();

        public ICommand TakePhotoCommand { get; }
        public ICommand SelectImageCommand { get; }
        public ICommand RemoveCommand { get; }
        public ICommand SaveCommand { get; }

        public PhotoSelectionViewModel(IProfileSession session, Action<IProfileSession, List<MediaFile>> callback)
        {
            Title = AppResources.Photos;
            _session = session;
            _callback = callback;

            TakePhotoCommand = new Command(async () => AddPhoto(await DependencyService.Get<IMediaService>().TakePhotoAsync(new StoreCameraMediaOptions())));
            SelectImageCommand = new Command(async () => AddPhoto(await DependencyService.Get<IMediaService>().PickPhotoAsync()));
            RemoveCommand = new Command<ImageSource>(RemovePhoto);
            SaveCommand = new Command(() => _callback(_session, SelectedImages.Keys.ToList()));
        }

        private void AddPhoto(MediaFile photo)
        {
            // A cancelled camera or gallery gives no file.
            if (photo == null)
                return;

            SelectedImages[photo] = ImageSource.FromStream(photo.GetStream);
            OnPropertyChanged(nameof(SelectedImages));
        }

        private void RemovePhoto(ImageSource preview)
        {
            var photo = SelectedImages.FirstOrDefault(p => p.Value == preview).Key;
            if (photo == null)
                return;

            SelectedImages.Remove(photo);
            OnPropertyChanged(nameof(SelectedImages));
        }
    }
}
