/*
 * Wraps department reads and writes, building a new DepartmentDataAccess for each call. The string
 * constructor sanitizes and stores only the connection string, while the Server constructor stores
 * the server and its AldavoDb value. GetDepartmentList and GetDescription use the stored
 * connection string. GetDepartments, AddDepartment, Update and Delete read CurrentServer.AldavoDb
 * instead, so they need an instance built from a Server.
 */
using System.Collections.Generic;
using System.Data;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;
using Trace.Common.Setup.DataAccess;

namespace Trace.Common.Setup
{
    public class Department
    {
        public Department(string connectionString)
        {
            ConnectionString = connectionString.SanitizeConnectionString();
        }

        public Department(Server curServer)
        {
            CurrentServer = curServer;
            // The server's AldavoDb value is used as given, without the sanitizing done in the
            // string constructor.
            ConnectionString = CurrentServer.AldavoDb;
        }

        private string ConnectionString { get; set; }

        protected Server CurrentServer { get; set; }

        public DataSet GetDepartmentList(List<string> hospitalList)
        {
            var ds = new DataSet();
            var da = new DepartmentDataAccess(ConnectionString);
            // The data access fills ds through the ref parameter, and whatever DataSet ds holds
            // after that call is what gets returned.
            da.GetDepartmentList(hospitalList, ref ds);
            return ds;
        }


        public string GetDescription(string departmentId)
        {
            var da = new DepartmentDataAccess(ConnectionString);
            return da.GetDescription(departmentId);
        }

        public DepartmentDataSet.DepartmentsDataTable GetDepartments()
        {
            var da = new DepartmentDataAccess(CurrentServer.AldavoDb);
            return da.GetDepartments();
        }

        public bool AddDepartment(string departmentId, string departmentName, string hospitalId)
        {
            // HospitalID can be none
            if (hospitalId == "!NONE!")
                hospitalId = null;
            // Only the exact literal !NONE! becomes null; an empty string or any other value
            // reaches the data access unchanged.
            var da = new DepartmentDataAccess(CurrentServer.AldavoDb);
            return da.AddDepartment(departmentId, departmentName, hospitalId);
        }

        public bool Update(string departmentId, string updatedDepartmentId, string updatedDepartmentName,
            string updatedHospitalId)
        {
            // HospitalID can be none
            if (updatedHospitalId == "!NONE!")
                updatedHospitalId = null;
            // The sentinel is mapped the same way as in AddDepartment, but only for the new
            // hospital id; departmentId still selects the row to change.
            var da = new DepartmentDataAccess(CurrentServer.AldavoDb);
            return da.Update(departmentId, updatedDepartmentId, updatedDepartmentName, updatedHospitalId);
        }

        public void Delete(string departmentId)
        {
            var da = new DepartmentDataAccess(CurrentServer.AldavoDb);
            da.Delete(departmentId);
        }
    }
}
