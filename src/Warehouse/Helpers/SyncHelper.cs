using System;
using SimpleFTPClient;

namespace Warehouse.Helpers
{
    public class SyncHelper
    {
        /// <summary>
        /// connects and logs in with ftp's settings; the caller goes on with the connected ftp
        /// </summary>
        public static bool TestConnection(ref FTP ftp)
        {
            try
            {
                ftp.Connect();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
