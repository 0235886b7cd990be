/*
 * Reads and writes appSettings entries of the application's configuration, falling back to a
 * built-in default table, and reads connection strings whose provider name may carry a row limit.
 * Config opens the web configuration of the application root, or the executable's configuration
 * when that throws, and caches whichever opened for all later calls. ReadAppSetting returns the
 * stored value or, for a missing entry, writes the default back to the file before returning it.
 * The static constructor reads the debug flag through that same path, so the first use of the
 * class already opens the configuration.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web.Configuration;

namespace Evvonex.Base.Utils
{
    /// <summary>
    /// 数据库连接配置
    /// </summary>
    public class BfConnectionSetting
    {
        /*连接Key*/
        public string Name { get; set; }
        /*连接字符串*/
        public string ConnectionString { get; set; }
        /*连接提供者名称*/
        public string ProviderName { get; set; }
        /*最大读取行数*/
        public int MaxRead { get; set; }
    }
    /// <summary>
    /// 系统配置
    /// </summary>
    public static class BfConfigurationUtils
    {
        /// <summary>
        /// Defaults for the settings ReadAppSetting can serve; a key absent from this table makes
        /// ReadAppSetting throw KeyNotFoundException before the file is consulted.
        /// </summary>
        private static readonly Dictionary<BfAppSetting, string> appSettings = new Dictionary<BfAppSetting, string>
        {
            { BfAppSetting.debug,"false"},
            { BfAppSetting.configServerUrl,"http://127.0.0.1:9001"},
            { BfAppSetting.configAppSecret,"ConfigAppSecret"},
            { BfAppSetting.configAppKey,"ConfigAppKey"},
            { BfAppSetting.configDesKey,"ConfigDesKey"},
            { BfAppSetting.sslKey,"SslKey"},
            { BfAppSetting.execTimeout,"90"},
            { BfAppSetting.maxReadRows,"10000"},
            { BfAppSetting.windoseServicePort,"9090"},
            { BfAppSetting.enableSplc,"false"},
            { BfAppSetting.clustered ,"true"},
            { BfAppSetting.erpid,string.Empty}
        };
        private static Configuration m_config = null;
        private static Configuration Config
        {
            get
            {
                if (m_config == null)
                {
                    try
                    {
                        // Any exception here switches to the executable's configuration file
                        // instead.
                        m_config = WebConfigurationManager.OpenWebConfiguration("~");
                    }
                    catch 
                    {
                        m_config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    }
                }
                return m_config;
            }
        }

        private static readonly bool mdebug = false;
        static BfConfigurationUtils()
        {
            // A missing or unparsable value leaves mdebug false; TryParse accepts true or false in
            // any letter case.
            bool.TryParse(ReadAppSetting(BfAppSetting.debug), out mdebug);
        }

        public static bool IsDebug { get { return mdebug; } }
        /// <summary>
        /// 插入配置项
        /// </summary>
        public static void WriteAppSetting(BfAppSetting key, string val)
        {
            try
            {
                // ReadAppSetting calls this only for keys it found missing; any failure, such as
                // an unwritable file, is swallowed, so ReadAppSetting still returns its default.
                Config.AppSettings.Settings.Add(key.ToString(), val);
                // Modified mode writes only the changed elements back to the file.
                Config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("AppSettings");
            }
            catch { }
        }
        /// <summary>
        /// 获取配置
        /// </summary>
        public static string ReadAppSetting(BfAppSetting key)
        {
            string defValue = appSettings[key];
            var setting = Config.AppSettings.Settings[key.ToString()];
            if (setting != null)
            {
                defValue = setting.Value;
            }
            else {
                // Writing the default puts the entry into the configuration file, where it can
                // then be edited.
                WriteAppSetting(key,defValue);
            }
            return defValue;
        }
        /// <summary>
        /// 读取连接
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static BfConnectionSetting GetConnectionSetting(string key)
        {
            // Read from a copy of the config file: under Mono, System.Web takes ConfigurationManager's
            // connection strings over, and saving Config after reading its connection strings drops them.
            var connectionStrings = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = Config.FilePath }, ConfigurationUserLevel.None).ConnectionStrings.ConnectionStrings;
            if (connectionStrings[key] != null)
            {
                string providerString = connectionStrings[key].ProviderName;
                string connectionString = connectionStrings[key].ConnectionString;
                // ProviderName may hold "provider,limit": "provider,5000" gives ProviderName
                // "provider" and MaxRead 5000, while no comma or a non-numeric limit gives MaxRead
                // 0.
                var prolist = providerString.Split(',');
                int maxRead = 0;
                if (prolist.Length <= 1 || !int.TryParse(prolist[1], out maxRead))
                {
                    maxRead = 0;
                }
                return new BfConnectionSetting
                {
                    Name = key,
                    ConnectionString = connectionString,
                    ProviderName = prolist[0],
                    MaxRead = maxRead
                };
            }
            // An unknown key gives null rather than an exception.
            return null;
        }
    }
}
