// Stand-in for the Android OS: bundles, storage, build version, log, URIs, Java's File and Class, manifest
// permissions, system resources and settings, as Xamarin binds them, with only the members that the app calls.
using System;
using System.Collections.Generic;
using System.IO;
using Android.StandIn;

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal void Put(string key, object value) => values[key] = value;
        public object Get(string key) => values.GetValueOrDefault(key);
        public int GetInt(string key) => Get(key) is int i ? i : 0;
        public string GetString(string key) => Get(key) as string;
    }

    public class Environment
    {
        public static string DirectoryDownloads => "Download";

        /// <summary>
        /// Creates the folder under the device's sdcard folder before returning it, whereas Android
        /// only names the directory and leaves creating it to the caller.
        /// </summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var path = Path.Combine(Device.Current.Folder, "sdcard", type);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public enum BuildVersionCodes { O = 26, Q = 29 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports Q, whereas a real device reports its own API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }
}

namespace Android.Util
{
    public enum LogPriority { Info = 4 }

    public static class Log
    {
        public static int Info(string tag, string msg) => WriteLine(LogPriority.Info, tag, msg);

        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            Device.Current.Print("log: " + tag + ": " + msg);
            // Returns 0, whereas Android's Log returns the number of bytes written.
            return 0;
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;

        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file);
        public override string ToString() => text;
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionManageUnknownAppSources = "android.settings.MANAGE_UNKNOWN_APP_SOURCES";
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public static class Resource
    {
        public static class Drawable
        {
            public const int IcDialogAlert = 17301543;
        }
    }
}

namespace Java.IO
{
    public class File
    {
        readonly string path;

        public File(string pathname) { path = pathname; }
        public override string ToString() => path;
    }
}

namespace Java.Lang
{
    public sealed class Class
    {
        internal readonly Type Type;

        internal Class(Type type) { Type = type; }
    }
}
