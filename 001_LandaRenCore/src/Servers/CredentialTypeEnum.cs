namespace LandaRen.Core.Servers
{
	/// <summary>
	/// Identifies the different types of credentials
	/// </summary>
	public enum CredentialTypeEnum
	{
		/// <summary>
		/// Credentials for reading and writing data to a database
		/// </summary>
		DataRW = 0,
		/// <summary>
		/// FTP credentials
		/// </summary>
		FTP = 1,
		/// <summary>
		/// Credentials for accessing a server remotely, such as through the middle-tier, RDP, a web service, etc.
		/// </summary>
		RemoteAdmin = 2
	}
}
