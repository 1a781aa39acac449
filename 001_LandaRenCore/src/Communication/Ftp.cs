namespace LandaRen.Core.Communication
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Net;
    using LandaRen.Core.Communication.DataAccess;
    using LandaRen.Core.Servers;
    using LandaRen.Core.Utilities;

    /// <summary>
    /// This class will encapsultate the access to FTP
    /// </summary>
    public class Ftp
    {
        private readonly int serverIdValue;

        private readonly string connectionStringValue = string.Empty;

        private string ftpPasswordValue;

        /// <summary>
        /// Filled only by the database lookup; stays 0 when the IP, user and password constructor
        /// is used.
        /// </summary>
        private int ftpPortValue;

        private string ftpUsernameValue;

        private string ipAddressValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="Ftp" /> class.
        /// </summary>
        /// <param name="serverId">serverId to which we ftp to</param>
        /// <param name="connectionString">server from it gets queried</param>
        public Ftp(int serverId, string connectionString)
        {              
            // Both database constructors query the connection details right away, so a lookup
            // failure surfaces from the constructor.
            connectionStringValue = connectionString.SanitizeConnectionString();
            serverIdValue = serverId;            
            this.GetFtpConnectionInfo();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Ftp"/> class.
        /// </summary>
        /// <param name="currentServer">current server</param>
        public Ftp(Server currentServer)
        {
            // WeldeRioDb is used as the connection string as it stands. The server's FTP address
            // (its IPAddress when no separate one is stored) stays when the lookup finds none.
            connectionStringValue = currentServer.WeldeRioDb;
            serverIdValue = currentServer.ServerID;
            ipAddressValue = currentServer.IPAddressFtp;
            this.GetFtpConnectionInfo();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Ftp"/> class.
        /// </summary>
        /// <param name="serverIPAddress">Ip address of the server</param>
        /// <param name="userID">username</param>
        /// <param name="password">password</param>
        public Ftp(string serverIPAddress, string userID, string password)
        {
            // No database lookup here. FTPPort stays 0, and the credentials are exactly the values
            // passed.
            ipAddressValue = serverIPAddress;
            ftpUsernameValue = userID;
            ftpPasswordValue = password;
        }

        /// <summary>
        /// Gets FTP password
        /// </summary>
        public string FTPPassword
        {
            get
            {
                return ftpPasswordValue;
            }
        }

        /// <summary>
        /// Gets FTP port
        /// </summary>
        public int FTPPort
        {
            get
            {
                return ftpPortValue;
            }
        }

        /// <summary>
        /// Gets FTP username
        /// </summary>
        public string FTPUsername 
        {
            get
            {
                return ftpUsernameValue;
            }
        } 

        /// <summary>
        /// Gets the IP address
        /// </summary>
        public string IPAddress 
        {
            get
            {
                return ipAddressValue;
            }
        }

        /// <summary>
        /// Uploads specified file to the specified URI
        /// </summary>
        /// <param name="filePath">file name with path on local machine</param>
        /// <param name="destinationFilePath">Whole URI target destination of the file</param>
        /// <param name="userID">Username</param>
        /// <param name="password">Password</param>
        public static void Upload(string filePath, string destinationFilePath, string userID, string password) 
        {
            // The FileStream is disposed by the Stream overload once the transfer ends.
            Upload(new FileStream(filePath, FileMode.Open, FileAccess.Read), destinationFilePath, userID, password);
        }

        /// <summary>
        /// Uploads the stream to the URI provided on the FTP server using the given credentials
        /// </summary>
        /// <param name="fileStream">file stream</param>
        /// <param name="destinationFilePath">destination (where will the file be stored)</param>
        /// <param name="userID">username</param>
        /// <param name="password">Password</param>        
        public static void Upload(Stream fileStream, string destinationFilePath, string userID, string password) 
        {
            var ftpRequest = (FtpWebRequest)WebRequest.Create(new Uri(destinationFilePath));
            ftpRequest.Credentials = new NetworkCredential(userID, password);
            // Closes the control connection after this request, so every call logs in again.
            ftpRequest.KeepAlive = false;
            ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;
            ftpRequest.UseBinary = true;
            // Length needs a seekable stream; a non-seekable one throws NotSupportedException
            // before any connection is made.
            ftpRequest.ContentLength = fileStream.Length; 
            var buffer = new byte[2048]; 
            
            // This method takes ownership and disposes the caller's stream, even if the transfer
            // throws.
            using (fileStream)
            {
                Stream requestStream = null; 
                try 
                { 
                    // Opening the request stream connects and logs in, and closing it in finally
                    // completes the upload. A read of 0 marks the end of the source.
                    requestStream = ftpRequest.GetRequestStream(); 
                    var bytesRead = fileStream.Read(buffer, 0, 2048); 
                    while (bytesRead != 0) 
                    {
                        requestStream.Write(buffer, 0, bytesRead); 
                        bytesRead = fileStream.Read(buffer, 0, 2048); 
                    }
                }
                finally
                {
                    if (requestStream != null)
                    {
                        requestStream.Close();
                    }
                }
            }
        }

        /// <summary>
        /// This method can be used to create a new directory on a FTP server
        /// </summary>
        /// <param name="directoryPath">directory name with path</param>        
        /// <returns>True if the operation succeded</returns>
        public bool CreateDirectory(string directoryPath)
        {
            // assume the result is false
            var result = false;
            // directoryPath is appended after the host without encoding, so use forward slashes.
            var ftpRequest = (FtpWebRequest)WebRequest.Create(string.Format("ftp://{0}/{1}", ipAddressValue, directoryPath));
            ftpRequest.Credentials = new NetworkCredential(ftpUsernameValue, ftpPasswordValue); 
            ftpRequest.Method = WebRequestMethods.Ftp.MakeDirectory; 
            ftpRequest.KeepAlive = false;

            // Failures, such as an existing directory, throw WebException from GetResponse rather
            // than returning false.
            using (var response = (FtpWebResponse)ftpRequest.GetResponse()) 
            {
                // check the status code for a created pathname
                if (response.StatusCode == FtpStatusCode.PathnameCreated)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// This method can be used to delete a existing file from FTP server.
        /// </summary>
        /// <param name="filePath">filepath name with path</param>
        /// <returns>True if the operation succeded</returns>
        public bool Delete(string filePath)
        {
            // Any exception, including login or network failures, maps to false, so false does not
            // prove the file is still there.
            var ftpRequest = (FtpWebRequest)WebRequest.Create(string.Format("ftp://{0}/{1}", ipAddressValue, filePath));
            ftpRequest.Credentials = new NetworkCredential(ftpUsernameValue, ftpPasswordValue); 
            ftpRequest.UseBinary = true; 
            ftpRequest.Method = WebRequestMethods.Ftp.DeleteFile; 
            ftpRequest.KeepAlive = false;

            try
            {
                using ((FtpWebResponse)ftpRequest.GetResponse())
                {
                    // if we get here, response status is true
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// This can be used to see wether the directory exists
        /// </summary>
        /// <param name="directoryPath">directory name with path</param>
        /// <returns>True if exist</returns>
        public bool DirExists(string directoryPath)
        {
            // The check works by trying to create the directory. Success (the directory now
            // exists) and a 550 reply, taken as already existing, both return true; any other FTP
            // error returns false.
            var ftpRequest = (FtpWebRequest)WebRequest.Create(string.Format("ftp://{0}/{1}/", ipAddressValue, directoryPath));
            ftpRequest.Credentials = new NetworkCredential(ftpUsernameValue, ftpPasswordValue); 
            ftpRequest.UseBinary = true; 
            ftpRequest.UsePassive = true; 
            ftpRequest.Method = WebRequestMethods.Ftp.MakeDirectory; 
            ftpRequest.KeepAlive = false;

            FtpWebResponse response = null;
            Stream dataStream = null;
            try
            {
                response = (FtpWebResponse)ftpRequest.GetResponse();
                dataStream = response.GetResponseStream();
                return true;
            }
            catch (WebException webException)
            {
                // Relies on the WebException carrying an FTP reply; that reply is closed on both
                // branches.
                var response1 = (FtpWebResponse)webException.Response;
                if (response1.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    response1.Close();
                    return true;
                }

                response1.Close();
                return false;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }

                if (dataStream != null)
                {
                    dataStream.Close();
                }
            }
        }

        /// <summary>
        /// This method can download a file from FTP server using the FileStream passed by the user
        /// </summary>
        /// <param name="filePath">input file path with name</param>
        /// <param name="outputStream">this stream will be used to write the output results</param>        
        public void Download(string filePath, Stream outputStream)
        {
            // The caller owns outputStream. It is neither rewound, flushed nor closed here, and
            // data lands at its current position.
            var ftpRequest = (FtpWebRequest)WebRequest.Create(string.Format("ftp://{0}/{1}", ipAddressValue, filePath));
            ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile;
            ftpRequest.UseBinary = true;
            ftpRequest.Credentials = new NetworkCredential(ftpUsernameValue, ftpPasswordValue);
            ftpRequest.KeepAlive = false;
            using (var response = (FtpWebResponse)ftpRequest.GetResponse()) 
            {
                using (var responseStream = response.GetResponseStream()) 
                {
                    if (responseStream != null)
                    {
                        var buffer = new byte[2048];
                        var readCount = responseStream.Read(buffer, 0, 2048);

                        // Continue reading from response from ftp server while data availabe
                        while (readCount > 0) 
                        {
                            outputStream.Write(buffer, 0, readCount); 
                            readCount = responseStream.Read(buffer, 0, 2048); 
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method can download a file from FTP server using the FileStream passed by the user
        /// </summary>
        /// <param name="filePath">input file path with name</param>
        /// <param name="destinationFilePath">where the file will be downloaded too</param>        
        public void Download(string filePath, string destinationFilePath)
        {
            // FileMode.Create truncates an existing file and creates it before the request, so a
            // failed download still leaves a file, empty or partial.
            using (Stream outputStream = new FileStream(destinationFilePath, FileMode.Create))
            {
                // FileMode.Create means that this method will create a new file if it is not present
                var ftpRequest = (FtpWebRequest)WebRequest.Create(string.Format("ftp://{0}/{1}", ipAddressValue, filePath));
                ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile; 
                ftpRequest.UseBinary = true; 
                ftpRequest.Credentials = new NetworkCredential(ftpUsernameValue, ftpPasswordValue); 
                ftpRequest.KeepAlive = false;
                using (var response = (FtpWebResponse)ftpRequest.GetResponse()) 
                {
                    // Get the ResponseStream which would contain the content of the file
                    // We are supposed to read file from this stream
                    using (var responseStream = response.GetResponseStream()) 
                    {
                        // About 1 MB per read. Only the bytes Read reports are written, so short
                        // reads are handled.
                        var bufferSize = 1000000;
                        var buffer = new byte[bufferSize]; 

                        // Read up to bufferSize bytes from responseStream and note the no. of bytes actually read
                        // Continue reading from response from ftp server while data available
                        if (responseStream != null)
                        {
                            var count = responseStream.Read(buffer, 0, bufferSize);
                            while (count > 0)
                            {
                                outputStream.Write(buffer, 0, count);
                                count = responseStream.Read(buffer, 0, bufferSize);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method can be used to determine whether a file exists on FTP server
        /// </summary>
        /// <param name="filePath">file path with name</param>
        /// <returns>True if it exists</returns>
        public bool FileExists(string filePath)
        {
            // Existence is judged from the SIZE reply: only a length above 0 returns true, so an
            // empty file and any error both give false.
            var ftpRequest = (FtpWebRequest)WebRequest.Create(string.Format("ftp://{0}/{1}", ipAddressValue, filePath));
            ftpRequest.Credentials = new NetworkCredential(ftpUsernameValue, ftpPasswordValue); 
            ftpRequest.UseBinary = true; 
            ftpRequest.Method = WebRequestMethods.Ftp.GetFileSize; 
            ftpRequest.KeepAlive = false;
            try
            {
                using (var response = (FtpWebResponse)ftpRequest.GetResponse())
                {
                    if (response.ContentLength > 0)
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// This method can be used to get all the files and folders in the Test folder on a FTP server
        /// </summary>
        /// <returns>List of files and folders as string elements</returns>
        public List<string> GetFileList()
        {
            // Lists only the fixed Test folder under the server root.
            var result = new List<string>();

            // create a new FTP request to fetch the FTP server's Test folder
            var ftpRequest = (FtpWebRequest)WebRequest.Create(string.Format("ftp://{0}/Test/", ipAddressValue));
            ftpRequest.Credentials = new NetworkCredential(ftpUsernameValue, ftpPasswordValue); 
            ftpRequest.Method = WebRequestMethods.Ftp.ListDirectory; 
            ftpRequest.KeepAlive = false;               
            using (var ftpResponse = (FtpWebResponse)ftpRequest.GetResponse())
            {
                using (var streamReader = new StreamReader(ftpResponse.GetResponseStream()))
                {
                    // The listing has one name per line. Splitting on both CR and LF with empty
                    // entries removed handles CRLF and a trailing newline.
                    foreach (var file in streamReader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        result.Add(file);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// This method can be used to get all the files and folders on a FTP server
        /// </summary>
        /// <param name="filePath">file path with name</param>
        /// <returns>List of files and folders as string elements</returns>
        public Collection<string> GetFileList(string filePath)
        {
            // The trailing slash asks for the folder's contents; an empty folder yields an empty
            // collection.
            var result = new List<string>();

            // create a new FTP request to fetch the given folder
            var ftpRequest = (FtpWebRequest)WebRequest.Create(string.Format("ftp://{0}/{1}/", ipAddressValue, filePath));
            ftpRequest.Credentials = new NetworkCredential(ftpUsernameValue, ftpPasswordValue); 
            ftpRequest.Method = WebRequestMethods.Ftp.ListDirectory; 
            ftpRequest.KeepAlive = false;

            using (var ftpResponse = (FtpWebResponse)ftpRequest.GetResponse())
            {
                using (var streamReader = new StreamReader(ftpResponse.GetResponseStream()))
                {
                    foreach (var file in streamReader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        result.Add(file);
                    }
                }
            }

            return new Collection<string>(result);            
        }

        /// <summary>
        /// This method can be used to upload a remote file to the FTP server. The partial path to file where it needs to be uploaded 
        /// is also provided as a parameter.
        /// </summary>
        /// <param name="filePath">Input filepath with name</param>
        /// <param name="destinationFilePath">File name with path on the FTP server. This is the partial path, the machine details are fetched from the 
        /// Server class object.</param>
        public void Upload(string filePath, string destinationFilePath)
        {
            // Ownership of the stream passes to Upload(Stream, string), which disposes it.
            var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            this.Upload(fileStream, destinationFilePath);
        }

        /// <summary>
        /// This method can be used to transfer the file on remote machine via the FTP protocol.
        /// </summary>
        /// <param name="fileStream">File stream of the local file.</param>
        /// <param name="destinationFilePath">Partial file path of the file on remote machine.
        ///     note: here we need forward slash '/' as separator instead of the backslash '\'.
        ///     e.g Folder/SubFolder/Service.exe 
        /// </param>        
        public void Upload(Stream fileStream, string destinationFilePath)
        {
            var ftpRequest = (FtpWebRequest)WebRequest.Create(new Uri(string.Format("ftp://{0}/{1}", ipAddressValue, destinationFilePath)));
            ftpRequest.Credentials = new NetworkCredential(ftpUsernameValue, ftpPasswordValue);
            ftpRequest.KeepAlive = false;
            ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;
            ftpRequest.UseBinary = true;
            ftpRequest.ContentLength = fileStream.Length; 
            var buffer = new byte[2048]; 
            
            // Disposes the caller's stream even when the transfer throws.
            using (fileStream)
            {
                Stream requestStream = null; 
                try { 
                    requestStream = ftpRequest.GetRequestStream(); 
                    var bytesRead = fileStream.Read(buffer, 0, 2048); 
                    while (bytesRead != 0) 
                    {
                        requestStream.Write(buffer, 0, bytesRead); 
                        bytesRead = fileStream.Read(buffer, 0, 2048); 
                    }
                }
                finally
                {
                    if (requestStream != null)
                    {
                        requestStream.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Gets FTP Credentials for the server
        /// </summary>
        private void GetFtpConnectionInfo()
        {
            // Runs from both database-backed constructors; the port comes from the same lookup as
            // the IP address.
            var ftpdataAccess = new FtpDataAccess(connectionStringValue);
            var objIpPort = ftpdataAccess.GetIpAddress(serverIdValue);
            var ipAddress = objIpPort.IPAddress;

            // only overwrite the IP address when one was found
            if (!string.IsNullOrEmpty(ipAddress))
            {
                ipAddressValue = ipAddress;
            }

            ftpPortValue = objIpPort.FTPPort;
            // Reset before the lookup so the ref arguments start empty; if the lookup leaves them
            // unset, username and password stay empty.
            this.ftpUsernameValue = string.Empty;
            this.ftpPasswordValue = string.Empty;
            // Uses the FTP credential type. PsFileTransfer reads RemoteAdmin credentials for the
            // same server ID.
            ftpdataAccess.GetServerCredentials(serverIdValue, CredentialTypeEnum.FTP, ref this.ftpUsernameValue, ref this.ftpPasswordValue);            
        }
    }
}
