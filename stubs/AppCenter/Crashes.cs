// Stand-in for Microsoft.AppCenter.Crashes (not served here). Once started it writes an unhandled
// exception to a file under the user's Personal folder; the next start reads that file as the last
// session's crash report and "sends" it, with its attachments, by writing it to the log (standard
// error, see AppCenter.cs), raising the same callbacks and events as the SDK around that.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// This stub has only AlwaysSend; the SDK's enum also has DontSend and Send.
    /// </summary>
    public enum UserConfirmation
    {
        AlwaysSend
    }

    public class AndroidErrorDetails
    {
        public string ThreadName { get; internal set; }
    }

    public class ErrorReport
    {
        public Exception Exception { get; internal set; }

        public AndroidErrorDetails AndroidDetails { get; internal set; }
    }

    public class ErrorAttachmentLog
    {
        public string Text { get; private set; }

        public string FileName { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
        {
            return new ErrorAttachmentLog { Text = text, FileName = fileName };
        }
    }

    public class SendingErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; internal set; }
    }

    public class SentErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; internal set; }
    }

    public class FailedToSendErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; internal set; }

        public Exception Exception { get; internal set; }
    }

    public delegate void SendingErrorReportEventHandler(object sender, SendingErrorReportEventArgs e);
    public delegate void SentErrorReportEventHandler(object sender, SentErrorReportEventArgs e);
    public delegate void FailedToSendErrorReportEventHandler(object sender, FailedToSendErrorReportEventArgs e);
    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);
    public delegate bool ShouldProcessErrorReportCallback(ErrorReport report);
    public delegate bool ShouldAwaitUserConfirmationCallback();

    public static class Crashes
    {
        const string CrashFile = "last_crash.txt";
        static bool _started;
        static ErrorReport _lastSessionReport;
        static ErrorReport _pendingReport;

        public static event SendingErrorReportEventHandler SendingErrorReport;
        public static event SentErrorReportEventHandler SentErrorReport;
        public static event FailedToSendErrorReportEventHandler FailedToSendErrorReport;

        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }

        public static ShouldProcessErrorReportCallback ShouldProcessErrorReport { get; set; }

        public static ShouldAwaitUserConfirmationCallback ShouldAwaitUserConfirmation { get; set; }

        /// <summary>
        /// This stub takes only the exception and writes it to the log, while the SDK's TrackError
        /// also accepts properties and attachments and sends a handled-error report.
        /// </summary>
        public static void TrackError(Exception exception)
        {
            AppCenterLog.Write("E", "Crashes", "TrackError: " + exception);
        }

        public static Task<bool> HasCrashedInLastSessionAsync()
        {
            return Task.FromResult(_lastSessionReport != null);
        }

        public static Task<ErrorReport> GetLastSessionCrashReportAsync()
        {
            return Task.FromResult(_lastSessionReport);
        }

        /// <summary>
        /// Sends the report that waits for the user's answer.
        /// </summary>
        public static void NotifyUserConfirmation(UserConfirmation userConfirmation)
        {
            // This stub ignores the answer and sends any waiting report, while in the SDK DontSend
            // discards it and AlwaysSend also sends later reports without asking.
            var report = _pendingReport;
            _pendingReport = null;
            if (report != null)
                Send(report);
        }

        internal static void Start()
        {
            if (_started)
                return;
            _started = true;

            var path = AppCenter.StorageFile(CrashFile);
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                File.WriteAllText(path, Thread.CurrentThread.Name + Environment.NewLine + e.ExceptionObject);

            if (!File.Exists(path))
                return;

            // First line: the crashed thread's name; the rest: the exception as it was written.
            var lines = File.ReadAllText(path).Split(new[] { Environment.NewLine }, 2, StringSplitOptions.None);
            File.Delete(path);
            _lastSessionReport = new ErrorReport
            {
                Exception = new Exception(lines.Length > 1 ? lines[1] : ""),
                AndroidDetails = new AndroidErrorDetails { ThreadName = lines[0] }
            };

            if (!(ShouldProcessErrorReport?.Invoke(_lastSessionReport) ?? true))
                return;

            _pendingReport = _lastSessionReport;
            if (!(ShouldAwaitUserConfirmation?.Invoke() ?? false))
                NotifyUserConfirmation(UserConfirmation.AlwaysSend);
        }

        static void Send(ErrorReport report)
        {
            SendingErrorReport?.Invoke(null, new SendingErrorReportEventArgs { Report = report });
            try
            {
                AppCenterLog.Write("E", "Crashes", $"Crash report (thread {report.AndroidDetails.ThreadName}): {report.Exception.Message}");
                foreach (var attachment in GetErrorAttachments?.Invoke(report) ?? new ErrorAttachmentLog[0])
                    AppCenterLog.Write("E", "Crashes", $"Attachment {attachment.FileName}: {attachment.Text}");
            }
            catch (Exception ex)
            {
                FailedToSendErrorReport?.Invoke(null, new FailedToSendErrorReportEventArgs { Report = report, Exception = ex });
                return;
            }
            SentErrorReport?.Invoke(null, new SentErrorReportEventArgs { Report = report });
        }
    }
}
