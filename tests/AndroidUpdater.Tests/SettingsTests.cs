/*
 * Tests LocalSettingsMgr, Env and ColorFilterGenerator directly, with Phone.Start only preparing
 * the device and its settings files. Passing keep: true restarts over the files already saved, so
 * a test can delete one file and see which values come back from the other. The tests cover the
 * local XML and its sdcard copy, the five-slot address history, the key and device slots, how
 * saving merges the two files, rebuilding a file that lacks its Display section, the device name
 * fallback, and the hue and saturation matrices.
 */
using System.IO;
using System.Xml;
using Android.Graphics;
using Warehouse.Source;
using Xunit;

namespace AndroidUpdater.Tests
{
    public class SettingsTests
    {
        readonly StringWriter output = new StringWriter();

        /// <summary>
        /// Reads slots 1 to 5 through a getter that takes the slot number, such as GetKey or
        /// GetDevice, into an array in slot order.
        /// </summary>
        static string[] Slots(System.Func<int, string> slot) => new[] { slot(1), slot(2), slot(3), slot(4), slot(5) };

        /// <summary>
        /// The five address-history entries in slot order; slot 1 holds the newest once the history
        /// is full.
        /// </summary>
        static string[] History() => new[] { LocalSettingsMgr.GetAddressHistory1(), LocalSettingsMgr.GetAddressHistory2(),
            LocalSettingsMgr.GetAddressHistory3(), LocalSettingsMgr.GetAddressHistory4(), LocalSettingsMgr.GetAddressHistory5() };

        [Fact]
        public void SavedValuesAreReadBackFromEitherFile()
        {
            Phone.Start(output);
            LocalSettingsMgr.SetFtpAddress("127.0.0.1");
            LocalSettingsMgr.SetDevice("D1");
            LocalSettingsMgr.SaveToXML();

            // A restart over the saved files brings the FTP address back.
            Phone.Start(output, keep: true);
            Assert.Equal("127.0.0.1", LocalSettingsMgr.GetFtpServer());

            // With the sdcard copy deleted, the device name still loads from the local XML.
            File.Delete(Phone.SdcardCopy);
            Phone.Start(output, keep: true);
            Assert.Equal("D1", LocalSettingsMgr.GetDevice());

            // Saving again rewrites the sdcard copy, so once the local XML is deleted the device
            // name and the two default localizations still load from that copy.
            LocalSettingsMgr.SaveToXML();
            File.Delete(Phone.LocalXml);
            Phone.Start(output, keep: true);
            Assert.Equal("D1", LocalSettingsMgr.GetDevice());
            Assert.Equal(new[] { "Български (bg)", "Английски (en)" }, LocalSettingsMgr.GetLocalizations());
        }

        [Fact]
        public void RememberThisAddressFillsThenPushesDown()
        {
            Phone.Start(output);
            // The addresses fill the empty slots from slot 1 down, and "A3" is not added because
            // it matches "a3" when case is ignored.
            foreach (var address in new[] { "a1", "a2", "a3", "a4", "a5", "A3" })
                LocalSettingsMgr.RememberThisAddress(address);
            Assert.Equal(new[] { "a1", "a2", "a3", "a4", "a5" }, History());

            // With all five slots full, a new address goes into slot 1 and the rest move down one,
            // so "a5" drops off.
            LocalSettingsMgr.RememberThisAddress("a6");
            Assert.Equal(new[] { "a6", "a1", "a2", "a3", "a4" }, History());
        }

        [Fact]
        public void InstallationSlots()
        {
            Phone.Start(output);
            // "and3" matches slot 3 when case is ignored, and an unmatched name gives -1 here, but
            // 4 once slots 2 and 4 are emptied, so an unmatched name takes an empty slot, here the
            // higher one.
            Assert.Equal(3, LocalSettingsMgr.GetDeviceIndex("and3"));
            Assert.Equal(-1, LocalSettingsMgr.GetDeviceIndex("other"));
            LocalSettingsMgr.SetDevice(2, "");
            LocalSettingsMgr.SetDevice(4, "");
            Assert.Equal(4, LocalSettingsMgr.GetDeviceIndex("other"));

            for (int i = 1; i <= 5; i++)
                LocalSettingsMgr.SetKey(i, "k" + i);
            // Keys and devices both move down one slot: slot 1 becomes empty and slot 5's values
            // drop off, so "k5" is gone and devices 1 and 3 land in slots 2 and 4.
            LocalSettingsMgr.PushRegKeysDown();
            Assert.Equal(new[] { "", "k1", "k2", "k3", "k4" }, Slots(LocalSettingsMgr.GetKey));
            Assert.Equal(new[] { "", "AND1", "", "AND3", "" }, Slots(LocalSettingsMgr.GetDevice));
        }

        [Fact]
        public void SaveKeepsTheKeysAndDevicesOfTheSdcardCopy()
        {
            Phone.Start(output);
            var copy = new XmlDocument();
            copy.Load(Phone.SdcardCopy);
            // The installation values are edited in the sdcard copy behind the app's back.
            copy.DocumentElement["Installation"]["key1"].InnerText = "sdcard key";
            copy.DocumentElement["Installation"]["device2"].InnerText = "sdcard device";
            copy.Save(Phone.SdcardCopy);

            LocalSettingsMgr.SetKey(1, "app key");
            LocalSettingsMgr.SetFtpAddress("127.0.0.1");
            // The save takes the key and device slots from the sdcard copy and not from the app's
            // own values, while the FTP address goes the other way, from the app into the copy.
            LocalSettingsMgr.SaveToXML();

            Assert.Equal("sdcard key", LocalSettingsMgr.GetKey(1));
            Assert.Equal("sdcard device", LocalSettingsMgr.GetDevice(2));
            copy.Load(Phone.SdcardCopy);
            Assert.Equal("127.0.0.1", copy.DocumentElement["Synchronization"]["FTP"]["address"].InnerText);
            Assert.Equal("sdcard key", copy.DocumentElement["Installation"]["key1"].InnerText);
        }

        [Fact]
        public void OlderSettingsFileIsRebuiltKeepingItsValues()
        {
            Phone.Start(output);
            var old = new XmlDocument();
            old.Load(Phone.SdcardCopy);
            // Removing Display makes the file an older layout; on restart the app rebuilds the
            // local XML with Resolution 0 and keeps the FTP address that the file held.
            old.DocumentElement.RemoveChild(old.DocumentElement["Display"]);
            old.DocumentElement["Synchronization"]["FTP"]["address"].InnerText = "127.0.0.1";
            old.Save(Phone.SdcardCopy);
            Phone.Start(output, keep: true);

            Assert.Equal(0, LocalSettingsMgr.GetResolution());

            var rebuilt = new XmlDocument();
            rebuilt.Load(Phone.LocalXml);
            Assert.Equal("0", rebuilt.DocumentElement["Display"]["Resolution"].InnerText);
            Assert.Equal("127.0.0.1", rebuilt.DocumentElement["Synchronization"]["FTP"]["address"].InnerText);
            Assert.Equal("127.0.0.1", LocalSettingsMgr.GetFtpServer());
        }

        [Fact]
        public void EnvNamesTheDeviceAndShowsMessages()
        {
            var device = Phone.Start(output);
            // With an empty device setting the name falls back to "R2D2", and a set device is
            // returned as it is.
            LocalSettingsMgr.SetDevice("");
            Assert.Equal("R2D2", Env.GetDeviceName());
            LocalSettingsMgr.SetDevice("D9");
            Assert.Equal("D9", Env.GetDeviceName());

            Env.ShowMessage(device.Top, "съобщение");
            // The dialog is waited for with WaitFor rather than expected at once when ShowMessage
            // returns.
            Assert.True(device.WaitFor(() => device.Dialog != null, "no dialog"));
            Assert.Equal("Внимание", device.Dialog.Title);
            Assert.Equal("съобщение", device.Dialog.Message);
        }

        [Fact]
        public void ColorFiltersFollowTheirFormulasWithinTheirLimits()
        {
            var hue = new ColorMatrix();
            ColorFilterGenerator.adjustHue(hue, 0);
            // A hue of 0 leaves the identity matrix unchanged.
            Assert.Equal(new ColorMatrix().GetArray(), hue.GetArray());

            // at 180 degrees cos = -1 and sin = 0: each colour row is 2 * lum, less 1 on the diagonal
            ColorFilterGenerator.adjustHue(hue, 180);
            // For example, the red row is 2 * 0.213 - 1 = -0.574, 2 * 0.715 = 1.43 and 2 * 0.072 =
            // 0.144, and the alpha row stays the identity row.
            var expected = new[] { -0.574f, 1.43f, 0.144f, 0, 0, 0.426f, 0.43f, 0.144f, 0, 0, 0.426f, 1.43f, -0.856f, 0, 0, 0, 0, 0, 1, 0 };
            for (int i = 0; i < 20; i++)
                Assert.Equal(expected[i], hue.GetArray()[i], 4);
            var clamped = new ColorMatrix();
            // Starting from a new identity matrix, 540 gives exactly the 180-degree result.
            ColorFilterGenerator.adjustHue(clamped, 540);
            Assert.Equal(hue.GetArray(), clamped.GetArray());

            var grey = new ColorMatrix();
            // At -300 all three colour rows hold the same weights, 0.3086, 0.6094 and 0.082, with
            // no offset, so each output channel is one weighted sum and the colour turns grey.
            ColorFilterGenerator.adjustSaturation(grey, -300);
            for (int row = 0; row < 3; row++)
                Assert.Equal(new[] { 0.3086f, 0.6094f, 0.082f, 0, 0 }, grey.GetArray()[(row * 5)..(row * 5 + 5)]);
        }
    }
}
