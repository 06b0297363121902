/*
 * Android implementation of ISystemLog, registered with the DependencyService. It writes every
 * level to logcat under one fixed tag, so all of the app's output can be filtered together. The
 * exception overloads append only ex.Message after an arrow, leaving out the stack trace and any
 * inner exception.
 */
using Android.Util;
using Java.Util;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Droid.Device;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Log = Android.Util.Log;

[assembly: Dependency(typeof(SystemLog_Android))]
namespace MobileDiagnosticApp.Droid.Device
{
    [Preserve(AllMembers = true)]
    public class SystemLog_Android : ISystemLog
    {
        private const string LOG_TAG = "MDALog";

        public SystemLog_Android()
        {
        }

        public void Debug(string msg)
        {
            Log.Debug(LOG_TAG, msg);
        }

        public void Error(string msg)
        {
            Log.Error(LOG_TAG, msg);
        }

        public void Error(string msg, Exception ex)
        {
            // Reading ex.Message throws if ex is null, so callers must pass an exception.
            Log.Error(LOG_TAG, msg + " --> " + ex.Message);
        }

        public void Info(string msg)
        {
            Log.Info(LOG_TAG, msg);
        }

        public void Warn(string msg)
        {
            Log.Warn(LOG_TAG, msg);
        }

        public void Wtf(string msg)
        {
            Log.Wtf(LOG_TAG, msg);
        }

        public void Wtf(string msg, Exception ex)
        {
            Log.Wtf(LOG_TAG, msg + " --> " + ex.Message);
        }
    }
}
