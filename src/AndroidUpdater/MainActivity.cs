/*
 * Updater screen for one target package. It enables either Download or Uninstall depending on
 * whether that package is installed. After the user confirms, a worker thread connects to FTP with
 * the stored settings and looks in update/wh5 for the package's APK. It downloads the APK into the
 * public Downloads folder while reporting progress, then streams it into a PackageInstaller
 * session. The install status comes back to this activity through a PendingIntent and is handled
 * in OnNewIntent, because the activity is SingleTop. The worker thread and the UI share the ftp
 * field and the views. UI changes from the worker go through RunOnUiThread.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using System.IO;
using SimpleFTPClient;
using Warehouse.Helpers;
using AndroidUpdater.Helpers;
using Warehouse.Source;
using Android.Util;
using Android.Runtime;

namespace AndroidUpdater
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : AppCompatActivity
    {

        internal static string InstallDirectory;
        /// <summary>
        /// Request code shared by every storage permission request here; OnRequestPermissionsResult
        /// uses it to pick out their responses.
        /// </summary>
        private int REQUEST_EXTERNALSTORAGE = 1;

        Button btnDownload;
        Button btnUninstall;
        ImageButton btnSettings;
        TextView lblStatusText;
        ProgressBar pbProgress;
        /// <summary>
        /// Package that this activity installs, uninstalls and checks; the APK on the server is
        /// named after it, as PackName + ".apk".
        /// </summary>
        static string PackName = "com.zalrefen_bg.justwarehouse";

        /// <summary>
        /// Replaced by a new client on every download run, on the worker thread.
        /// </summary>
        FTP ftp;

        /// <summary>
        /// Custom action put on the installer's status intent; OnNewIntent uses it to tell install
        /// results apart from other intents.
        /// </summary>
        private const string PACKAGE_INSTALLED_ACTION = "com.example.android.apis.content.SESSION_API_PACKAGE_INSTALLED";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Set our view from the "main" layout resource
            SetContentView(Resource.Layout.main);

            InstallDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);


            //Android 6.0+ devices permission

            EnsureWriteExternalPermission();

            // RequestPermissions returns at once, so Init runs before the permission callback,
            // which reads settings through LoadFromExternalXML.
            LocalSettingsMgr.Init(this);



            btnDownload = FindViewById<Button>(Resource.Id.btnDownload);
            btnSettings = FindViewById<ImageButton>(Resource.Id.btnSettings);
            btnUninstall = FindViewById<Button>(Resource.Id.btnUninstal);

            btnDownload.Click += BtnDownload_Click;
            btnSettings.Click += BtnSettings_Click;
            btnUninstall.Click += BtnUninstall_Click;

            lblStatusText = FindViewById<TextView>(Resource.Id.textViewStatus);
            pbProgress = FindViewById<ProgressBar>(Resource.Id.progressBarDownload);
            // A maximum of 100 lets the download loop assign a percentage directly.
            pbProgress.Max = 100;

            // Uses this activity's own PackageName, so it shows the updater's version, not the
            // target package's version.
            var versionName = PackageManager.GetPackageInfo(PackageName, 0).VersionName;
            var txtVersion = FindViewById<TextView>(Resource.Id.textViewInfo);
            txtVersion.Text = "версия " + versionName;


            EnsureInstallPermissions();

        }

        protected override void OnResume()
        {
            base.OnResume();

            // Runs on every resume, so the buttons reflect an install or uninstall made while the
            // user was away.
            UpdateButtonsEnabledState();
            Utils.killAppBypackage(this, PackName);

        }

        /// <summary>
        /// Exactly one of the two buttons is enabled: Download when the target package is missing,
        /// Uninstall when it is present.
        /// </summary>
        void UpdateButtonsEnabledState()
        {
            bool appIsInstalled = Utils.isPackageInstalled(PackName, this.PackageManager);

            UIHelper.setImageButtonEnabled(this, btnDownload, Resource.Color.disabledColorFilter, !appIsInstalled);
            UIHelper.setImageButtonEnabled(this, btnUninstall, Resource.Color.disabledColorFilter, appIsInstalled);
        }

        private void BtnUninstall_Click(object sender, EventArgs e)
        {
            Utils.uninstallPackage(this, PackName);
        }

        private void AskBeforeUninstall_Yes(object sender, DialogClickEventArgs e)
        {
            Utils.uninstallPackage(this, this.PackageName);
        }

        private void BtnSettings_Click(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(SyncSettingsFtpActivity));
            StartActivity(intent);
        }

        /// <summary>
        /// Yes starts the download on a worker thread; No and cancel do nothing.
        /// </summary>
        private void BtnDownload_Click(object sender, EventArgs e)
        {

            using (var builder = new Android.Support.V7.App.AlertDialog.Builder(this))
            {
                builder.SetTitle(GetText(Resource.String.app_name));
                builder.SetMessage(String.Format("Желаете ли да актуализирате {0}?", GetText(Resource.String.product_name)));
                builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder.SetCancelable(true);

                builder.SetPositiveButton(GetText(Resource.String.answerYes), AskBeforeUpdate_Yes);
                builder.SetNegativeButton(GetText(Resource.String.answerNo), AskBeforeUpdate_No);
                builder.Show();
            }

        }

        private void AskBeforeUpdate_Yes(object sender, DialogClickEventArgs e)
        {
            // The FTP work runs off the UI thread, because Android does not allow network I/O on
            // the main thread.
            var t = new Thread(new ThreadStart(DoDownloadUpdate));
            t.Start();
        }

        /// <summary>
        /// Runs on the worker thread. Any failure exits early after re-enabling the buttons on the
        /// UI thread; on success it ends by starting the package install.
        /// </summary>
        void DoDownloadUpdate()
        {
            //Connect FTP
            ftp = new FTP();
            ftp.server = LocalSettingsMgr.GetFtpServer();
            // int.Parse throws if the stored port is not a number, and nothing in this method
            // catches that.
            ftp.port = int.Parse(LocalSettingsMgr.GetFtpPort());
            ftp.user = LocalSettingsMgr.GetFtpUsername();
            ftp.pass = LocalSettingsMgr.GetFtpPassword();

            // The client is passed by ref, so TestConnection can replace the instance held in the
            // field.
            if (SyncHelper.TestConnection(ref ftp) == false)
            {
                RunOnUiThread(() =>
                {
                    SetButtonsEnabledState(true);
                    Toast.MakeText(this, "Неуспешно свързване", ToastLength.Short).Show();
                    lblStatusText.Text = "Неуспешно свързване.";

                });
                return;

            }

            RunOnUiThread(() =>
            {
                SetButtonsEnabledState(true);
                Toast.MakeText(this, "Успешно свързване", ToastLength.Short).Show();
                lblStatusText.Text = "Успешно свързване.";

            });
            // Starts from the root and then enters update/wh5; Path.Combine uses '/' on Android.
            // The results of TryChangeDir are not checked, so CheckFileExists decides whether the
            // update is there.
            ftp.TryChangeDir("/");
            string dir = Path.Combine("update", "wh5");
            ftp.TryChangeDir(dir);

            string fn = PackName + ".apk";

            if (ftp.CheckFileExists(fn) == false)
            {
                RunOnUiThread(() =>
                {
                    using (var builder = new Android.Support.V7.App.AlertDialog.Builder(this))
                    {
                        builder.SetTitle(GetText(Resource.String.app_name));
                        builder.SetMessage("Не е намерен update на сървъра.");
                        builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        builder.SetCancelable(true);

                        // The only button has a no-op handler, so it just closes the message.
                        builder.SetPositiveButton(GetText(Resource.String.answerYes), AskBeforeUpdate_No);
                        builder.Show();
                    }
                });

               
                return;
            }
            var path = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);
            string filePath = Path.Combine(path.ToString(), fn);


            try
            {
                // Removes an earlier copy first; a missing file is not an error for File.Delete,
                // and other exceptions are ignored.
                System.IO.File.Delete(filePath);
            }
            catch (Exception) { }

            try
            {
                ftp.OpenDownload(fn, filePath, false);
            }
            catch (Exception)
            {
                // Env.ShowMessage posts to the UI thread itself, so it can be called directly from
                // this worker thread.
                Env.ShowMessage(this, "Нещо се обърка при свалянето на " + fn);
                RunOnUiThread(() => SetButtonsEnabledState(true));
                return;
            }

            double perc = 0;
            long ftpBytesTotalKB = ftp.BytesTotal / 1024;
            try
            {
                // Reads chunk by chunk for as long as DoDownload returns a positive value.
                while (ftp.DoDownload() > 0)
                {
                    // Example: 512000 bytes received out of 2048000 gives 51200000 / 2048000 = 25
                    // percent.
                    perc = (int)((ftp.BytesTotal * 100) / ftp.FileSize);
                    ftpBytesTotalKB = ftp.BytesTotal / 1024;

                    // The lambda captures the variables, not their values, so a queued update can
                    // show numbers from a later loop pass.
                    RunOnUiThread(() =>
                    {
                        lblStatusText.Text = String.Format("{0}: {1}KB({2}%)", "Сваляне", ftpBytesTotalKB, perc);
                        pbProgress.Progress = (int)perc;
                    });
                }
            }
            catch (Exception)
            {
                Env.ShowMessage(this, "Нещо се обърка при свалянето на " + fn);
                RunOnUiThread(() => SetButtonsEnabledState(true));
                return;
            }




            RunOnUiThread(() =>
            {
                lblStatusText.Text = "Опитвам да отворя инсталацията...";
                pbProgress.Progress = 0;
            });

            // The path goes through Android.Net.Uri and is turned back into a filesystem path with
            // ToString in addApkToInstallSession.
            InstallPackageAndroidQAndAbove(Android.Net.Uri.Parse(filePath));

        }


        /// <summary>
        /// Opens a full-install session, writes the APK into it, and commits it with an
        /// IntentSender aimed at this activity. The outcome arrives later as a new intent carrying
        /// PACKAGE_INSTALLED_ACTION.
        /// </summary>
        public void InstallPackageAndroidQAndAbove(Android.Net.Uri apkUri)
        {
            PackageInstaller packageInstaller = PackageManager.PackageInstaller;
            PackageInstaller.SessionParams sessionParams = new PackageInstaller.SessionParams(PackageInstallMode.FullInstall);
            int sessionId = packageInstaller.CreateSession(sessionParams);
            PackageInstaller.Session session = packageInstaller.OpenSession(sessionId);
            addApkToInstallSession(apkUri.ToString(), session);

            // Create an install status receiver.
            Intent intent = new Intent(this, this.Class);
            intent.SetAction(PACKAGE_INSTALLED_ACTION);
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, intent, 0);
            IntentSender statusReceiver = pendingIntent.IntentSender;
            // Commit the session (this actually installs it.)
            session.Commit(statusReceiver);
        }


        /// <summary>
        /// Copies the file into the session entry named "package", at offset 0 with length -1 for
        /// unknown size. Exceptions are only logged, and the caller commits the session anyway.
        /// </summary>
        private void addApkToInstallSession(String filePath, PackageInstaller.Session session)
        {
            try
            {
                // The nested using blocks close both streams before this method returns, so the
                // session stream is closed by the time the caller commits.
                using (System.IO.Stream fis = new FileStream(filePath, System.IO.FileMode.Open,
                                      System.IO.FileAccess.Read))
                using (System.IO.Stream packageInSession = session.OpenWrite("package", 0, -1))
                {
                    fis.CopyTo(packageInSession);
                }




            }
            catch (Exception ex)
            {
                Android.Util.Log.WriteLine(LogPriority.Info, "tag", ex.Message);
            }

            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();


        }



        private void AskBeforeUpdate_No(object sender, DialogClickEventArgs e)
        {
        }

        /// <summary>
        /// Hands the APK file to whichever activity handles the package-archive MIME type; the
        /// status text changes once the activity has been started, not when installation finishes.
        /// </summary>
        public void openFolder(String location)
        {
            try
            {
                Android.Content.Intent intent = new Android.Content.Intent(Intent.ActionView);

                intent.SetDataAndType(Android.Net.Uri.FromFile(new Java.IO.File(location)), @"application/vnd.android.package-archive");

                intent.SetFlags(ActivityFlags.NewTask);
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);

                StartActivity(intent);



                RunOnUiThread(() =>
                {
                    lblStatusText.Text = "Update-а приключи.";
                });
            }
            catch (Exception ex)
            {

                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "of:" + ex.Message, ToastLength.Short).Show();
                });
            }

        }

        /// <summary>
        /// Requests write access only if it is missing; the answer arrives asynchronously in
        /// OnRequestPermissionsResult.
        /// </summary>
        private void EnsureWriteExternalPermission()
        {
            if (PackageManager.CheckPermission(Android.Manifest.Permission.WriteExternalStorage, PackageName) != Android.Content.PM.Permission.Granted)
            {
                RequestPermissions(new string[] { Android.Manifest.Permission.WriteExternalStorage }, REQUEST_EXTERNALSTORAGE);
            }
        }

        void SetButtonsEnabledState(bool v)
        {
            btnDownload.Enabled = v;

        }

        /// <summary>
        /// Handles only the storage request code; other codes do not reach the base implementation.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == REQUEST_EXTERNALSTORAGE)
            {

                Log.Info("TAG", "Received response for External storage permission request.");
                // Each request here asks for one permission, so exactly one result is expected.
                if (grantResults.Length == 1 && grantResults[0] == Permission.Granted)
                {
                    Log.Info("TAG", "Write Memory permission has now been granted.");
                    Toast.MakeText(this, "Write Memory permission has now been granted.", ToastLength.Short).Show();
                    // External settings are reloaded only after access is granted, because they
                    // are stored where this permission is needed.
                    LocalSettingsMgr.LoadFromExternalXML();
                }
                else
                {
                    Log.Info("TAG", "Write Memory permission was NOT granted.");
                    Toast.MakeText(this, "Oops! The app was not allowed to write to your storage. Hence, it cannot function properly. Please consider granting it this permission", ToastLength.Long).Show();
                }
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

        }

        /// <summary>
        /// On Android 8 and later, sends the user to the unknown-sources screen for this app if it
        /// cannot yet request installs. That screen returns under code 1234, which OnActivityResult
        /// passes straight to the base class. Both storage checks then ask for write permission
        /// under the same request code.
        /// </summary>
        private void EnsureInstallPermissions()
        {

            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                Android.Net.Uri packageURI = Android.Net.Uri.Parse(string.Format("package:{0}", ApplicationInfo.PackageName));
                if (!PackageManager.CanRequestPackageInstalls())
                {
                    StartActivityForResult(new Intent(Android.Provider.Settings.ActionManageUnknownAppSources).SetData(packageURI), 1234);
                }
            }



            //READ

            if (PackageManager.CheckPermission(Android.Manifest.Permission.ReadExternalStorage, PackageName) != Android.Content.PM.Permission.Granted)
            {
                RequestPermissions(new string[] { Android.Manifest.Permission.WriteExternalStorage }, REQUEST_EXTERNALSTORAGE);
            }

            //WRITE

            if (PackageManager.CheckPermission(Android.Manifest.Permission.WriteExternalStorage, PackageName) != Android.Content.PM.Permission.Granted)
            {
                RequestPermissions(new string[] { Android.Manifest.Permission.WriteExternalStorage }, REQUEST_EXTERNALSTORAGE);
            }
        }

        /// <summary>
        /// Install status arrives here because the PendingIntent targets this activity, which is
        /// SingleTop. This runs on the UI thread, so views can be updated directly.
        /// </summary>
        protected override void OnNewIntent(Android.Content.Intent intent)
        {
            base.OnNewIntent(intent);

            // Extras are used only for the installer action, which the installer fills with its
            // status fields.
            Bundle extras = intent.Extras;
            if (PACKAGE_INSTALLED_ACTION.Equals(intent.Action))
            {
                int status = extras.GetInt(PackageInstaller.ExtraStatus);
                string message = extras.GetString(PackageInstaller.ExtraStatusMessage);
                switch (status)
                {
                    // Without install privileges, the installer returns a confirmation intent that
                    // must be started for the user to approve.
                    case PackageInstaller.StatusPendingUserAction:
                        {
                            // This app isn't privileged, so the user has to confirm the install.
                            Intent confirmIntent = (Intent)extras.Get(Intent.ExtraIntent);
                            StartActivity(confirmIntent);
                            break;
                        }
                    case PackageInstaller.StatusSuccess:
                        {
                            Toast.MakeText(this, "Инсталацията завърши успешно.", ToastLength.Short).Show();
                            lblStatusText.Text = "Инсталацията завърши.";
                            break;
                        }
                    case PackageInstaller.StatusFailure:
                    case PackageInstaller.StatusFailureAborted:
                    case PackageInstaller.StatusFailureBlocked:
                    case PackageInstaller.StatusFailureConflict:
                    case PackageInstaller.StatusFailureIncompatible:
                    case PackageInstaller.StatusFailureInvalid:
                    case PackageInstaller.StatusFailureStorage:
                        {
                            // Shows the numeric status with the installer's message, so failures
                            // of different kinds can be told apart.
                            Toast.MakeText(this, "Неуспешно инсталиране! " + status.ToString() + ", "+ message, ToastLength.Short).Show();
                            break;
                        }
                    default:
                        {
                            Toast.MakeText(this, "Unrecognized status received from installer: " + status.ToString(), ToastLength.Short).Show();
                            break;
                        }
                }
            }
        }







    }





}
