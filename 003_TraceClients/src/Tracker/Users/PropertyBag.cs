/*
 * Reads and writes per-user property values, keyed by an integer property name and a user ID, in
 * text or binary form. Each method opens a new PropertyBagDataAccess over CurrentServer.WeldeRioDb
 * and forwards one call to it. The per-user create and update methods do nothing for a null byte
 * array or a null or empty string. UpdateTextValueForUser falls back to a create when no text
 * value is stored yet.
 */
namespace Trace.Clients.Tracker.Users
{
    using System.Threading.Tasks;
    using LandaRen.Core.Servers;
    using Trace.Clients.Tracker.Users.DataAccess;

    public class PropertyBag
    {
        /// <summary>
        /// Read on every call, so assigning a different server sends later calls to that server's
        /// WeldeRioDb.
        /// </summary>
        public Server CurrentServer { get; set; }

        public PropertyBag(Server currentServer)
        {
            CurrentServer = currentServer;
        }

        /// <summary>
        /// Does nothing when propertyValue is null, but an empty array is still passed on.
        /// </summary>
        public void CreateBinaryValueForUser(int propertyName, byte[] propertyValue, string userId)
        {
            if (propertyValue == null)
            {
                return;
            }

            var propertyProvider = new PropertyBagDataAccess(CurrentServer.WeldeRioDb);
            propertyProvider.CreateBinaryValueForUser(propertyName, propertyValue, userId);
        }

        /// <summary>
        /// Deletes property 1000 for traceID and then creates it again with loginType, replacing
        /// the value instead of updating it. It calls the data access directly, so a null or empty
        /// loginType is passed on rather than skipped as CreateTextValueForUser would do.
        /// </summary>
        public void SetLoginEntryPoint(string traceID, string loginType)
        {
            var propertyProvider = new PropertyBagDataAccess(CurrentServer.WeldeRioDb);
            propertyProvider.DeleteProperty(traceID, 1000);
            propertyProvider.CreateTextValueForUser(1000, loginType, traceID);
        }

        /// <summary>
        /// A null or empty string is dropped without writing anything.
        /// </summary>
        public void CreateTextValueForUser(int propertyName, string propertyValue, string userId)
        {
            if (string.IsNullOrEmpty(propertyValue))
            {
                return;
            }

            var propertyProvider = new PropertyBagDataAccess(CurrentServer.WeldeRioDb);
            propertyProvider.CreateTextValueForUser(propertyName, propertyValue, userId);
        }

        public byte[] GetBinaryValueForUser(int propertyName, string userId)
        {
            var propertyProvider = new PropertyBagDataAccess(CurrentServer.WeldeRioDb);
            return propertyProvider.GetBinaryValueForUser(propertyName, userId);
        }

        public string GetTextValueForUser(int propertyName, string userId)
        {
            var propertyProvider = new PropertyBagDataAccess(CurrentServer.WeldeRioDb);
            return propertyProvider.GetTextValueForUser(propertyName, userId);
        }

        public void UpdateBinaryValueForUser(int propertyName, byte[] propertyValue, string userId)
        {
            if (propertyValue == null)
            {
                return;
            }

            var propertyProvider = new PropertyBagDataAccess(CurrentServer.WeldeRioDb);
            propertyProvider.UpdateBinaryValueForUser(propertyName, propertyValue, userId);
        }

        /// <summary>
        /// Async form of UpdateBinaryValueForUser with the same null check. Unlike
        /// UpdateTextValueForUser, neither binary update reads first or calls a create.
        /// </summary>
        public async Task UpdateBinaryValueForUserAsync(int propertyName, byte[] propertyValue, string userId)
        {
            if (propertyValue != null)
            {
                var propertyProvider = new PropertyBagDataAccess(CurrentServer.WeldeRioDb);
                await propertyProvider.UpdateBinaryValueForUserAsync(propertyName, propertyValue, userId);
            }
        }

        /// <summary>
        /// Acts as an upsert. A null or empty value is ignored; otherwise the current text is read,
        /// and the entry is created if that text is null or empty and updated if not. For example,
        /// with nothing stored for property 5, passing "A" creates it and passing "B" afterwards
        /// updates it.
        /// </summary>
        public void UpdateTextValueForUser(int propertyName, string propertyValue, string userId)
        {
            if (string.IsNullOrEmpty(propertyValue))
            {
                return;
            }

            if(string.IsNullOrEmpty(GetTextValueForUser(propertyName, userId)))
            {
                CreateTextValueForUser(propertyName, propertyValue, userId);
                return;
            }

            var propertyProvider = new PropertyBagDataAccess(CurrentServer.WeldeRioDb);
            propertyProvider.UpdateTextValueForUser(propertyName, propertyValue, userId);            
        }

        /// <summary>
        /// Takes the user ID first and the property name second, the reverse of the other methods
        /// here.
        /// </summary>
        public void DeleteProperty(string userId, int propertyName)
        {
            var propertyProvider = new PropertyBagDataAccess(CurrentServer.WeldeRioDb);
            propertyProvider.DeleteProperty(userId, propertyName);
        }

        public string GetConcatenatedListOfProperties(int propertyName, string userId, string teamId, string hospitalId)
        {
            var propertyProvider = new PropertyBagDataAccess(CurrentServer.WeldeRioDb);
            return propertyProvider.GetConcatenatedListOfProperties(propertyName, userId, teamId, hospitalId);
        }

        /// <summary>
        /// Writes a text value keyed only by propertyName, with no user ID and no empty-value
        /// check, so finalString reaches the data access exactly as given.
        /// </summary>
        public void UpdateTextValueServer(int propertyName, string finalString)
        {
            var propertyProvider = new PropertyBagDataAccess(CurrentServer.WeldeRioDb);
            propertyProvider.UpdateTextValueServer(propertyName, finalString);            
        }
    }
}
