// The stand-in phone's part in running an app (no Android counterpart: the system starts the app's
// process): it creates the app's Application and its launcher activity, the one marked
// [Activity(MainLauncher = true)], and takes the activity through its lifecycle.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;

namespace Android.StandIn
{
    public static class Launcher
    {
        /// <summary>Starts the app in the assembly as a tap on its icon does: OnCreate, OnStart, OnResume.</summary>
        public static Activity Start(Assembly app)
        {
            var types = app.GetTypes();
            var applicationType = types.FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null) ?? typeof(Application);
            var activityType = types.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException(app.GetName().Name + " has no launcher activity");

            var application = (Application)Activator.CreateInstance(applicationType);
            application.OnCreate();

            var activity = (Activity)Activator.CreateInstance(activityType);
            activity.Intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
            Phone.Show("start activity: " + activityType.Name);
            activity.OnCreate(null);
            activity.OnStart();
            activity.OnResume();
            return activity;
        }

        /// <summary>Closes the activity as the back key on the app's first screen does: OnPause, OnStop, OnDestroy.</summary>
        public static void Finish(Activity activity)
        {
            activity.OnPause();
            activity.OnStop();
            activity.OnDestroy();
            Phone.Show("activity finished: " + activity.GetType().Name);
        }
    }
}
