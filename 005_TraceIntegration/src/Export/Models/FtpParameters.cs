/*
 * Plain container for the FTP server address, target directory and login credentials.
 */
namespace Trace.Integration.Export.Models
{
	public class FtpParameters
	{
		public string FtpAddress { get; set; }

		public string FtpDirectory { get; set; }

		public string FtpUserId { get; set; }

		public string FtpPassword { get; set; }
	}
}
