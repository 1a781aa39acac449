/*
 * Holds process-wide settings, a service monitor and a RabbitMQ provider that is created on its
 * first read. The provider getter builds it from the import queue name, the configured broker
 * address and a Rabbit credential looked up with the current server's database connection.
 * Settings must therefore be assigned before the first read. Later reads return the cached
 * instance.
 */
using Trace.Common.Credentials;
using Trace.Common.Queues;
using Trace.Common.Queues.Providers;
using LandaRen.Core.Services;

namespace Trace.Integration.Import
{
    public static class GlobalVar
    {
        public static AppSettings Settings { get; set; }

        public static ServiceMonitor ServiceHeartbeat { get; set; }

        private static RabbitMQProvider _rabbitMQProvider { get; set; }
        public static RabbitMQProvider RabbitMQProvider 
        {
            get
            {
                if (_rabbitMQProvider != null)
                {
                    return _rabbitMQProvider;
                }

                return SetRabbitMQProvider();
            }
        }

        private static RabbitMQProvider SetRabbitMQProvider()
        {
            var queueName = QueueNames.Import.ToString();
            var server = GlobalVar.Settings.RabbitMqAddress;
            Credential cred = new Credentials(Settings.CurrentServer.AldavoDb).GetCredential(CredentialType.Rabbit);
            var userName = cred.UserName;
            var password = cred.Password;

            _rabbitMQProvider = new RabbitMQProvider(queueName, userName, password, server);

            return _rabbitMQProvider;
        }
    }
}
