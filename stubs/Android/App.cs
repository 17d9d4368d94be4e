// Stand-in for the Android OS: activities, contexts, intents, dialogs and the package manager, as Xamarin
// binds them, with only the members that the app calls. Each call is handed to the device (Device.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Activity : Context
    {
        internal List<View> Views = new List<View>();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        internal void Create() => OnCreate(null);
        internal void Resume() => OnResume();
        internal void NewIntent(Intent intent) => OnNewIntent(intent);
        internal void ActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
        internal void PermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) =>
            OnRequestPermissionsResult(requestCode, permissions, grantResults);

        public void SetContentView(int layoutResID) => Views = Device.Current.Inflate(layoutResID);
        public T FindViewById<T>(int id) where T : View => Views.OfType<T>().FirstOrDefault(v => v.Id == id);
        public void RunOnUiThread(Action action) => Device.Current.RunOnUiThread(action);
        public void StartActivityForResult(Intent intent, int requestCode) =>
            Device.Current.RunOnUiThread(() => Device.Current.StartActivityForResult(this, intent, requestCode));
        public void RequestPermissions(string[] permissions, int requestCode) =>
            Device.Current.RunOnUiThread(() => Device.Current.RequestPermissions(this, permissions, requestCode));
        public virtual void Finish() => Device.Current.RunOnUiThread(() => Device.Current.Finish(this));
        public ApplicationInfo ApplicationInfo => new ApplicationInfo { PackageName = PackageName };
        public Java.Lang.Class Class => new Java.Lang.Class(GetType());
    }

    public class ActivityManager
    {
        /// <summary>
        /// In this stub the call only prints a line, while Android's ActivityManager kills the
        /// package's background processes.
        /// </summary>
        public void KillBackgroundProcesses(string packageName) =>
            Device.Current.Print("killed the background processes of " + packageName);
    }

    public enum PendingIntentFlags { UpdateCurrent = 0x8000000 }

    public sealed class PendingIntent
    {
        public IntentSender IntentSender { get; private set; }

        /// <summary>
        /// This stub ignores requestCode and flags and keeps only the intent. On Android, these
        /// decide whether an existing PendingIntent is reused or has its extras updated.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent { IntentSender = new IntentSender { Intent = intent } };
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.App.Activity { }

    public class AlertDialog
    {
        public string Title { get; private set; }
        public string Message { get; private set; }
        string positiveText, negativeText;
        EventHandler<DialogClickEventArgs> positive, negative;

        internal AlertDialog(string title, string message, string positiveText, EventHandler<DialogClickEventArgs> positive,
            string negativeText, EventHandler<DialogClickEventArgs> negative)
        {
            Title = title;
            Message = message;
            this.positiveText = positiveText;
            this.positive = positive;
            this.negativeText = negativeText;
            this.negative = negative;
        }

        internal void Answer(bool yes) => (yes ? positive : negative)?.Invoke(this, new DialogClickEventArgs(yes ? -1 : -2));

        public override string ToString() =>
            Title + ": " + Message + (positiveText == null ? "" : " [yes: " + positiveText + "]") + (negativeText == null ? "" : " [no: " + negativeText + "]");

        public class Builder : IDisposable
        {
            readonly AlertDialog dialog = new AlertDialog(null, null, null, null, null, null);

            public Builder(Context context) { }

            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            /// <summary>
            /// SetIcon and SetCancelable ignore their argument in this stub. On Android they set
            /// the dialog's icon and whether Back or an outside tap dismisses it.
            /// </summary>
            public Builder SetIcon(int iconId) => this;
            public Builder SetCancelable(bool cancelable) => this;

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.positiveText = text;
                dialog.positive = handler;
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.negativeText = text;
                dialog.negative = handler;
                return this;
            }

            public AlertDialog Show()
            {
                Device.Current.Open(dialog);
                return dialog;
            }

            public void Dispose() { }
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string ActivityService = "activity";

        public PackageManager PackageManager => Device.Current.PackageManager;
        public string PackageName => Device.Current.AppPackage;
        public string GetText(int resId) => Device.Current.Value("String", resId);
        public Color GetColor(int id) => Color.ParseColor(Device.Current.Value("Color", id));
        /// <summary>
        /// In this stub any name other than the activity service gives null, while Android returns
        /// the matching system service.
        /// </summary>
        public object GetSystemService(string name) => name == ActivityService ? new Android.App.ActivityManager() : null;
        public void StartActivity(Intent intent) => Device.Current.RunOnUiThread(() => Device.Current.StartActivity(intent));
    }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, NewTask = 0x10000000 }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDelete = "android.intent.action.DELETE";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        internal Type Component;
        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public Bundle Extras { get; } = new Bundle();

        public Intent(Context packageContext, Type type) { Component = type; }
        public Intent(Context packageContext, Java.Lang.Class cls) : this(packageContext, cls.Type) { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        /// <summary>
        /// In this stub SetDataAndType drops the type and SetFlags and AddFlags drop their flags,
        /// while Android's Intent stores both.
        /// </summary>
        public Intent SetDataAndType(Android.Net.Uri data, string type) => SetData(data);
        public Intent SetFlags(ActivityFlags flags) => this;
        public Intent AddFlags(ActivityFlags flags) => this;
    }

    public class IntentSender
    {
        internal Intent Intent;
    }

    public class DialogClickEventArgs : EventArgs
    {
        /// <summary>
        /// The button index is dropped in this stub, while Android's event args expose it as Which.
        /// </summary>
        public DialogClickEventArgs(int which) { }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple, SingleTop }

    public enum Permission { Denied = -1, Granted = 0 }

    public enum PackageInfoFlags { Activities = 1 }

    public enum PackageInstallMode { FullInstall = 1 }

    public class ApplicationInfo
    {
        public string PackageName;
    }

    public class PackageInfo
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }

    public class PackageManager
    {
        public PackageInstaller PackageInstaller { get; } = new PackageInstaller();

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var version = Device.Current.InstalledVersion(packageName);
            if (version == null)
                throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = packageName, VersionName = version };
        }

        public Permission CheckPermission(string permName, string packageName) =>
            Device.Current.Granted(permName) ? Permission.Granted : Permission.Denied;

        public bool CanRequestPackageInstalls() => Device.Current.Granted(Device.InstallPermission);

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }

    public class PackageInstaller
    {
        public const int StatusPendingUserAction = -1;
        public const int StatusSuccess = 0;
        public const int StatusFailure = 1;
        public const int StatusFailureBlocked = 2;
        public const int StatusFailureAborted = 3;
        public const int StatusFailureInvalid = 4;
        public const int StatusFailureConflict = 5;
        public const int StatusFailureStorage = 6;
        public const int StatusFailureIncompatible = 7;
        public const string ExtraStatus = "android.content.pm.extra.STATUS";
        public const string ExtraStatusMessage = "android.content.pm.extra.STATUS_MESSAGE";

        readonly List<Session> sessions = new List<Session>();

        public int CreateSession(SessionParams @params)
        {
            sessions.Add(new Session());
            return sessions.Count;
        }

        public Session OpenSession(int sessionId) => sessions[sessionId - 1];

        public class SessionParams
        {
            public SessionParams(PackageInstallMode mode) { }
        }

        public class Session
        {
            readonly MemoryStream written = new MemoryStream();

            /// <summary>
            /// This stub ignores the name, offset and length, and every write goes to the session's
            /// one buffer. Android keeps a separate stream for each name in a session.
            /// </summary>
            public Stream OpenWrite(string name, long offsetBytes, long lengthBytes) => written;
            public void Commit(IntentSender statusReceiver) => Device.Current.Commit(written.ToArray(), statusReceiver);
        }
    }
}
