using Android.App;
using Android.OS;
using Plugin.CurrentActivity;

namespace MobileDiagnosticApp.Droid
{
    /// <summary>
    /// The activity the phone starts: initialises the plugins and Forms, then loads the shared app.
    /// </summary>
    [Activity(Label = "MobileDiagnosticApp", MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
