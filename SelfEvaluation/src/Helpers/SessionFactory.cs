using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using NHibernate;
using NHibernate.Cfg;

namespace SelfEvaluation.Helpers
{
    /// <summary>
    /// Builds one NHibernate session factory per process, on first use.
    /// </summary>
    public sealed class SessionFactory
    {
        private const string serializedConfigurationName = "configuration.serialized";

        private SessionFactory()
        {
            this.factory = CreateSessionFactory();
        }

        private static SessionFactory instance = null;
        private static readonly object padlock = new object();

        public static ISessionFactory Instance
        {
            get
            {
                // The lock is taken on every read, so concurrent first requests can't build two
                // factories.
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new SessionFactory();
                    }
                    return instance.factory;
                }
            }
        }

        private ISessionFactory factory = null;

        private static ISessionFactory CreateSessionFactory()
        {
            // A configuration cached on disk skips mapping discovery. It is rebuilt only when the
            // file is missing or doesn't deserialize to a Configuration.
            var configuration = LoadConfigurationFromFile();

            if (configuration == null)
            {
                // Mappings come from this assembly, and inserts and updates both pass through
                // AuditEventListener.
                var persistenceConfigurer = MsSqlConfiguration.MsSql2005.ConnectionString(c => c.FromConnectionStringWithKey("SelfEvalDb"));

                // First creation
                configuration = Fluently.Configure()
                                    .Database(persistenceConfigurer)
                                    .Mappings(m => m.FluentMappings.AddFromAssemblyOf<SessionFactory>())
                                    .ExposeConfiguration(c => c.EventListeners.PreUpdateEventListeners = new[] { new AuditEventListener() })
                                    .ExposeConfiguration(c => c.EventListeners.PreInsertEventListeners = new[] { new AuditEventListener() })
                                    .BuildConfiguration();

                // Written once. Later starts keep loading this file, even after the mappings
                // change, until the file is deleted.
                SaveConfigurationToFile(configuration);
            }

            // This is a bit ugly, but it has to be done because
            // NHibernateContractResolver.GetSerializableMembers() fails when serializing
            // the config another way. This is because NHibernate 
            // "smartly" builds its own Type instances at runtime and those 
            // obviously can't be found without the "proper" configuration
            string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["SelfEvalDb"].ConnectionString;
            // Always reapplied from web config, so a cached configuration uses the current
            // connection string, not the one it was saved with.
            configuration.SetProperty("connection.connection_string", connectionString);

            return configuration.BuildSessionFactory();
        }

        /// <summary>
        /// Ensures that the configuration file is there.
        /// </summary>
        private static bool IsConfigurationFileValid
        {
            get
            {
                // Checks only that the file exists, not that it matches the current mappings.
                return File.Exists(Path.Combine(EnvironmentHelper.BinFolderPath(), serializedConfigurationName));
            }
        }

        /// <summary>
        /// Saves a serializable NHibernate configuration to a file.
        /// </summary>
        /// <param name="configuration"></param>
        private static void SaveConfigurationToFile(NHibernate.Cfg.Configuration configuration)
        {
            // NOTE
            // After you change the mapping code, it's a good idea to delete the file or else
            // it'll be in a bad state. This can happen if you switch from Release to Debug
            // and such things.

            string filePath = Path.Combine(EnvironmentHelper.BinFolderPath(), serializedConfigurationName);

            // Write to file
            using (var configurationFile = File.Open(filePath, FileMode.Create))
            {
                // FileMode.Create overwrites any earlier file.
                var formatter = new BinaryFormatter();
                formatter.Serialize(configurationFile, configuration);
            }
        }

        /// <summary>
        /// Attempts to load configuration for NHibernate from a previously saved file.
        /// </summary>
        /// <returns>Configuration from the file else null if the file doesn't exist.</returns>
        private static NHibernate.Cfg.Configuration LoadConfigurationFromFile()
        {
            if (!IsConfigurationFileValid) return null;

            string filePath = Path.Combine(EnvironmentHelper.BinFolderPath(), serializedConfigurationName);

            using (var configurationFile = File.OpenRead(filePath))
            {
                var formatter = new BinaryFormatter();
                // Any other type gives null here, which makes CreateSessionFactory rebuild and
                // overwrite the file.
                return formatter.Deserialize(configurationFile) as NHibernate.Cfg.Configuration;
            }
        }
    }
}
