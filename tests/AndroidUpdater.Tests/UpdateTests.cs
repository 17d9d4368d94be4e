/*
 * Runs the update flow against a local FtpServer. A test points the device's FTP settings at a
 * port, taps download and answers each prompt with "yes" or "no". It then checks the status text,
 * the installed version, the downloaded APK and any dialog or toast. The failure test takes one
 * device through a declined prompt, a port with no listener, a server with no update and a file
 * that is not an APK, so each case starts from where the last one left off.
 */
using System.IO;
using Xunit;

namespace AndroidUpdater.Tests
{
    public class UpdateTests
    {
        readonly StringWriter output = new StringWriter();

        [Fact]
        public void DownloadsAndInstallsTheUpdate()
        {
            using (var server = new FtpServer())
            {
                // Puts the update package on the server and returns the path of its APK, which is
                // compared byte for byte below.
                var apk = server.PutUpdate(Phone.PackName);
                var device = Phone.Start(output);
                device.SetFtp(server.Port);

                device.Run("tap btnDownload");
                // Both prompts that follow the tap are accepted, and after that the status says
                // the installation finished and version 5.1 is installed.
                device.Run("yes");
                device.Run("yes");

                Assert.Equal("Инсталацията завърши.", device.Text("textViewStatus"));
                Assert.Equal("5.1", device.InstalledVersion(Phone.PackName));
                Assert.Equal(File.ReadAllBytes(apk), File.ReadAllBytes(Path.Combine(Phone.Folder, "sdcard", "Download", Phone.PackName + ".apk")));
                // Earlier statuses are found in the output as the view's printed state: its name,
                // type and quoted text.
                Assert.Contains("textViewStatus TextView \"Успешно свързване.\"", output.ToString());
                Assert.Contains("textViewStatus TextView \"Сваляне: ", output.ToString());
                Assert.False(device.View("btnDownload").Enabled);
                Assert.True(device.View("btnUninstal").Enabled);
            }
        }

        [Fact]
        public void ShowsWhyAnUpdateFails()
        {
            using (var server = new FtpServer())
            {
                var device = Phone.Start(output);
                device.Run("tap btnDownload");
                device.Run("no");
                // Answering "no" leaves neither a dialog nor any status text.
                Assert.Null(device.Dialog);
                Assert.Equal("", device.Text("textViewStatus"));

                // nothing listens there
                device.SetFtp(FtpServer.FreePort());
                device.Run("tap btnDownload");
                device.Run("yes");
                Assert.True(device.WaitFor(() => device.Text("textViewStatus") == "Неуспешно свързване.", "no answer"));

                // no update on the server
                device.SetFtp(server.Port);
                device.Run("tap btnDownload");
                device.Run("yes");
                Assert.True(device.WaitFor(() => device.Dialog != null, "no dialog"));
                Assert.Equal("Не е намерен update на сървъра.", device.Dialog.Message);
                // Dismisses the no-update dialog before the next case.
                device.Run("yes");

                // a file that is no APK
                server.PutUpdate(Phone.PackName, new byte[] { 1, 2, 3 });
                device.Run("tap btnDownload");
                device.Run("yes");
                // The bytes 1, 2, 3 are not an APK, so the install ends in a failure toast and
                // nothing is installed.
                Assert.True(device.WaitFor(() => output.ToString().Contains("toast: Неуспешно инсталиране! 4, "), "no toast"));
                Assert.Null(device.InstalledVersion(Phone.PackName));
            }
        }
    }
}
