using System;
using System.Linq;
using System.Configuration;
using System.IO;

namespace TalleRia.InterActive.Internal
{
    public static class Configuration
    {
        public static int MaxConnDefault = 100;
        public static int HighPrioIntervalDefault = 1;
        public static int LowPrioIntervalDefault = 1440;
        public static int CacheItemLifetimeDefault = 14400;
        public static int CacheMgrTickInterval = 10;
        #region Enums

        ///////////////////////////////////////////////////////////////////////
        // Default Port Numbers for BackendServer and CacheServer
        ///////////////////////////////////////////////////////////////////////
        public enum DefaultPorts
        {
            BackendServerDefaultPort = 8084,
            CacheServerDefaultPort = 8085,
        };

        /// <summary>
        /// Configuration option for cacheserver
        /// </summary>
        public enum CacheServerConfigKeys
        {
            Port,
            CacheRoot,
            CacheDBConn,
            CacheMgrDBConn,
            BackendServerUri,
            EnablePassThrough,
            MaxConnections
        };

        /// <summary>
        /// Configuration option for backendserver
        /// </summary>
        public enum BackendServerConfigKeys
        {
            Port,
        };

        /// <summary>
        /// Operational parameters can be changed on the fly, i.e notifies the corresponding
        /// service about change but doesn't require restart
        /// </summary>
        public enum CacheServerOpParams
        {
            MaxConnections,
            LowPrioInterval,
            LowPrioStartTime,
            HighPrioInterval,
            HighPrioStartTime,
            CacheItemLifetime,
            HTTPSPort,
            BackendServerSecured
        };

        /// <summary>
        /// File names that can be retrived from Configuration namespace
        /// </summary>
        public enum SpecialFile
        {
            LogConfig,
        }

        #endregion

        #region Properties

        private static string AppDataPath
        {
            get
            {
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Contoso"),
                    "SM DataDistribution");
            }
        }
        private static string ConfigPath
        {
            get
            {
                return Path.Combine(AppDataPath, "Config");
            }
        }
        #endregion

        #region GetPath

        public static string GetPath(SpecialFile file)
        {
            switch (file)
            {
                case SpecialFile.LogConfig:
                    return Path.Combine(ConfigPath, "SmDdLog.ini");
                default:
                    return null;
            }
        }
        public static string ServiceName
        {
            get
            {
                return "SmDataDistribution";
            }
        }
        public static string InternalServiceName
        {
            get
            {
                return "ISmDataDistribution";
            }
        }

        #endregion

        #region overloaded GetServerConfig
        /// <summary>
        /// Get setting value from configuration file for CacheServer service
        /// </summary>
        public static string GetServerConfig(CacheServerConfigKeys key)
        {
            return ConfigurationSettings.AppSettings.Get(key.ToString());
        }

        /// <summary>
        /// Get setting value from configuration file for BackendServer service
        /// </summary>
        public static string GetServerConfig(BackendServerConfigKeys key)
        {
            return ConfigurationSettings.AppSettings.Get(key.ToString());
        }

        /// <summary>
        /// Read operational parameters from configuration file
        /// </summary>
        public static string GetServerConfig(CacheServerOpParams param)
        {
            return ConfigurationSettings.AppSettings.Get(param.ToString());
        }
        #endregion
    }
}
