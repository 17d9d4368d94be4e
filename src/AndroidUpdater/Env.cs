/*
 * Static helpers for reading the device name from stored settings and for showing a one-button
 * alert from any thread. The alert is posted to the UI thread of the passed context, which must be
 * an Activity.
 */
using System;
using Warehouse.Source;
using Android.Content;

namespace AndroidUpdater
{
    class Env
    {


        public static string GetDeviceName()
        {

            // Fallback name, returned when the stored device name is empty or reading it throws.
            string deviceName = "R2D2";

            // Any exception from the settings manager is swallowed, including one thrown when
            // GetDevice returns null, and the fallback is kept.
            try
            {
                if (LocalSettingsMgr.GetDevice().Length > 0)
                {
                    deviceName = LocalSettingsMgr.GetDevice();
                }
            }
            catch (Exception ) { }

            return deviceName;
        }

        /// <summary>
        /// Posts the dialog through RunOnUiThread, so worker threads may call this; if the context
        /// is not an Activity, the 'as' cast yields null and the call throws.
        /// </summary>
        internal static void ShowMessage(Android.Content.Context aContext, string aMessage)
        {
            (aContext as Android.App.Activity).RunOnUiThread(delegate ()
            {
                using (var builder = new Android.Support.V7.App.AlertDialog.Builder(aContext))
                {
                    builder.SetTitle("Внимание");
                    builder.SetMessage(aMessage);
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetCancelable(true);

                    // The click handler is empty, so the button only dismisses the dialog.
                    builder.SetPositiveButton("Затвори", AskDummy_Cancel);

                    builder.Show();
                }
            });
        }

        private static void AskDummy_Cancel(object sender, DialogClickEventArgs e)
        {
        }
    }

}
