/*
 * Keeps the application's settings in one XML document held in memory. The document is loaded from
 * a file in the install directory and mirrored to a copy in a datawh folder under the public
 * Downloads directory. Init(Activity) must run first: it stores the context, turns the file name
 * into a full path and loads the document, taking the external copy over the local one. Getters
 * and setters walk the shared rootNode by element name, and most of them catch a missing node or
 * bad text, keep a fixed default and call TryRecoverFromXmlError to rebuild the file from the
 * template. Setters change only the in-memory tree unless they call SaveToXML themselves. Each
 * save refreshes the external copy, first pulling that copy's installation keys and device names
 * back into the tree.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using System.IO;

// ANDROID:

using Android.App;
using Android.Content;

namespace Warehouse.Source
{
    /// <summary>
    /// Same as 'LocalSettingMgr', but making an effort to work under Android
    /// Has some issues to overcome, like creating default .xml, if non-existent
    /// </summary>
    public class LocalSettingsMgr
    {
        #region Static Variables

        /// <summary>
        /// Starts as a bare name, which File and XmlDocument resolve against the working directory.
        /// Init replaces it with the full path under the install directory.
        /// </summary>
        private static string xmlFileName = "Warehouse.xml";
        /// <summary>
        /// Name of the mirror copy in the datawh folder under Downloads; it differs from the local
        /// file name.
        /// </summary>
        private static string xmlFileNameExternal = "Warehouse_sklad.xml";
        /// <summary>
        /// Shared by every accessor and replaced whole by each load and by CreateDefaultXML, so
        /// rootNode must be re-read from it after either.
        /// </summary>
        private static XmlDocument xmlDoc;
        /// <summary>
        /// Root element every accessor navigates from. It stays null until the first load, so
        /// accessors called before Init fail and go to their catch blocks, or throw if they have
        /// none.
        /// </summary>
        private static XmlNode rootNode;

        public static bool IsLoaded = false;

        /// <summary>
        /// The activity passed to Init; it is used only to post a toast when copying from the
        /// external file fails.
        /// </summary>
        private static Context _context = null;

        /// <summary>
        /// Non-null only while TryRecoverFromXmlError runs. It doubles as a guard, so an accessor
        /// failing during recovery does not start a nested recovery.
        /// </summary>
        private static XmlSettings xmlSetts = null;

        #endregion Static Variables

        #region Static Ctor
        static LocalSettingsMgr()
        {
        }

        #endregion Static Ctor

        #region Public Static Methods

        /// <summary>
        /// this is the one.
        /// activity c is the caller
        /// </summary>
        /// <param name="c"></param>
        public static void Init(Activity c)
        {
            _context = c;
            // Must run before any load. TryExtractXmlFromExternal and SaveLocalXmlToExtended build
            // the local path from the install directory themselves, and this makes xmlFileName
            // point at that same file.
            xmlFileName = Path.Combine
                            (AndroidUpdater.MainActivity.InstallDirectory
                                , xmlFileName);

            // Loads with the external copy replacing the local file whenever it exists, so
            // settings edited in the Downloads folder take effect on each Init.
            LoadFromExternalXML();
        }

        public static void Init()
        {
        }

        #endregion Public Static Methods

        #region Public Gets / Sets for XML Variables

        public static string GetActiveLocalization()
        {
            string retVal = "bg";
            try
            {
                // If Localization or ActiveLanguage is missing, the indexer returns null and
                // InnerText throws. The catch keeps the default and rebuilds the file.
                retVal = rootNode["Localization"]["ActiveLanguage"].InnerText;
            }
            catch
            {
                TryRecoverFromXmlError();
            }

            return retVal;
        }
        public static void SetActiveLocalization(string newLocalization)
        {
            // No catch here: a missing element throws to the caller. The new value stays in memory
            // until SaveToXML.
            rootNode["Localization"]["ActiveLanguage"].InnerText = newLocalization;
        }

        public static List<string> GetLocalizations()
        {
            List<string> retVal = new List<string>();

            // Each child of Languages becomes one entry, so <lang name="N">xx</lang> gives "N
            // (xx)". A child without a name attribute throws, because nothing here is caught.
            foreach (XmlNode nod in rootNode["Localization"]["Languages"].ChildNodes)
            {
                retVal.Add(string.Format("{0} ({1})",
                    nod.Attributes.GetNamedItem("name").Value, nod.InnerText));
            }

            return retVal;
        }
        public static int GetResolution()
        {
            int retVal = 0;
            try
            {
                // Convert.ToInt32 throws on empty or non-numeric text, so a blank Resolution also
                // returns 0 and triggers the rebuild.
                retVal = Convert.ToInt32(rootNode["Display"]["Resolution"].InnerText);
            }
            catch
            {
                // The rebuild resets rootNode, but this call still returns 0 rather than the
                // rebuilt value; only a later call reads the new tree.
                TryRecoverFromXmlError();
            }

            return retVal;
        }
        public static void SetResolution(int newResolution)
        {
            try
            {
                // A failed write goes to the rebuild, and the new value is not written again
                // afterwards.
                rootNode["Display"]["Resolution"].InnerText = newResolution.ToString();
            }
            catch
            {
                TryRecoverFromXmlError();
            }
        }
        public static int GetBaudRate1()
        {
            int retVal = 9600;
            try
            {
                // 9600 is returned both for a missing element and for unparsable text.
                retVal = Convert.ToInt32(rootNode["Printer"]["baud_rate1"].InnerText);
            }
            catch
            {
                TryRecoverFromXmlError();
            }

            return retVal;
        }
        public static void SetBaudRate1(int newBdRate)
        {
            try
            {
                // Only the in-memory tree changes; callers persist it with SaveToXML.
                rootNode["Printer"]["baud_rate1"].InnerText = newBdRate.ToString();
            }
            catch
            {
                TryRecoverFromXmlError();
            }
        }
        public static int GetBaudRate2()
        {
            int retVal = 9600;
            try
            {
                retVal = Convert.ToInt32(rootNode["Printer"]["baud_rate2"].InnerText);
            }
            catch (Exception)
            {
                // After the rebuild, baud_rate2 is set to 9600 in memory. The inner catch swallows
                // any error, so nothing from the recovery reaches the caller, and the return value
                // stays the default.
                try
                {
                    TryRecoverFromXmlError();
                    rootNode["Printer"]["baud_rate2"].InnerText = "9600";
                }
                catch
                {
                }
            }

            return retVal;
        }
        public static void SetBaudRate2(int newBdRate)
        {
            try
            {
                rootNode["Printer"]["baud_rate2"].InnerText = newBdRate.ToString();
            }
            catch
            {
                TryRecoverFromXmlError();
            }
        }

        public static int GetBaudRate(int index)
        {
            int retVal = 9600;

            try
            {
                // Builds the element name from the index: index 3 gives baud_rate3. The template
                // defines 1 to 10, so any other index finds no node and returns 9600.
                string baudNodeName = string.Format("baud_rate{0}", index);
                retVal = Convert.ToInt32(rootNode["Printer"][baudNodeName].InnerText);
            }
            catch
            {
                try
                {
                    // Recovery errors are swallowed here, unlike in GetBaudRate1, where they
                    // propagate out of the catch.
                    TryRecoverFromXmlError();
                }
                catch
                {
                }
            }

            return retVal;
        }
        public static void SetBaudRate(int index, int newBdRate)
        {
            try
            {
                // Same naming as GetBaudRate. In a template file, an index outside 1 to 10 finds
                // no node, so only the rebuild runs and the new value is dropped.
                string baudNodeName = string.Format("baud_rate{0}", index);
                rootNode["Printer"][baudNodeName].InnerText = newBdRate.ToString();
            }
            catch
            {
                TryRecoverFromXmlError();
            }
        }
        public static string GetPrinterAddress(int index)
        {
            string retVal = string.Empty;
            try
            {
                // Index 2 gives port2, the same element GetPrinterAddress2 uses. Every port holds
                // 1 in the template.
                string adrNodeName = string.Format("port{0}", index);
                retVal = rootNode["Printer"][adrNodeName].InnerText;
            }
            catch
            {
                TryRecoverFromXmlError();
            }

            return retVal;
        }
        public static void SetPrinterAddress(int index, string newAddress)
        {
            try
            {
                string adrNodeName = string.Format("port{0}", index);
                rootNode["Printer"][adrNodeName].InnerText = newAddress;
            }
            catch
            {
                TryRecoverFromXmlError();
            }
        }

        public static string GetPrinterAddress2()
        {
            string retVal = string.Empty;
            try
            {
                // Same element as GetPrinterAddress(2); on failure the empty string comes back.
                retVal = rootNode["Printer"]["port2"].InnerText;
            }
            catch
            {
                TryRecoverFromXmlError();
            }

            return retVal;
        }
        public static void SetPrinterAddress2(string newAddress)
        {
            try
            {
                rootNode["Printer"]["port2"].InnerText = newAddress;
            }
            catch
            {
                TryRecoverFromXmlError();
            }
        }

        public static int S_GetBaudRate1()
        {
            int retVal = 9600;
            try
            {
                // Printer2 has the same layout as Printer, so these S_ accessors mirror the
                // Printer ones element for element.
                retVal = Convert.ToInt32(rootNode["Printer2"]["baud_rate1"].InnerText);
            }
            catch
            {
                TryRecoverFromXmlError();
            }

            return retVal;
        }
        public static void S_SetBaudRate1(int newBdRate)
        {
            try
            {
                rootNode["Printer2"]["baud_rate1"].InnerText = newBdRate.ToString();
            }
            catch
            {
                TryRecoverFromXmlError();
            }
        }
        public static int S_GetBaudRate2()
        {
            int retVal = 9600;
            try
            {
                retVal = Convert.ToInt32(rootNode["Printer2"]["baud_rate2"].InnerText);
            }
            catch
            {
                try
                {
                    TryRecoverFromXmlError();
                    // Same fallback as GetBaudRate2, applied to the Printer2 block.
                    rootNode["Printer2"]["baud_rate2"].InnerText = "9600";
                }
                catch
                {
                }
            }

            return retVal;
        }
        public static void S_SetBaudRate2(int newBdRate)
        {
            try
            {
                rootNode["Printer2"]["baud_rate2"].InnerText = newBdRate.ToString();
            }
            catch
            {
                TryRecoverFromXmlError();
            }
        }

        public static int S_GetBaudRate(int index)
        {
            int retVal = 9600;

            try
            {
                string baudNodeName = string.Format("baud_rate{0}", index);
                // Index 4 gives Printer2/baud_rate4, for example. Unknown indexes return 9600 with
                // recovery errors swallowed.
                retVal = Convert.ToInt32(rootNode["Printer2"][baudNodeName].InnerText);
            }
            catch
            {
                try
                {
                    TryRecoverFromXmlError();
                }
                catch
                {
                }
            }

            return retVal;
        }
        public static void S_SetBaudRate(int index, int newBdRate)
        {
            try
            {
                string baudNodeName = string.Format("baud_rate{0}", index);
                rootNode["Printer2"][baudNodeName].InnerText = newBdRate.ToString();
            }
            catch
            {
                TryRecoverFromXmlError();
            }
        }
        public static string S_GetPrinterAddress(int index)
        {
            string retVal = string.Empty;
            try
            {
                string adrNodeName = string.Format("port{0}", index);
                // Empty string on failure, as with GetPrinterAddress.
                retVal = rootNode["Printer2"][adrNodeName].InnerText;
            }
            catch
            {
                TryRecoverFromXmlError();
            }

            return retVal;
        }
        public static void S_SetPrinterAddress(int index, string newAddress)
        {
            try
            {
                string adrNodeName = string.Format("port{0}", index);
                rootNode["Printer2"][adrNodeName].InnerText = newAddress;
            }
            catch
            {
                TryRecoverFromXmlError();
            }
        }

        public static string S_GetPrinterAddress2()
        {
            string retVal = string.Empty;
            try
            {
                retVal = rootNode["Printer2"]["port2"].InnerText;
            }
            catch
            {
                TryRecoverFromXmlError();
            }

            return retVal;
        }
        public static void S_SetPrinterAddress2(string address)
        {
            try
            {
                rootNode["Printer2"]["port2"].InnerText = address;
            }
            catch
            {
                TryRecoverFromXmlError();
            }
        }
        public static string GetFtpServer()
        {
            // A fixed placeholder, returned only when the element path is missing.
            string retVal = "адрес";
            try
            {
                retVal = rootNode["Synchronization"]["FTP"]["address"].InnerText;
            }
            catch
            {
                TryRecoverFromXmlError();
            }

            return retVal;
        }
        public static void SetFtpAddress(string newAddress)
        {
            // No catch: a missing FTP element throws to the caller.
            rootNode["Synchronization"]["FTP"]["address"].InnerText = newAddress;
        }
        public static string GetFtpPort()
        {
            string retVal = "21";
            try
            {
                retVal = rootNode["Synchronization"]["FTP"]["port"].InnerText;
            }
            catch
            {
                TryRecoverFromXmlError();
            }

            return retVal;
        }
        public static void SetFtpPort(string newPort)
        {
            rootNode["Synchronization"]["FTP"]["port"].InnerText = newPort;
        }
        public static string GetFtpUsername()
        {
            string retVal = "user";
            try
            {
                // No recovery here: a missing element only yields the fixed default.
                retVal = rootNode["Synchronization"]["FTP"]["username"].InnerText;
            }
            catch
            {
            }

            return retVal;
        }

        public static void SetFTPUsername(string newUsername)
        {
            rootNode["Synchronization"]["FTP"]["username"].InnerText = newUsername;
        }
        public static string GetFtpPassword()
        {
            string retVal = "pass";
            try
            {
                // Like the username getter, a failure returns the default without touching the
                // file.
                retVal = rootNode["Synchronization"]["FTP"]["password"].InnerText;
            }
            catch
            {
            }

            return retVal;
        }

        public static void SetFTPPassword(string newPassword)
        {
            rootNode["Synchronization"]["FTP"]["password"].InnerText = newPassword;
        }
        public static string GetTcpServer()
        {
            // No catch: a missing TCP element, or a null rootNode before loading, throws to the
            // caller.
            return rootNode["Synchronization"]["TCP"]["address"].InnerText;
        }
        public static void SetTcpServer(string newServer)
        {
            rootNode["Synchronization"]["TCP"]["address"].InnerText = newServer;
        }
        public static string GetTcpPort()
        {
            return rootNode["Synchronization"]["TCP"]["port"].InnerText;
        }
        public static void SetTcpPort(string newPort)
        {
            rootNode["Synchronization"]["TCP"]["port"].InnerText = newPort;
        }
        public static string GetTcpTextToSend()
        {
            return rootNode["Synchronization"]["TCP"]["texttosend"].InnerText;
        }

        public static void SetTcpToSend(string newText)
        {
            rootNode["Synchronization"]["TCP"]["texttosend"].InnerText = newText;
        }
        public static void SetBLSqlServer(string newServer)
        {
            try
            {
                // Errors are swallowed without recovery, so the value is dropped if the JalleNia
                // element is missing.
                rootNode["JalleNia"]["server"].InnerText = newServer;
            }
            catch
            {
            }
        }
        public static string GetBLSqlServer()
        {
            try
            {
                // Returns empty on any failure and never triggers the rebuild.
                return rootNode["JalleNia"]["server"].InnerText;
            }
            catch
            {
                return string.Empty;
            }
        }
        public static void SetBLSqlDatabase(string newDatabase)
        {
            try
            {
                rootNode["JalleNia"]["database"].InnerText = newDatabase;
            }
            catch
            {
            }
        }
        public static string GetBLSqlDatabase()
        {
            try
            {
                return rootNode["JalleNia"]["database"].InnerText;
            }
            catch
            {
                return string.Empty;
            }
        }
        public static void SetBLSqlUserName(string newUserName)
        {
            try
            {
                rootNode["JalleNia"]["username"].InnerText = newUserName;
            }
            catch
            {
            }
        }
        public static string GetBLSqlUserName()
        {
            try
            {
                return rootNode["JalleNia"]["username"].InnerText;
            }
            catch
            {
                return string.Empty;
            }
        }
        public static void SetBLSqlPassword(string newPass)
        {
            try
            {
                rootNode["JalleNia"]["password"].InnerText = newPass;
            }
            catch
            {
            }
        }
        public static string GetBLSqlPassword()
        {
            try
            {
                return rootNode["JalleNia"]["password"].InnerText;
            }
            catch
            {
                return string.Empty;
            }
        }

        #region Address History

        public static string GetAddressHistory1()
        {
            string retVal = string.Empty;
            try
            {
                // A missing AddressHistory element gives empty and rebuilds the file.
                retVal = rootNode["Synchronization"]["AddressHistory"]["url1"].InnerText;
            }
            catch
            {
                TryRecoverFromXmlError();
            }
            return retVal;
        }
        /// <summary>
        /// Rebuilds the settings file when an accessor finds the tree broken. It calls ReadFromXml
        /// on a new XmlSettings, writes the template over the file, reloads it, calls FlushIntoXml
        /// and saves. An exception from these steps is not caught here and leaves through the
        /// calling accessor's catch block. The finally clears xmlSetts, so a later error can start
        /// a new recovery.
        /// </summary>
        private static void TryRecoverFromXmlError()
        {
            // a getter that fails while the old settings are read keeps its default
            if (xmlSetts != null)
                return;

            // Set before any step that can fail, so accessors failing during the steps below
            // return from this method at once instead of recursing.
            xmlSetts = new XmlSettings();
            try
            {
                // get old settings into memory
                xmlSetts.ReadFromXml();

                // Replaces both the file and xmlDoc with the template and also mirrors to the
                // external copy.
                CreateDefaultXML();

                // Reloads the template file and resets rootNode before the flush.
                LoadFromXML();
                xmlSetts.FlushIntoXml();
                // Saves after the flush, so the values written by FlushIntoXml reach the local
                // file and the external copy.
                SaveToXML();
                try
                {
                    // A second mirror attempt; any exception it lets through is ignored, so
                    // recovery still completes.
                    SaveLocalXmlToExtended();
                }
                catch
                { }
            }
            finally
            {
                xmlSetts = null;
            }
        }
        private static void ReadKnownSettings()
        {
        }

        private static void SaveKnownSettings()
        {
        }

        public static void SetAddressHistory1(string newAddress)
        {
            // No catch: a missing element throws to the caller, and nothing is saved here.
            rootNode["Synchronization"]["AddressHistory"]["url1"].InnerText = newAddress;
        }
        public static string GetAddressHistory2()
        {
            string retVal = string.Empty;
            try
            {
                // Returns straight from the try; retVal is used only on the failure path.
                return rootNode["Synchronization"]["AddressHistory"]["url2"].InnerText;
            }
            catch
            {
                TryRecoverFromXmlError();
            }
            return retVal;

        }
        public static void SetAddressHistory2(string newAddress)
        {
            rootNode["Synchronization"]["AddressHistory"]["url2"].InnerText = newAddress;
        }
        public static string GetAddressHistory3()
        {
            string retVal = string.Empty;
            try
            {
                return rootNode["Synchronization"]["AddressHistory"]["url3"].InnerText;
            }
            catch
            {
                TryRecoverFromXmlError();
            }
            return retVal;

        }
        public static void SetAddressHistory3(string newAddress)
        {
            rootNode["Synchronization"]["AddressHistory"]["url3"].InnerText = newAddress;
        }
        public static string GetAddressHistory4()
        {
            string retVal = string.Empty;
            try
            {
                return rootNode["Synchronization"]["AddressHistory"]["url4"].InnerText;
            }
            catch
            {
                TryRecoverFromXmlError();
            }
            return retVal;

        }
        public static void SetAddressHistory4(string newAddress)
        {
            rootNode["Synchronization"]["AddressHistory"]["url4"].InnerText = newAddress;
        }
        public static string GetAddressHistory5()
        {
            string retVal = string.Empty;
            try
            {
                return rootNode["Synchronization"]["AddressHistory"]["url5"].InnerText;
            }
            catch
            {
                TryRecoverFromXmlError();
            }
            return retVal;

        }
        public static void SetAddressHistory5(string newAddress)
        {
            rootNode["Synchronization"]["AddressHistory"]["url5"].InnerText = newAddress;
        }
        #endregion // Address History
        #endregion // Gets/Sets for XML variables

        #region XML services
        /// <summary>
        /// Falls back in order: the local file, then a copy of the external file, then the
        /// template.
        /// </summary>
        public static void LoadFromXML()
        {
            if (!File.Exists(xmlFileName))
            {
                // The external file is copied in only when no local file exists (overwriteLocal
                // false).
                if (!TryExtractXmlFromExternal())
                {
                    CreateDefaultXML();
                }
            }

            xmlDoc = new XmlDocument();
            // A null resolver keeps the loader from fetching external DTDs or entities.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(xmlFileName);
            }
            catch (Exception)
            {
                try
                {
                    // A file that cannot be parsed is overwritten by the template.
                    // CreateDefaultXML replaces xmlDoc before saving, so the next line takes the
                    // template root even if the save fails.
                    CreateDefaultXML();
                }
                catch (Exception)
                {
                }

                rootNode = xmlDoc.DocumentElement;
                return;
            }

            rootNode = xmlDoc.DocumentElement;
        }
        public static void LoadFromExternalXML()
        {
            // Passes true, so an existing external copy always replaces the local file. False
            // comes back when nothing was copied and no local file exists, or on an error, and
            // then the template is written.
            if (!TryExtractXmlFromExternal(true))
            {
                CreateDefaultXML();
            }

            xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(xmlFileName);
            }
            catch (Exception)
            {
                // Unlike LoadFromXML, this is not wrapped, so a failure to write the template
                // propagates to Init.
                CreateDefaultXML();
                rootNode = xmlDoc.DocumentElement;

                return;
            }

            rootNode = xmlDoc.DocumentElement;
        }
        public static void SaveToXML()
        {
            // Writes the in-memory tree first. The mirror step can then pull installation keys and
            // devices from the old external copy into the tree and save again before replacing
            // that copy.
            xmlDoc.Save(xmlFileName);

            SaveLocalXmlToExtended();
        }
        /// <summary>
        /// Replaces the whole in-memory tree with a fixed template and writes it over the local
        /// file. rootNode is not updated here; callers must reset it from xmlDoc.
        /// </summary>
        public static void CreateDefaultXML()
        {
            xmlDoc = new XmlDocument();
            xmlDoc.LoadXml
            (
                "<Settings>" +
                "	<Localization>" +
                "		<Languages>" +
                "			<lang name=\"Български\">bg</lang>" +
                "			<lang name=\"Английски\">en</lang>" +
                "		</Languages>" +
                "		<ActiveLanguage>bg</ActiveLanguage>" +
                "	</Localization>" +
                "	<Display>" +
                "		<Resolution>0</Resolution>" +
                "	</Display>" +
                "	<Printer>" +
                "		<baud_rate1>9600</baud_rate1>" +
                "		<baud_rate2>9600</baud_rate2>" +
                "		<baud_rate3>9600</baud_rate3>" +
                "		<baud_rate4>9600</baud_rate4>" +
                "		<baud_rate5>9600</baud_rate5>" +
                "		<baud_rate6>9600</baud_rate6>" +
                "		<baud_rate7>9600</baud_rate7>" +
                "		<baud_rate8>9600</baud_rate8>" +
                "		<baud_rate9>9600</baud_rate9>" +
                "		<baud_rate10>9600</baud_rate10>" +
                "		<port1>1</port1>" +
                "		<port2>1</port2>" +
                "		<port3>1</port3>" +
                "		<port4>1</port4>" +
                "		<port5>1</port5>" +
                "		<port6>1</port6>" +
                "		<port7>1</port7>" +
                "		<port8>1</port8>" +
                "		<port9>1</port9>" +
                "		<port10>1</port10>" +
                "	</Printer>" +
                "	<Printer2>" +
                "		<baud_rate1>9600</baud_rate1>" +
                "		<baud_rate2>9600</baud_rate2>" +
                "		<baud_rate3>9600</baud_rate3>" +
                "		<baud_rate4>9600</baud_rate4>" +
                "		<baud_rate5>9600</baud_rate5>" +
                "		<baud_rate6>9600</baud_rate6>" +
                "		<baud_rate7>9600</baud_rate7>" +
                "		<baud_rate8>9600</baud_rate8>" +
                "		<baud_rate9>9600</baud_rate9>" +
                "		<baud_rate10>9600</baud_rate10>" +
                "		<port1>1</port1>" +
                "		<port2>1</port2>" +
                "		<port3>1</port3>" +
                "		<port4>1</port4>" +
                "		<port5>1</port5>" +
                "		<port6>1</port6>" +
                "		<port7>1</port7>" +
                "		<port8>1</port8>" +
                "		<port9>1</port9>" +
                "		<port10>1</port10>" +
                "	</Printer2>" +
                "	<Scanner>" +
                "	</Scanner>" +
                "	<Synchronization>" +
                "		<FTP>" +
                "			<address>192.168.1.77</address>" +
                "			<port>21</port>" +
                "			<username>ftp1</username>" +
                "			<password>ftp1</password>" +
                "		</FTP>" +
                "		<TCP>" +
                "			<address>192.168.0.1</address>" +
                "			<port>14210</port>" +
                "			<texttosend></texttosend>" +
                "		</TCP>" +
                "		<E-Mail></E-Mail>" +
                "		<ActiveSync></ActiveSync>" +
                "		<Lastusedsync>0</Lastusedsync>" +
                "       <AddressHistory>" +
                "           <url1></url1>" +
                "           <url2></url2>" +
                "           <url3></url3>" +
                "           <url4></url4>" +
                "           <url5></url5>" +
                "       </AddressHistory>" +
                "       <Wakeupgprs>0</Wakeupgprs>" +
                "       <SelectedTables>000000000000</SelectedTables>" +
                "	</Synchronization>" +
                "	<JalleNia>" +
                "		<server>sample server</server>" +
                "		<database>sample db</database>" +
                "		<username>user1</username>" +
                "		<password>pass1</password>" +
                "	</JalleNia>" +
                "	<Installation>" +
                "		<key1></key1>" +
                "		<key2></key2>" +
                "		<key3></key3>" +
                "		<key4></key4>" +
                "		<key5></key5>" +
                "		<device1>AND1</device1>" +
                "		<device2>AND2</device2>" +
                "		<device3>AND3</device3>" +
                "		<device4>AND4</device4>" +
                "		<device5>AND5</device5>" +
                "		<device>WM</device>" +
                "	</Installation>" +
                "</Settings>"
            );

            xmlDoc.Save(xmlFileName);

            // Mirroring right after the reset copies installation keys and device names from an
            // existing external file into the new tree, so they survive it.
            SaveLocalXmlToExtended();
        }

        #endregion // ... Xml services

        #region Sync services - access to xml
        public static void SetLastUsedSyncType(int p)
        {
            try
            {
                // Persists at once; all errors, save failures included, are ignored.
                rootNode["Synchronization"]["Lastusedsync"].InnerText = p.ToString();
                SaveToXML();
            }
            catch
            {
            }
        }
        public static int GetLastUsedSyncType()
        {
            string tmp = string.Empty;
            try
            {
                // Empty text returns 0 directly. A missing element leaves tmp empty, which the
                // conversion below rejects, and that also gives 0.
                tmp = rootNode["Synchronization"]["Lastusedsync"].InnerText.Trim();
                if (tmp.Length < 1)
                    return 0;
            }
            catch (Exception)
            {
            }

            int retVal = 0;
            try
            {
                // Non-numeric text such as "x" throws here and leaves 0; "2" gives 2.
                retVal = Convert.ToInt32(tmp);
            }
            catch
            {
            }
            return retVal;
        }

        #endregion  // Sync services - access to xml
        #region Address history services - special methods to access the xml

        /// <summary>
        /// Keeps up to five distinct addresses in url1 to url5. A new address fills the first empty
        /// slot. When all five are set, it goes into url1, the others move down one, and the old
        /// url5 is dropped.
        /// </summary>
        public static void RememberThisAddress(string address)
        {
            // Trim throws on null. Only non-blank text goes on.
            address = address.Trim();
            if (string.IsNullOrEmpty(address))
                return;

            string adr1 = LocalSettingsMgr.GetAddressHistory1().Trim();
            string adr2 = LocalSettingsMgr.GetAddressHistory2().Trim();
            string adr3 = LocalSettingsMgr.GetAddressHistory3().Trim();
            string adr4 = LocalSettingsMgr.GetAddressHistory4().Trim();
            string adr5 = LocalSettingsMgr.GetAddressHistory5().Trim();

            // Duplicates are matched without regard to case, so "Host" is not stored when "host"
            // is already there.
            if (AddressExists(address))
                return;

            /// NEW, PUSH DOWN LOGIC
            if (string.IsNullOrEmpty(adr1))
            {
                // Example: url1 = a, url2 empty, url3 = c. The new address goes into url2, not to
                // the top, and c stays where it is.
                SetAddressHistory1(address);
            }
            else if (string.IsNullOrEmpty(adr2))
            {
                SetAddressHistory2(address);
            }
            else if (string.IsNullOrEmpty(adr3))
            {
                SetAddressHistory3(address);
            }
            else if (string.IsNullOrEmpty(adr4))
            {
                SetAddressHistory4(address);
            }
            else if (string.IsNullOrEmpty(adr5))
            {
                SetAddressHistory5(address);
            }

            /// OLD, PUSH ALL LOGIC
            else
            {
                /// all are full, push down
                SetAddressHistory5(adr4);
                // Uses the values read above, so each old value moves even after its slot is
                // overwritten: a,b,c,d,e plus f gives f,a,b,c,d.
                SetAddressHistory4(adr3);
                SetAddressHistory3(adr2);
                SetAddressHistory2(adr1);
                SetAddressHistory1(address);
            }


            // Reached on every path that stores something, so the history is always saved at once.
            SaveToXML();
        }
        /// <summary>
        /// Reports an empty address as present, so callers never store it. Stored values are
        /// trimmed before the case-insensitive compare; adr itself is compared as given.
        /// </summary>
        private static bool AddressExists(string adr)
        {
            if (string.IsNullOrEmpty(adr))
                return true;

            string adr1 = LocalSettingsMgr.GetAddressHistory1().Trim();
            string adr2 = LocalSettingsMgr.GetAddressHistory2().Trim();
            string adr3 = LocalSettingsMgr.GetAddressHistory3().Trim();
            string adr4 = LocalSettingsMgr.GetAddressHistory4().Trim();
            string adr5 = LocalSettingsMgr.GetAddressHistory5().Trim();

            return (string.Compare(adr1, adr, true) == 0
                || string.Compare(adr2, adr, true) == 0
                || string.Compare(adr3, adr, true) == 0
                || string.Compare(adr4, adr, true) == 0
                || string.Compare(adr5, adr, true) == 0);
        }
        #endregion // Address history services - special methods to access the xml
        #region User Interface Settings access methods

        public static void SetWakeupgprsChecked(bool comboChecked)
        {
            try
            {
                // Stores "1" or "0" and saves at once.
                rootNode["Synchronization"]["Wakeupgprs"].InnerText = comboChecked ? "1" : "0";
                SaveToXML();
            }
            catch
            {
                // The rebuild does not retry the write, so the new flag is lost if the element was
                // missing.
                TryRecoverFromXmlError();
            }
        }
        public static bool GetWareupgprsChecked()
        {
            string tmp = string.Empty;
            try
            {
                tmp = rootNode["Synchronization"]["Wakeupgprs"].InnerText.Trim();
                if (tmp.Length < 1)
                    return false;
            }
            catch (Exception)
            {
            }

            bool retVal = false;
            try
            {
                // Only exactly "1" after trimming counts as checked. "0", "true", blank or a
                // missing element all give false.
                retVal = tmp.CompareTo("1") == 0;
            }
            catch
            {
            }
            return retVal;
        }
        public static void SetSelectedTablesForExportString(string str)
        {
            try
            {
                rootNode["Synchronization"]["SelectedTables"].InnerText = str;
                SaveToXML();
            }
            catch
            {
                TryRecoverFromXmlError();
            }
        }
        public static string GetSelectedTablesForExportString()
        {
            string retVal = string.Empty;
            try
            {
                // Trimmed, so stray whitespace around the selection string is not returned.
                retVal = rootNode["Synchronization"]["SelectedTables"].InnerText.Trim();
            }
            catch
            {
                // On failure returns "0", which is shorter than the twelve-character default in
                // the template.
                retVal = "0";
                TryRecoverFromXmlError();
            }

            return retVal;
        }
        #endregion // User Interface Settings access methods
        #region Device/Keys Access Methods
        public static string GetKey(int idx)
        {
            // Clamps to the five key elements the template defines: 0 reads key1, and 9 reads
            // key5.
            if (idx < 1)
                idx = 1;
            if (idx > 5)
                idx = 5;

            return GetKey("key" + idx.ToString());
        }
        public static string GetKey(string xk)
        {
            string retVal = string.Empty;
            try
            {
                // xk can name any child of Installation, not only keys. A missing name returns
                // empty and triggers the rebuild.
                retVal = rootNode["Installation"][xk].InnerText.Trim();
            }
            catch
            {
                retVal = "";
                TryRecoverFromXmlError();
            }

            return retVal;
        }
        public static void SetKey(int idx, string newValue)
        {
            // Same clamping as GetKey, so an out-of-range index overwrites key1 or key5.
            if (idx > 5)
                idx = 5;
            if (idx < 1)
                idx = 1;

            string xk = "key" + idx.ToString();
            try
            {
                rootNode["Installation"][xk].InnerText = newValue;
            }
            catch
            {
                TryRecoverFromXmlError();
            }
        }
        public static string GetDevice()
        {
            string retVal = string.Empty;
            try
            {
                // Reads the single device element, separate from device1 to device5.
                retVal = rootNode["Installation"]["device"].InnerText.Trim();
            }
            catch
            {
                retVal = "";
                TryRecoverFromXmlError();
            }

            return retVal;
        }
        public static string GetDevice(int idx)
        {
            string retVal = string.Empty;
            // No clamping, unlike GetKey. The template has no device6, so index 6 returns empty
            // and triggers the rebuild.
            string xk = "device" + idx.ToString();
            try
            {
                retVal = rootNode["Installation"][xk].InnerText.Trim();
            }
            catch
            {
                retVal = "";
                TryRecoverFromXmlError();
            }

            return retVal;
        }
        public static void SetDevice(string k)
        {
            try
            {
                rootNode["Installation"]["device"].InnerText = k;
            }
            catch
            {
                TryRecoverFromXmlError();
            }
        }
        public static void SetDevice(int idx, string k)
        {
            // Also unclamped: an index outside 1 to 5 finds no element and only runs the rebuild.
            string xk = "device" + idx.ToString();
            try
            {
                rootNode["Installation"][xk].InnerText = k;
            }
            catch
            {
                TryRecoverFromXmlError();
            }
        }

        #endregion // Device/Keys Access Methods
        #region Advanced xml services (settings saved to device's external storage)

        /// <summary>
        /// OPTIONAL: IF THE XML DOESN'T EXIST, EXTRACT EQUIPPED XML FROM PUBLIC LOCATION
        /// </summary>
        private static bool TryExtractXmlFromExternal()
        {
            return TryExtractXmlFromExternal(false);
        }

        /// <summary>
        /// Returns true when a usable local file exists afterwards, whether it was just copied or
        /// was already there.
        /// </summary>
        public static bool TryExtractXmlFromExternal(bool overwriteLocal)
        {
            bool success = false;

            try
            {
                string pubRtDir = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).ToString();

                // The external copy lives in Downloads/datawh, the same folder
                // SaveLocalXmlToExtended writes to.
                pubRtDir = Path.Combine(pubRtDir, "datawh");

                string pubFullFile = Path.Combine(pubRtDir, xmlFileNameExternal);

                // Built from the literal name rather than xmlFileName; after Init both name the
                // same file.
                string localFullFile = Path.Combine(AndroidUpdater.MainActivity.InstallDirectory, "Warehouse.xml");
                // Copies when the external file exists and either no local file exists or
                // overwriting was asked for. For example, overwriteLocal false with both files
                // present keeps the local file and still returns true.
                if ((!File.Exists(localFullFile) || overwriteLocal) && File.Exists(pubFullFile))
                {
                    if (File.Exists(localFullFile))
                    {
                        // File.Copy without overwrite fails on an existing target, so the old
                        // local file is deleted first.
                        File.Delete(localFullFile);
                    }
                    File.Copy(pubFullFile, localFullFile);
                    success = true;
                }
                else if (File.Exists(localFullFile))
                {
                    success = true;
                }
            }
            catch (Exception ex)
            {
                (_context as Activity).RunOnUiThread(() =>
                {
                    // The error message is shown as a long toast posted to the UI thread, and the
                    // method returns false.
                    Android.Widget.Toast.MakeText(_context, ex.Message, Android.Widget.ToastLength.Long).Show();
                });
            }

            return success;
        }


        /// <summary>
        /// Mirrors the local file to Downloads/datawh, keeping the installation keys and device
        /// names that the old external copy holds.
        /// </summary>
        private static void SaveLocalXmlToExtended()
        {
            string pubRtDir = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).ToString();

            pubRtDir = Path.Combine(pubRtDir, "datawh");

            string pubFullFile = Path.Combine(pubRtDir, xmlFileNameExternal);

            string localFullFile = Path.Combine(AndroidUpdater.MainActivity.InstallDirectory, "Warehouse.xml");


            // Resolves to the same folder as pubRtDir above.
            var datawhDir = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).ToString(), "datawh");


            // The mirror is best effort: errors inside this block are caught and dropped. Errors
            // from resolving the Downloads path above are not caught.
            try
            {
                if (!Directory.Exists(datawhDir))
                {
                    Directory.CreateDirectory(datawhDir);
                }


                // When an external copy exists, its keys and device names win. They are written
                // into the in-memory tree, the local file is saved, and the old copy is deleted so
                // the copy step can create it anew.
                if (File.Exists(pubFullFile))
                {
                    #region read existing special settings

                    XmlDocument docOld = new XmlDocument();
                    docOld.XmlResolver = null;
                    docOld.Load(pubFullFile);
                    // All ten values are read before anything is set. A missing element throws on
                    // a null node and leaves both files as they were.
                    string key1 = ((XmlNode)docOld.DocumentElement["Installation"]["key1"]).InnerText.ToString();
                    string key2 = ((XmlNode)docOld.DocumentElement["Installation"]["key2"]).InnerText.ToString();
                    string key3 = ((XmlNode)docOld.DocumentElement["Installation"]["key3"]).InnerText.ToString();
                    string key4 = ((XmlNode)docOld.DocumentElement["Installation"]["key4"]).InnerText.ToString();
                    string key5 = ((XmlNode)docOld.DocumentElement["Installation"]["key5"]).InnerText.ToString();

                    string dev1 = ((XmlNode)docOld.DocumentElement["Installation"]["device1"]).InnerText.ToString();
                    string dev2 = ((XmlNode)docOld.DocumentElement["Installation"]["device2"]).InnerText.ToString();
                    string dev3 = ((XmlNode)docOld.DocumentElement["Installation"]["device3"]).InnerText.ToString();
                    string dev4 = ((XmlNode)docOld.DocumentElement["Installation"]["device4"]).InnerText.ToString();
                    string dev5 = ((XmlNode)docOld.DocumentElement["Installation"]["device5"]).InnerText.ToString();

                    SetKey(1, key1);
                    SetKey(2, key2);
                    SetKey(3, key3);
                    SetKey(4, key4);
                    SetKey(5, key5);

                    SetDevice(1, dev1);
                    SetDevice(2, dev2);
                    SetDevice(3, dev3);
                    SetDevice(4, dev4);
                    SetDevice(5, dev5);
                    // Saves directly rather than through SaveToXML, which would call this method
                    // again.
                    xmlDoc.Save(xmlFileName);
                    File.Delete(pubFullFile);
                    #endregion // read existing special settings
                }

                // just save the new version of it
                File.Copy(localFullFile, pubFullFile);
            }
            catch (Exception ex)
            {
                var xx = ex.Message;
            }
        }


        #endregion // Advanced xml services (settings saved to device's external storage)

        /// <summary>
        /// Finds a device slot by name. It first looks for a case-insensitive match among device1
        /// to device5, taking the lowest index. Failing that, it takes the highest-numbered empty
        /// slot, and otherwise returns -1. Example: devices AND1, blank, X, blank, Y and name Z
        /// give 4; with the template's AND1 to AND5, any unknown name gives -1.
        /// </summary>
        public static int GetDeviceIndex(string dName)
        {
            int devIndex = -1;

            // A blank name matches the first blank slot in this pass; a null name throws on
            // ToLower.
            if (dName.ToLower().CompareTo(GetDevice(1).ToLower()) == 0)
                devIndex = 1;
            else if (dName.ToLower().CompareTo(GetDevice(2).ToLower()) == 0)
                devIndex = 2;
            else if (dName.ToLower().CompareTo(GetDevice(3).ToLower()) == 0)
                devIndex = 3;
            else if (dName.ToLower().CompareTo(GetDevice(4).ToLower()) == 0)
                devIndex = 4;
            else if (dName.ToLower().CompareTo(GetDevice(5).ToLower()) == 0)
                devIndex = 5;

            // A match ends the search before the empty-slot scan runs.
            if (devIndex > 0)
                return devIndex;

            // return the last index that is empty, if present
            if (GetDevice(1).Trim().Length == 0)
                devIndex = 1;
            // Later checks overwrite earlier ones, so the highest empty index wins.
            if (GetDevice(2).Trim().Length == 0)
                devIndex = 2;
            if (GetDevice(3).Trim().Length == 0)
                devIndex = 3;
            if (GetDevice(4).Trim().Length == 0)
                devIndex = 4;
            if (GetDevice(5).Trim().Length == 0)
                devIndex = 5;

            // or return -1 in negative case
            return devIndex;
        }
        /// <summary>
        /// Moves keys and devices one index up: slot i goes to i+1 for i from 4 down to 1, the old
        /// slot 5 is lost, and slot 1 is cleared for a new entry. For example, devices A,B,C,D,E
        /// become blank,A,B,C,D. Changes stay in memory until SaveToXML.
        /// </summary>
        public static void PushRegKeysDown()
        {
            string lastDev = GetDevice(4);
            string lastKey = GetKey(4);

            // Runs from 4 downward, so each slot is copied into the next before it is overwritten.
            for (int i = 4; i > 0; i--)
            {
                lastDev = GetDevice(i);
                lastKey = GetKey(i);
                SetDevice(i + 1, lastDev);
                SetKey(i + 1, lastKey);
            }

            // Clears slot 1; the next registration can take it, since GetDeviceIndex also counts
            // empty slots.
            SetDevice(1, "");
            SetKey(1, "");
        }
    }
}
