using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Android.StandIn;
using Android.Widget;
using AndroidUpdater;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AndroidUpdater.Tests
{
    /// <summary>The app on the device stand-in, as the console starts it.</summary>
    static class Phone
    {
        // one device folder for the whole run: LocalSettingsMgr keeps the path of its first Init, as in one app process
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "androidupdater-tests-" + Environment.ProcessId);
        public static readonly string SdcardCopy = Path.Combine(Folder, "sdcard", "Download", "datawh", "Warehouse_sklad.xml");
        public static readonly string LocalXml = Path.Combine(Folder, "data", "com.companyname.androidupdater", "files", "Warehouse.xml");
        /// <summary>
        /// Read by reflection from MainActivity's non-public static field, so tests use the app's
        /// own value rather than a copy.
        /// </summary>
        public static readonly string PackName = (string)typeof(MainActivity).GetField("PackName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>Launches the app; on a new phone unless keep, after prepare has set up the device.</summary>
        public static Device Start(StringWriter output, bool keep = false, Action<Device> prepare = null)
        {
            // Without keep, the previous run's device folder is removed and the app starts as on a
            // new phone; with keep, files and settings from the last launch stay.
            if (!keep && Directory.Exists(Folder))
                Directory.Delete(Folder, true);
            var device = new Device(Folder, typeof(MainActivity).Assembly, output);
            // prepare runs before Launch, so files it places are already there when the app
            // starts.
            prepare?.Invoke(device);
            device.Launch();
            return device;
        }

        public static string Text(this Device device, string id) => ((TextView)device.View(id)).Text;

        public static void SetFtp(this Device device, int port)
        {
            // Goes through the settings screen by tapping and typing, as a user would, then saves.
            device.Run("tap btnSettings");
            device.Run("type editTextFtpServer 127.0.0.1");
            device.Run("type editTextFtpPort " + port);
            device.Run("tap btnSave");
        }
    }

    /// <summary>Debian's pyftpdlib on a free loopback port, serving a temporary folder as ftp1/ftp1.</summary>
    sealed class FtpServer : IDisposable
    {
        public readonly string Root = Directory.CreateTempSubdirectory().FullName;
        public readonly int Port = FreePort();
        readonly Process process;

        public FtpServer()
        {
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m pyftpdlib -i 127.0.0.1 -p {Port} -u ftp1 -P ftp1 -d {Root}")
            { RedirectStandardError = true });
            // Standard error is redirected and read continuously, but its lines are discarded.
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            // Polls up to 100 times, 100 ms apart (about 10 seconds), until a TCP connect
            // succeeds; if none does, the constructor still returns.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public static int FreePort()
        {
            // Port 0 makes the system choose a free loopback port, which is read and then released
            // for the server to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Puts a file at /update/wh5/NAME: an APK with a plain-text manifest, or other bytes.</summary>
        public string PutUpdate(string package, byte[] notApk = null)
        {
            var dir = Directory.CreateDirectory(Path.Combine(Root, "update", "wh5")).FullName;
            var path = Path.Combine(dir, package + ".apk");
            // Given bytes are written as they are; otherwise a zip is built with a stored manifest
            // padded by 100000 spaces.
            if (notApk != null)
                File.WriteAllBytes(path, notApk);
            else
                using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                using (var manifest = new StreamWriter(zip.CreateEntry("AndroidManifest.xml", CompressionLevel.NoCompression).Open()))
                    manifest.Write($"<manifest xmlns:android=\"http://schemas.android.com/apk/res/android\" package=\"{package}\" android:versionName=\"5.1\" />"
                        + new string(' ', 100000)); // more than one block
            return path;
        }

        public void Dispose()
        {
            // The server is stopped and awaited before its root folder is deleted.
            process.Kill();
            process.WaitForExit();
            Directory.Delete(Root, true);
        }
    }
}
