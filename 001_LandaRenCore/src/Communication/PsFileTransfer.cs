namespace LandaRen.Core.Communication
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Security;
    using LandaRen.Core.Communication.DataAccess;
    using LandaRen.Core.Servers;
    using LandaRen.Core.Utilities;

    /// <summary>
    /// This class will encapsultate the access to file transfer via powershell
    /// </summary>
    public class PsFileTransfer
    {
        private readonly Server currentServer;

        private string userName;

        private string password;

        private readonly string sql1ConnectionString;

        /// <summary>
        /// Initializes a new instance of the <see cref="PsFileTransfer"/> class.
        /// </summary>
        /// <param name="currentServer">the current server object from which we need to get the SQL database</param>
        /// <param name="sql1ConnString">connection string to the SQL server</param>
        public PsFileTransfer(Server currentServer, string sql1ConnString)
        {
            // The credential lookup runs in the constructor, so a database failure surfaces there.
            sql1ConnectionString = sql1ConnString;
            this.currentServer = currentServer;
            this.GetConnectionInfo();
        }

        /// <summary>
        /// Upload file to the remote server using PowerShell
        /// </summary>
        /// <param name="soureFilePath">source file path</param>
        /// <param name="destinationFilePath">destination file path</param>
        public void Upload(string soureFilePath, string destinationFilePath)
        {
            PSCredential userCredetials;
            var secureString = new SecureString();
            {
                // PSCredential takes a SecureString, so the password is copied in one character at
                // a time. An empty password gives an empty SecureString.
                foreach (var singleCharacter in this.password)
                {
                    secureString.AppendChar(singleCharacter);
                }

                secureString.MakeReadOnly();
                userCredetials = new PSCredential(this.userName, secureString);
            }

            // One runspace serves all three commands, so the session and variable created first
            // are still there for Copy-Item. It is opened only just before the first Invoke.
            var runSpace = RunspaceFactory.CreateRunspace();

            // The remote computer name is built from the server ID plus a fixed suffix, not from a
            // stored IP address.
            var ipAddress = $@"{this.currentServer.ServerID}app.servers.example";

            // The credential holds this SecureString, so it is disposed only after the last Invoke.
            using (secureString)
            using (var powerShell = PowerShell.Create())
            {
                // below command creates a sessional object
                // Invoke-Command won't work if we don't have a sessional object
                // Invoke-Command {hostname} -ComputerName <IP Address> -Credential <Credentials>
                var psCommand = new PSCommand();
                psCommand.AddCommand("New-PSSession");
                psCommand.AddParameter("ComputerName", ipAddress);
                psCommand.AddParameter("Credential", userCredetials);

                // finally add all the commands together as a bundle
                powerShell.Commands = psCommand;

                // this session object needs to be saved, so that we can use the same for the next command
                runSpace.Open();

                // this powerShell instance is not configured with a runspace object yet
                powerShell.Runspace = runSpace;

                // after the PSSession is created it will return the PSSession object we created
                // this invoke is for the PSCommand
                var result = powerShell.Invoke<PSSession>();

                // HadErrors covers non-terminating errors; terminating ones throw from Invoke
                // itself. Only the first recorded error is rethrown.
                if (powerShell.HadErrors)
                {
                    throw powerShell.Streams.Error.ElementAt(0).Exception;
                }

                // log a message
                Core.Utilities.Log.LogDetail(
                    ApplicationEnum.CoreLibrary,
                    "PsFileTransfer.Upload",
                    $@"IPAddress: {ipAddress}; userName: {this.userName}; result.Count: {result.Count}",
                    null,
                    TraceEventType.Information);

                // this command will save the PSSession (sessional object) into a variable
                // the name of this variable is 'ra'
                // the content of this variable is the contents of the result array which holds (PSSession object)
                psCommand = new PSCommand();
                psCommand.AddCommand("Set-Variable");
                psCommand.AddParameter("Name", "ra");
                // result[0] throws ArgumentOutOfRangeException if New-PSSession returned no
                // session without reporting an error.
                psCommand.AddParameter("Value", result[0]);

                // update the powerShell's command
                powerShell.Commands = psCommand;
                // The runspace is reassigned before each Invoke. Reusing the same one keeps ra and
                // the session alive between commands.
                powerShell.Runspace = runSpace;
                powerShell.Invoke();

                // check if we have any errors, if we do, the application will through an exception
                if (powerShell.HadErrors)
                {
                    throw powerShell.Streams.Error.ElementAt(0).Exception;
                }

                // copy the file from one machine to remote machine via the session
                psCommand = new PSCommand();
                psCommand.AddCommand("Copy-Item");
                psCommand.AddParameter("Path", soureFilePath);
                psCommand.AddParameter("Destination", destinationFilePath);
                // ToSession copies over the remote session, so Path is local and Destination is a
                // path on the remote machine.
                psCommand.AddParameter("ToSession", result[0]);

                // update the powerShell's command
                powerShell.Commands = psCommand;
                powerShell.Runspace = runSpace;

                powerShell.Invoke();

                // check if we have any errors, if we do, the application will through an exception
                if (powerShell.HadErrors)
                {
                    throw powerShell.Streams.Error.ElementAt(0).Exception;
                }
            }

            // Errors while closing are logged, not thrown, so an upload that already succeeded is
            // not reported as failed.
            try
            {
                runSpace.Close();
                runSpace.Dispose();
            }
            catch (Exception ex)
            {
                Core.Utilities.Log.LogException(
                    ApplicationEnum.CoreLibrary,
                    "PsFileTransfer.Upload",
                    "Error closing session",
                    ex,
                    TraceEventType.Error);
            }
        }

        /// <summary>
        /// Gets the connection information like server credntials
        /// </summary>
        private void GetConnectionInfo()
        {
            var ftpdataAccess = new FtpDataAccess(this.sql1ConnectionString);

            // get the username and password from the database
            this.userName = string.Empty;
            this.password = string.Empty;
            // Uses RemoteAdmin credentials, not the FTP ones that Ftp reads for the same server.
            ftpdataAccess.GetServerCredentials(this.currentServer.ServerID, CredentialTypeEnum.RemoteAdmin, ref this.userName, ref this.password);
        }
    }
}
