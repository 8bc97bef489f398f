// Stand-in for the PLCrashReporter binding: a small working crash reporter. Once enabled, a
// process that dies of an unhandled exception leaves the exception's text as a report in its own
// folder under the app's Library/Caches; the next run finds it pending until it is purged.
using System;
using System.IO;
using MonoTouch.Foundation;

namespace PLCrashReporter
{
    public class PLCrashReporter : NSObject
    {
        public static readonly PLCrashReporter SharedReporter = new PLCrashReporter();

        bool enabled;

        public static string ReportPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "..", "Library", "Caches", "PLCrashReporter", "pending.report"); }
        }

        public bool HasPendingCrashReport
        {
            get { return File.Exists(ReportPath); }
        }

        public bool EnableCrashReporterAndReturnError(out NSError error)
        {
            error = null;
            if (!enabled)
                AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(ReportPath));
                    File.WriteAllText(ReportPath, args.ExceptionObject.ToString());
                };
            enabled = true;
            return true;
        }

        public NSData LoadPendingCrashReportDataAndReturnError(out NSError error)
        {
            error = null;
            if (HasPendingCrashReport)
                return new NSData(File.ReadAllBytes(ReportPath));
            error = new NSError("No pending crash report", 1);
            return null;
        }

        public bool PurgePendingCrashReportAndReturnError(ref NSError error)
        {
            File.Delete(ReportPath);
            return true;
        }
    }
}
