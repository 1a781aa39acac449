using System.Data;
using LandaRen.Core.Servers;
using static LandaRen.Core.Utilities.StringExtensions;
using Trace.Common.Setup.DataAccess;

namespace Trace.Common.Setup
{
	/// <summary>
	/// Facade over HospitalDataAccess; each call opens its own data-access object, so no connection
	/// is held between calls.
	/// </summary>
	public class Hospital
	{
		public Hospital(string connectionString)
		{
			// The string-based constructor leaves CurrentServer null; every member that reads
			// CurrentServer.AldavoDb then throws.
			ConnectionString = connectionString.SanitizeConnectionString();
		}

		/// <summary>
		/// Only this constructor sets CurrentServer, so instances built from a bare connection
		/// string support just GetHospitalList.
		/// </summary>
		public Hospital(Server curServer)
		{
			CurrentServer = curServer;
			// AldavoDb is stored as given, without the sanitizing applied to strings passed in
			// directly.
			ConnectionString = CurrentServer.AldavoDb;
		}

		private string ConnectionString { get; set; }
		protected Server CurrentServer { get; set; }

		public HospitalDataSet GetHospitalInfrastructure()
		{
			// Uses CurrentServer rather than ConnectionString, so it needs the Server constructor.
			var hda = new HospitalDataAccess(CurrentServer.AldavoDb);
			return hda.GetHospitalInfrastructure();
		}

		public DataSet GetHospitalList()
		{
			// The data-access call adds its result table to this DataSet through the ref argument.
			var ds = new DataSet();
			var hda = new HospitalDataAccess(ConnectionString);
			hda.GetHospitalList(ref ds);
			return ds;
		}

		public HospitalDataSet.HospitalsDataTable GetHospitals()
		{
			var hda = new HospitalDataAccess(CurrentServer.AldavoDb);
			return hda.GetHospitals();
		}

		public HospitalDataSet.HospitalsDataTable GetHospitalsForUser(string userId)
		{
			var hda = new HospitalDataAccess(CurrentServer.AldavoDb);
			return hda.GetHospitalsForUser(userId);
		}

		public HospitalDataSet.HospitalsDataTable GetCustomerHospitals()
		{
			var hda = new HospitalDataAccess(CurrentServer.AldavoDb);
			return hda.GetCustomerHospitals();
		}

		/// <summary>
		/// Accepts the officially supported connection string for Aldavo database connections and returns a string description for a department
		/// </summary>
		/// <param name="hospitalID"></param>
		/// <param name="departmentID"></param>
		/// <param name="aldavoConnectionString"></param>
		/// <returns></returns>
		public static string GetDepartmentDescription(string hospitalID, string departmentID, string aldavoConnectionString)
		{
			// The static overloads sanitize the caller's string because no Server is available to
			// supply one.
			var hda = new HospitalDataAccess(aldavoConnectionString.SanitizeConnectionString());
			return hda.GetDepartmentDescription(hospitalID, departmentID);
		}

		/// <summary>
		/// Returns a string description for a department
		/// </summary>
		/// <param name="hospitalID"></param>
		/// <param name="departmentID"></param>
		/// <returns></returns>
		public string GetDepartmentDescription(string hospitalID, string departmentID)
		{
			var hda = new HospitalDataAccess(CurrentServer.AldavoDb);
			return hda.GetDepartmentDescription(hospitalID, departmentID);
		}

		/// <summary>
		/// Accepts the officially supported connection string for Aldavo database connections and returns a string description for a hospital
		/// </summary>
		/// <param name="hospitalID"></param>
		/// <param name="aldavoConnectionString"></param>
		/// <returns></returns>
		public static string GetHospitalDescription(string hospitalID, string aldavoConnectionString)
		{
			var hda = new HospitalDataAccess(aldavoConnectionString.SanitizeConnectionString());
			return hda.GetHospitalDescription(hospitalID);
		}

		/// <summary>
		/// Returns a string description for a hospital
		/// </summary>
		/// <param name="hospitalID"></param>
		/// <returns></returns>
		public string GetHospitalDescription(string hospitalID)
		{
			var hda = new HospitalDataAccess(CurrentServer.AldavoDb);
			return hda.GetHospitalDescription(hospitalID);
		}

		/// <summary>
		/// Accepts the officially supported connection string for Aldavo database connections and returns a string description for a team
		/// </summary>
		/// <param name="team"></param>
		/// <param name="aldavoConnectionString"></param>
		/// <returns></returns>
		public static string GetTeamDescription(string team, string aldavoConnectionString)
		{
			var hda = new HospitalDataAccess(aldavoConnectionString.SanitizeConnectionString());
			return hda.GetTeamDescription(team);
		}

		/// <summary>
		/// Returns a string description for a team
		/// </summary>
		/// <param name="team"></param>
		/// <returns></returns>
		public string GetTeamDescription(string team)
		{
			var hda = new HospitalDataAccess(CurrentServer.AldavoDb);
			return hda.GetTeamDescription(team);
		}

		/// <summary>
		/// Passes the current and the new identifier through, so a hospital can be renamed as well
		/// as relabelled.
		/// </summary>
		public bool Update(string hospitalID, string updateHospitalID, string updateHospitalName)
		{
			var hda = new HospitalDataAccess(CurrentServer.AldavoDb);
			return hda.Update(hospitalID, updateHospitalID, updateHospitalName);
		}

		public void Delete(string hospitalID)
		{
			var hda = new HospitalDataAccess(CurrentServer.AldavoDb);
			hda.Delete(hospitalID);
		}

		public bool AddHospital(string hospitalID, string hospitalName)
		{
			var hda = new HospitalDataAccess(CurrentServer.AldavoDb);
			return hda.AddHospital(hospitalID, hospitalName);
		}
	}
}
