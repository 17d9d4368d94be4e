/*
 * Drives the app end to end on the simulated phone. Each test starts it through Phone.Start with
 * this class's writer as the device output, then sends console commands such as "tap", "type",
 * "allow" and "deny" through Run. It checks the top activity, the texts and states of views, the
 * two settings files and the printed output. LocalSettingsMgr is read directly after the screens
 * act, so the asserts see what the app saved or reloaded.
 */
using System.IO;
using System.Xml;
using Warehouse.Source;
using Xunit;

namespace AndroidUpdater.Tests
{
    public class AppTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this starts empty, but it gathers the
        /// output of every Phone.Start within one test.
        /// </summary>
        readonly StringWriter output = new StringWriter();

        [Fact]
        public void StartShowsTheVersionAndCreatesBothSettingsFiles()
        {
            var device = Phone.Start(output);

            Assert.IsType<MainActivity>(device.Top);
            Assert.Equal("версия 1.0", device.Text("textViewInfo"));
            Assert.True(File.Exists(Phone.LocalXml));
            Assert.True(File.Exists(Phone.SdcardCopy));
            // Both start-up requests, for the storage write permission and for installing unknown
            // apps, are checked only as printed device lines.
            Assert.Contains("asks: permission android.permission.WRITE_EXTERNAL_STORAGE", output.ToString());
            Assert.Contains("asks: install unknown apps", output.ToString());
        }

        [Fact]
        public void PermissionAnswerReloadsTheSdcardCopyOrWarns()
        {
            var device = Phone.Start(output);
            var copy = new XmlDocument();
            copy.Load(Phone.SdcardCopy);
            // The FTP address in the sdcard copy is changed before the permission is answered, so
            // the check below proves that "allow" reloads the settings from that copy.
            copy.DocumentElement["Synchronization"]["FTP"]["address"].InnerText = "127.0.0.1";
            copy.Save(Phone.SdcardCopy);

            device.Run("allow");

            Assert.Equal("127.0.0.1", LocalSettingsMgr.GetFtpServer());
            Assert.Contains("toast: Write Memory permission has now been granted.", output.ToString());

            // A second start answers the new request with "deny"; the output still holds the first
            // run's text, so only the warning toast is looked for.
            device = Phone.Start(output);
            device.Run("deny");
            Assert.Contains("toast: Oops! The app was not allowed to write to your storage.", output.ToString());
        }

        [Fact]
        public void ResumeShowsTheInstallStateAndUninstallRemovesThePackage()
        {
            var device = Phone.Start(output);
            Assert.True(device.View("btnDownload").Enabled);
            Assert.False(device.View("btnUninstal").Enabled);

            // The prepare hook installs version 5.0 before launch, so the first resume sees the
            // package installed: download is off, uninstall is on, and its background processes
            // are killed.
            device = Phone.Start(output, prepare: d => d.Install(Phone.PackName, "5.0"));
            Assert.False(device.View("btnDownload").Enabled);
            Assert.True(device.View("btnUninstal").Enabled);
            Assert.Contains("killed the background processes of " + Phone.PackName, output.ToString());

            // Uninstalling removes the package, and both buttons go back to the not-installed
            // state.
            device.Run("tap btnUninstal");

            Assert.Null(device.InstalledVersion(Phone.PackName));
            Assert.True(device.View("btnDownload").Enabled);
            Assert.False(device.View("btnUninstal").Enabled);
        }

        [Fact]
        public void SettingsScreenSavesTheFtpSettings()
        {
            var device = Phone.Start(output);
            device.Run("tap btnSettings");
            Assert.IsType<SyncSettingsFtpActivity>(device.Top);
            // The settings screen opens filled with the stored FTP server.
            Assert.Equal(LocalSettingsMgr.GetFtpServer(), device.Text("editTextFtpServer"));

            device.Run("type editTextFtpServer 127.0.0.1");
            device.Run("type editTextFtpPort 2121");
            device.Run("type editTextFtpUsername user2");
            device.Run("type editTextFtpPassword secret2");
            // Save stores all four fields, writes them to the sdcard copy and returns to the main
            // screen.
            device.Run("tap btnSave");

            Assert.IsType<MainActivity>(device.Top);
            Assert.Equal("127.0.0.1", LocalSettingsMgr.GetFtpServer());
            Assert.Equal("2121", LocalSettingsMgr.GetFtpPort());
            var copy = new XmlDocument();
            copy.Load(Phone.SdcardCopy);
            var ftp = copy.DocumentElement["Synchronization"]["FTP"];
            Assert.Equal(new[] { "127.0.0.1", "2121", "user2", "secret2" },
                new[] { ftp["address"].InnerText, ftp["port"].InnerText, ftp["username"].InnerText, ftp["password"].InnerText });
        }
    }
}
