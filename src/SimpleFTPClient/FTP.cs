/*
 * Downloads one remote file over FTP a block at a time, so the caller can report progress between
 * blocks. The public server, port, user and pass fields must be set before Connect. TryChangeDir
 * and CheckFileExists need the connected client, OpenDownload sets up both streams, and DoDownload
 * is then called until it returns 0. FileSize and BytesTotal together give the progress.
 */
using System;
using System.IO;
using FluentFTP;

namespace SimpleFTPClient
{
    /// <summary>
    /// FTP client with a block by block download; FluentFTP carries the protocol
    /// </summary>
    public class FTP
    {
        public string server;
        public int port = 21;
        public string user;
        public string pass;

        public long BytesTotal;
        public long FileSize;

        private FtpClient client;
        private Stream remoteStream;
        private FileStream localStream;
        private readonly byte[] block = new byte[8192];

        public void Connect()
        {
            client = new FtpClient(server, user, pass, port);
            client.Connect();
        }

        public bool TryChangeDir(string dir)
        {
            try
            {
                client.SetWorkingDirectory(dir);
                return true;
            }
            catch (Exception)
            {
                // Any failure counts as false here, not only a missing directory.
                return false;
            }
        }

        public bool CheckFileExists(string name)
        {
            return client.FileExists(name);
        }

        public void OpenDownload(string remoteName, string localPath, bool resume)
        {
            FileSize = client.GetFileSize(remoteName);
            // With resume, the local file is opened for appending, and its current length becomes
            // both BytesTotal and the offset the server reads from. For example, a 3000-byte
            // partial file makes the transfer start at byte 3000. Without resume, the file is
            // truncated and the transfer starts at 0.
            localStream = new FileStream(localPath, resume ? FileMode.Append : FileMode.Create, FileAccess.Write);
            BytesTotal = resume ? localStream.Length : 0;
            remoteStream = client.OpenRead(remoteName, FtpDataType.Binary, BytesTotal);
        }

        /// <summary>
        /// reads the next block into the local file; 0 at the end, when both sides are closed
        /// </summary>
        public int DoDownload()
        {
            int read = remoteStream.Read(block, 0, block.Length);
            if (read == 0)
            {
                remoteStream.Dispose();
                localStream.Dispose();
                return 0;
            }

            localStream.Write(block, 0, read);
            BytesTotal += read;
            return read;
        }
    }
}
