/*
 * Shows the four FTP settings held by LocalSettingsMgr in text fields. On Save it writes the
 * edited texts back, persists them to XML and closes the screen.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using Warehouse.Source;

namespace AndroidUpdater
{
    [Activity(Label = "@string/ftp_settings", Theme = "@style/AppTheme")]
    public class SyncSettingsFtpActivity : AppCompatActivity
    {
        EditText txtFtpServer;
        EditText txtFtpPort;
        EditText txtFtpUsername;
        EditText txtFtpPassword;
        Button btnSave;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.sync_settings_ftp);

            txtFtpServer = FindViewById<EditText>(Resource.Id.editTextFtpServer);
            txtFtpPort = FindViewById<EditText>(Resource.Id.editTextFtpPort);
            txtFtpUsername = FindViewById<EditText>(Resource.Id.editTextFtpUsername);
            txtFtpPassword = FindViewById<EditText>(Resource.Id.editTextFtpPassword);
            btnSave = FindViewById<Button>(Resource.Id.btnSave);

            // The fields are filled only once, in OnCreate, and the port travels as text both
            // ways, so no number check happens on this screen.
            txtFtpServer.Text = LocalSettingsMgr.GetFtpServer();
            txtFtpPort.Text = LocalSettingsMgr.GetFtpPort();
            txtFtpUsername.Text = LocalSettingsMgr.GetFtpUsername();
            txtFtpPassword.Text = LocalSettingsMgr.GetFtpPassword();

            btnSave.Click += BtnSave_Click;
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            LocalSettingsMgr.SetFtpAddress(txtFtpServer.Text);
            LocalSettingsMgr.SetFtpPort(txtFtpPort.Text);
            LocalSettingsMgr.SetFTPUsername(txtFtpUsername.Text);
            LocalSettingsMgr.SetFTPPassword(txtFtpPassword.Text);
            // The setters run before SaveToXML so that the new values are the ones written;
            // nothing here rejects an empty field.
            LocalSettingsMgr.SaveToXML();

            Toast.MakeText(this, "Настройките са записани.", ToastLength.Short).Show();
            // Closing the activity returns to the screen that started it, and the toast stays
            // visible after the activity is gone.
            Finish();
        }
    }
}
