/*
 * Takes a snapshot of the stored settings and writes it back. ReadFromXml copies each value from
 * LocalSettingsMgr into private fields, and FlushIntoXml pushes the same fields back through the
 * matching setters. The fields have no accessors, so the class can only round-trip the settings as
 * a whole. ReadFromXml must run first; otherwise FlushIntoXml writes the field defaults back: null
 * strings, zero numbers and false.
 */
namespace Warehouse.Source
{
    class XmlSettings
    {
        private int _resolution;
        private int _baudRate1;
        private int _baudRate2;
        private string _printerAddress;
        private string _printerAddress2;
        private string _activeLocalization;
        private int _lastUsedSyncType;
        /// <summary>
        /// Five fixed slots of address history, each read and written on its own.
        /// </summary>
        private string _addressHistory1;
        private string _addressHistory2;
        private string _addressHistory3;
        private string _addressHistory4;
        private string _addressHistory5;

        private string _ftpServer;
        /// <summary>
        /// The port is kept as a string; MainActivity parses it with int.Parse when it connects.
        /// </summary>
        private string _ftpPort;
        private string _ftpUsername;
        private string _ftpPassword;

        /// <summary>
        /// Credentials and target for the SQL connection, stored as plain strings like the FTP
        /// ones.
        /// </summary>
        private string _blSqlServer;
        private string _blSqlUserName;
        private string _blSqlPassword;
        private string _blSqlDatabase;

        /// <summary>
        /// TCP endpoint and the text to send over it; the port is also a string here.
        /// </summary>
        private string _tcpServer;
        private string _tcpPort;
        private string _tcpTextToSend;

        private bool _wakeUpGprsChecked;



        /// <summary>
        /// Overwrites every field from the current settings, so any earlier snapshot in this
        /// instance is lost.
        /// </summary>
        public void ReadFromXml()
        {

            _activeLocalization = LocalSettingsMgr.GetActiveLocalization();
            _addressHistory1 = LocalSettingsMgr.GetAddressHistory1();
            _addressHistory2 = LocalSettingsMgr.GetAddressHistory2();
            _addressHistory3 = LocalSettingsMgr.GetAddressHistory3();
            _addressHistory4 = LocalSettingsMgr.GetAddressHistory4();
            _addressHistory5 = LocalSettingsMgr.GetAddressHistory5();
            _baudRate1 = LocalSettingsMgr.GetBaudRate1();
            _baudRate2 = LocalSettingsMgr.GetBaudRate2();
            _blSqlDatabase = LocalSettingsMgr.GetBLSqlDatabase();
            _blSqlPassword = LocalSettingsMgr.GetBLSqlPassword();
            _blSqlServer = LocalSettingsMgr.GetBLSqlServer();
            _blSqlUserName = LocalSettingsMgr.GetBLSqlUserName();
            _ftpPassword = LocalSettingsMgr.GetFtpPassword();
            _ftpPort = LocalSettingsMgr.GetFtpPort();
            _ftpServer = LocalSettingsMgr.GetFtpServer();
            _ftpUsername = LocalSettingsMgr.GetFtpUsername();
            _lastUsedSyncType = LocalSettingsMgr.GetLastUsedSyncType();
            // The first printer uses the indexed getter with slot 1, and the second has its own
            // getter; FlushIntoXml writes them back the same way.
            _printerAddress = LocalSettingsMgr.GetPrinterAddress(1);
            _printerAddress2 = LocalSettingsMgr.GetPrinterAddress2();
            _resolution = LocalSettingsMgr.GetResolution();
            _tcpPort = LocalSettingsMgr.GetTcpPort();
            _tcpServer = LocalSettingsMgr.GetTcpServer();
            _tcpTextToSend = LocalSettingsMgr.GetTcpTextToSend();
            _wakeUpGprsChecked = LocalSettingsMgr.GetWareupgprsChecked();

        }

        /// <summary>
        /// Writes every field back, including nulls for any field that ReadFromXml never filled.
        /// </summary>
        public void FlushIntoXml()
        {
            LocalSettingsMgr.SetActiveLocalization(_activeLocalization);
            LocalSettingsMgr.SetAddressHistory1(_addressHistory1);
            LocalSettingsMgr.SetAddressHistory2(_addressHistory2);
            LocalSettingsMgr.SetAddressHistory3(_addressHistory3);
            LocalSettingsMgr.SetAddressHistory4(_addressHistory4);
            LocalSettingsMgr.SetAddressHistory5(_addressHistory5);
            LocalSettingsMgr.SetBaudRate1(_baudRate1);
            LocalSettingsMgr.SetBaudRate2(_baudRate2);
            LocalSettingsMgr.SetBLSqlDatabase(_blSqlDatabase);
            LocalSettingsMgr.SetBLSqlPassword(_blSqlPassword);
            LocalSettingsMgr.SetBLSqlServer(_blSqlServer);
            LocalSettingsMgr.SetBLSqlUserName(_blSqlUserName);
            // The setter names differ from the getters here (SetFtpAddress for the server,
            // SetFTPPassword, SetTcpToSend), but each one writes back the field that its matching
            // getter filled.
            LocalSettingsMgr.SetFtpAddress(_ftpServer);
            LocalSettingsMgr.SetFTPPassword(_ftpPassword);
            LocalSettingsMgr.SetFTPUsername(_ftpUsername);
            LocalSettingsMgr.SetFtpPort(_ftpPort);
            LocalSettingsMgr.SetLastUsedSyncType(_lastUsedSyncType);
            LocalSettingsMgr.SetPrinterAddress(1, _printerAddress);
            LocalSettingsMgr.SetPrinterAddress2(_printerAddress2);
            LocalSettingsMgr.SetResolution(_resolution);
            LocalSettingsMgr.SetTcpPort(_tcpPort);
            LocalSettingsMgr.SetTcpServer(_tcpServer);
            LocalSettingsMgr.SetTcpToSend(_tcpTextToSend);
            LocalSettingsMgr.SetWakeupgprsChecked(_wakeUpGprsChecked);
        }
    }
}
