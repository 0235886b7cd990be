/*
 * Checks the configuration helper against the test host's own config file. Plain app settings are
 * read back, and a key that reads as 90 must afterwards appear in that file on disk. Named
 * connection settings expose a connection string, a provider name and a max-read count.
 */
using System;
using System.IO;
using Xunit;

namespace Evvonex.Base.Utils.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingIsReadAndAMissingOneGetsItsDefaultWrittenBack()
        {
            Assert.Equal("E42", BfConfigurationUtils.ReadAppSetting(BfAppSetting.erpid));
            Assert.True(BfConfigurationUtils.IsDebug);

            Assert.Equal("90", BfConfigurationUtils.ReadAppSetting(BfAppSetting.execTimeout));
            // The file text is read only after the lookup, so the assertion shows the value was
            // persisted and not merely returned.
            var config = File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            Assert.Contains("<add key=\"execTimeout\" value=\"90\" />", config);
        }

        [Fact]
        public void ConnectionSettingSplitsTheMaxReadOffTheProvider()
        {
            var limited = BfConfigurationUtils.GetConnectionSetting("limited");
            Assert.Equal("Data Source=orders.db", limited.ConnectionString);
            Assert.Equal("System.Data.SQLite", limited.ProviderName);
            Assert.Equal(500, limited.MaxRead);

            // A connection entry without a max-read part reports 0, and an unknown name yields
            // null rather than throwing.
            Assert.Equal(0, BfConfigurationUtils.GetConnectionSetting("plain").MaxRead);
            Assert.Null(BfConfigurationUtils.GetConnectionSetting("unknown"));
        }
    }
}
