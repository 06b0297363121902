/*
 * Android sharing and image helpers. They send text or a photo to a user-chosen app, open an image
 * in a viewer, launch an image picker, downscale and re-encode image bytes, and copy a picture out
 * of the public Pictures/MobileDiagnosticApp folder. Every ResizeImage overload ends in the
 * byte-array width/height version. The stream and path overloads first buffer all data in memory,
 * and the percent overloads read the image's dimensions before scaling them. Files go to other
 * apps as FileProvider content URIs with read permission granted. PickMedia only launches the
 * chooser with request code 1000; Android delivers the result to that activity's OnActivityResult.
 */
using System;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Provider;
using Android.Widget;
using AndroidX.Core.Content;
using MobileDiagnosticApp.Core;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Services;
using Plugin.Permissions;
using Xamarin.Forms;
using Plugin.Permissions.Abstractions;
using MobileDiagnosticApp.Controls.Popups;
using Rg.Plugins.Popup.Services;
using Object = System.Object;
using Android.App;
using Java.IO;
using System.Threading.Tasks;
using Plugin.Media;

[assembly: Dependency(typeof(MobileDiagnosticApp.Droid.Device.Share_Android))]
namespace MobileDiagnosticApp.Droid.Device
{
    public class Share_Android : IShareable
    {
        public void ShareText(string text)
        {
            var intent = new Intent(Intent.ActionSend);
            intent.SetType("text/plain");
            intent.PutExtra(Intent.ExtraText, text);
            Context context = Android.App.Application.Context;
            // The chooser asks the user to pick a target every time. NewTask is required because
            // the application context starts it.
            var chooserIntent = Intent.CreateChooser(intent, Globalization.Resx.AppResources.ChooseAnApp);
            chooserIntent.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(chooserIntent);
        }

        public void SharePhoto(string text, string imagePath)
        {
            var intent = new Intent(Intent.ActionSend);
            intent.SetType("text/plain");
            intent.PutExtra(Intent.ExtraText, text);

            intent.SetType("image/*");
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);

            var imageFile = new Java.IO.File(imagePath);

            // The file must lie under a path configured for this FileProvider authority, or
            // GetUriForFile throws.
            var photoUri = FileProvider.GetUriForFile(Android.App.Application.Context,
                "com.fenvolix.MobileDiagnosticApp.fileprovider", imageFile);

            intent.PutExtra(Intent.ExtraStream, photoUri);
            Context context = Android.App.Application.Context;
            var chooserIntent = Intent.CreateChooser(intent, Globalization.Resx.AppResources.ChooseAnApp);
            chooserIntent.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(chooserIntent);
        }

        public void PickMedia()
        {
                Intent intent = new Intent();
                intent.SetType("image/*");
                intent.SetAction(Intent.ActionGetContent);
                ((Activity)Forms.Context).StartActivityForResult(Intent.CreateChooser(intent, "Select Picture"), 1000);
        }


        /// <summary>
        /// The result is a power-of-two reduction no smaller than the requested size, not an exact
        /// width and height.
        /// </summary>
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            // Load the bitmap
            BitmapFactory.Options options = new BitmapFactory.Options();  // Create object of bitmapfactory's option method for further option use
            // This first pass reads only the header to fill OutWidth and OutHeight, without
            // allocating pixels.
            options.InJustDecodeBounds = true;  // During this bitmap get into memory
            BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);
            options.InJustDecodeBounds = false;
            // The second decode uses this sample size, so a value of 2 yields half the width and
            // half the height.
            options.InSampleSize = CalculateInSampleSize(options, (int)width, (int)height);

            using (Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options)) //Create bitmap object from stream and data
            using (var ms = new MemoryStream())
            {
                //Save as JPEG
                originalImage.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Worked example: a 4000x3000 image with a 1000x750 request gives halves of 2000x1500. At
        /// 1, both 1500 &gt; 750 and 2000 &gt; 1000, so the size doubles to 2. At 2, 750 &gt; 750
        /// fails, so it returns 2 and decodes 2000x1500.
        /// </summary>
        public static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            // Raw height and width of image
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;

            // When the image is already within the request, the result stays 1; the image is never
            // upscaled.
            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = height / 2;
                int halfWidth = width / 2;

                // Calculate the largest inSampleSize value that is a power of 2 and keeps both
                // height and width larger than the requested height and width.
                while (((halfHeight / inSampleSize) > reqHeight) && ((halfWidth / inSampleSize) > reqWidth))
                {
                    inSampleSize *= 2;
                }
            }

            return inSampleSize;
        }

        /// <summary>
        /// percent is a fraction of each side. For a 4000x3000 image, 0.5 requests 2000x1500; 2000
        /// &gt; 2000 fails, so the sample size stays 1 and the full size is kept. 0.25 gives 2.
        /// </summary>
        public byte[] ResizeImage(byte[] imageData, double percent)
        {
            float width;
            float height;

            // Load the bitmap
            BitmapFactory.Options options = new BitmapFactory.Options();  // Create object of bitmapfactory's option method for further option use
            options.InJustDecodeBounds = true;  // During this bitmap get into memory

            BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);

            width = options.OutWidth;
            height = options.OutHeight;

            // The target size is passed on, and the callee builds its own options for a full
            // decode.
            return ResizeImage(imageData, width * (float)percent, height * (float)percent);
        }

        public byte[] ResizeImage(Stream imageData, double percent)
        {
            using (var ms = new MemoryStream())
            {
                // CopyTo starts at the stream's current position. The caller keeps ownership of
                // the stream, which is not disposed here.
                imageData.CopyTo(ms);
                return ResizeImage(ms.ToArray(), percent);
            }
        }

        public byte[] ResizeImage(Stream imageData, float width, float height)
        {
            using (var ms = new MemoryStream())
            {
                imageData.CopyTo(ms);
                return ResizeImage(ms.ToArray(), width, height);
            }
        }

        public byte[] ResizeImage(string path, double percent)
        {
            // A missing file gives null instead of an exception.
            if (!System.IO.File.Exists(path))
            {
                return null;
            }

            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                return ResizeImage(stream, percent);
            }
        }

        public void OpenInGallery(string imageURL)
        {
            Intent intent = new Intent();
            intent.AddFlags(ActivityFlags.NewTask);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            intent.SetAction(Intent.ActionView);
            // Forms.Context only builds the URI. The application context starts the activity,
            // which is why NewTask is set.
            var photoUri = FileProvider.GetUriForFile(Forms.Context,
                "com.fenvolix.MobileDiagnosticApp.fileprovider", new Java.IO.File(imageURL));

            intent.SetDataAndType(photoUri, "image/*");
            Context context = Android.App.Application.Context;
            context.StartActivity(intent);
        }

        public async Task CopyImgToMdaDirectory(string path)
        {
            string storageDirectory = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).AbsolutePath;
            string directory = System.IO.Path.GetDirectoryName(path);
            string searchPath = $"{storageDirectory}{Java.IO.File.Separator}MobileDiagnosticApp{Java.IO.File.Separator}{System.IO.Path.GetFileName(path)}";

            if (System.IO.File.Exists(searchPath))
            {
                if (directory != null && !Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                try
                {
                    PermissionStatus photoStorageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);

                    // Without permission, the method returns once the popup is shown. The copy
                    // then happens later in the popup's callback, after a successful request.
                    // Exceptions there surface after this try block has been left.
                    if (photoStorageStatus != PermissionStatus.Granted)
                    {
                        await PopupNavigation.Instance.PushAsync(new ModalAlertPage(Globalization.Resx.AppResources.Photos, Globalization.Resx.AppResources.RequestPhotoStoragePermission, Globalization.Resx.AppResources.OK, async () =>
                        {
                            var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Plugin.Permissions.Abstractions.Permission.Storage });
                            photoStorageStatus = results[Plugin.Permissions.Abstractions.Permission.Storage];

                            if (photoStorageStatus == PermissionStatus.Granted)
                            {
                                System.IO.File.Copy(searchPath, path);
                            }
                            else if (photoStorageStatus != PermissionStatus.Unknown)
                            {
                                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(Globalization.Resx.AppResources.Photos, Globalization.Resx.AppResources.PermissionDenied, Globalization.Resx.AppResources.Settings, () =>
                                {
                                    CrossPermissions.Current.OpenAppSettings();
                                }, Globalization.Resx.AppResources.OK), true);
                                SystemLog.Instance.Info("PERMISSION DENIED! User has denied Photo/Storage permission. Share_Android.CopyImgToMdaDirectory");
                            }
                        }), true);
                        return;
                    }
                    else
                    {
                        // File.Copy without overwrite throws if path already exists; the catch
                        // below logs that error.
                        System.IO.File.Copy(searchPath, path);
                    }
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Error("Share_Android.CopyImgToMdaDirectory Error: " + ex.Message);
                }
            }
        }
    }
}
