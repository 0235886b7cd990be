/*
 * Names application settings by integer code; debug is zero and the explicit codes from six skip
 * some numbers.
 */
namespace Evvonex.Base.Utils
{
    public enum BfAppSetting
    {
        debug,
        configServerUrl = 6,
        configDesKey = 7,
        configAppSecret = 8,
        configAppKey = 9,
        sslKey = 10,
        execTimeout = 13,
        maxReadRows = 14,
        enableSplc = 15,
        windoseServicePort = 16,
        clustered = 17,
        erpid = 18
    }
}
