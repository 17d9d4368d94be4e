/*
 * Wraps three package operations for a given package name: asking the package manager whether it
 * is installed, opening the system delete screen for it, and asking the activity manager to kill
 * its background processes.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidUpdater.Helpers
{
    class Utils
    {
        public static bool isPackageInstalled(string packageName, PackageManager pm)
        {
            try
            {
                // Flag 0 asks for no extra details, because only whether the lookup throws
                // matters.
                pm.GetPackageInfo(packageName, 0);
                return true;
            }
            catch (PackageManager.NameNotFoundException)
            {
                return false;
            }
        }

        public static void uninstallPackage(Context context, string packageName)
        {
            var intent = new Intent(Intent.ActionDelete, Android.Net.Uri.Parse("package:" + packageName));
            context.StartActivity(intent);
        }

        public static void killAppBypackage(Context context, string packageName)
        {
            var am = (ActivityManager)context.GetSystemService(Context.ActivityService);
            am.KillBackgroundProcesses(packageName);
        }
    }
}
