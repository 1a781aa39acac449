/*
 * Reads and writes DashboardConfig rows, each keyed by a user and widget pair and holding a
 * configuration string. Every method opens its own connection from the injected Server and binds
 * values through Dapper parameters. Nothing here decides between update and insert, so callers
 * pick which one to use.
 */
namespace Trace.Clients.Tracker.Dashboard.DataAccess
{
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;

    using Dapper;

    using LandaRen.Core.Servers;

    public class DashboardConfigDataAccess
    {
        readonly Server _server;

        public DashboardConfigDataAccess(Server server)
        {
            _server = server;
        }

        public List<DashboardConfiguration> GetAllConfigurationsForUser(string userId)
        {
            using (var connection = new SqlConnection(_server.AldavoDb))
            {
                var query = @"SELECT DashboardConfigId, WidgetId, UserId, ConfigurationData FROM [DashboardConfig] WHERE UserId = @userId";
                var param = new { userId = userId };
                // Dapper maps columns to DashboardConfiguration by name, so a user with no rows
                // gets an empty list.
                var dashboardConfigurations = connection.Query<DashboardConfiguration>(query, param).ToList();

                return dashboardConfigurations;
            }
        }

        public DashboardConfiguration GetWidgetConfigurationForUser(string widgetId, string userId)
        {
            using (var connection = new SqlConnection(_server.AldavoDb))
            {
                var query = @"SELECT DashboardConfigId, WidgetId, UserId, ConfigurationData FROM [DashboardConfig] WHERE UserId = @userId AND WidgetId = @widgetId";
                var param = new { widgetId, userId };

                // FirstOrDefault gives null when no row matches. With several matches it gives
                // only the first, and no ORDER BY fixes which.
                var dashboardConfigurations = connection.Query<DashboardConfiguration>(query, param).FirstOrDefault();

                return dashboardConfigurations;
            }
        }

        public void UpdateWidgetConfigurationForUser(string widgetId, string userId, string configurationData)
        {
            using (var connection = new SqlConnection(_server.AldavoDb))
            {
                var query = @"UPDATE [DashboardConfig] SET ConfigurationData = @configurationData WHERE UserId = @userId AND WidgetId = @widgetId";
                var parameters = new { widgetId, userId, configurationData };

                // The affected-row count is discarded, so a pair with no row is left unchanged and
                // no error is raised.
                connection.Execute(query, parameters);
            }
        }

        public void InsertWidgetConfigurationForUser(string widgetId, string userId, string configurationData)
        {
            using (var connection = new SqlConnection(_server.AldavoDb))
            {
                // There is no existence check, so calling this for a pair that already has a row
                // adds a second one.
                var query = @"INSERT INTO [DashboardConfig] (ConfigurationData, UserId, WidgetId) VALUES(@configurationData,@userId,@widgetId)";
                var parameters = new { widgetId, userId, configurationData };

                connection.Execute(query, parameters);
            }
        }

        public void DeleteWidgetConfigurationForUser(string widgetId, string userId)
        {
            using (var connection = new SqlConnection(_server.AldavoDb))
            {
                // This removes every row for the pair, duplicates included. No match is not an
                // error.
                var query = @"DELETE FROM [DashboardConfig] WHERE UserId = @userId AND WidgetId = @widgetId";
                var parameters = new { widgetId, userId };

                connection.Execute(query, parameters);
            }
        }
    }
}
