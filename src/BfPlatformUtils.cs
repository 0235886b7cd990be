/*
 * Sends signed requests to the platform. The URL, key and secret are read from settings once, when
 * the class is first used, and the parameterless constructor copies them into the instance.
 * PostRequestToPlatform wraps its input in a BfPlatformBody signed with SecretKey and posts it
 * through BfWebUtil. Any error it reports becomes a BfException.
 */
namespace Evvonex.Base.Utils
{
    public class BfPlatformUtils
    {
        private static string SYS_KEY { get; }
        private static string SERCET_KEY { get; }
        private static string PLATFOM_URL { get; }

        static BfPlatformUtils()
        {
            // ReadAppSetting writes defaults for missing entries, so first use can change the
            // configuration file.
            SYS_KEY = BfConfigurationUtils.ReadAppSetting(BfAppSetting.configAppKey);
            SERCET_KEY = BfConfigurationUtils.ReadAppSetting(BfAppSetting.configAppSecret);
            PLATFOM_URL = BfConfigurationUtils.ReadAppSetting(BfAppSetting.configServerUrl);
        }

        public string PlarformUrl { get; }
        public string Syskey { get; }
        public string SecretKey { get; }
        public BfPlatformUtils() : this(PLATFOM_URL, SYS_KEY, SERCET_KEY)
        { }
        public BfPlatformUtils(string url, string syskey, string secretkey)
        {
            PlarformUrl = url;
            Syskey = syskey;
            SecretKey = secretkey;
        }


        public string PostRequestToPlatform(string dest, string token, string op, string input)
        {
            // The body's SysKey is filled from dest, not from the Syskey property.
            BfPlatformBody body = new BfPlatformBody
            {
                SysKey = dest,
                Token = token,
                Data = input
            };
            string errmsg;
            string val = BfWebUtil.SendHttpPostRequest(out errmsg, PlarformUrl, body.ToQueryString(SecretKey));
            if (!string.IsNullOrEmpty(errmsg))
            {
                throw new BfException(errmsg);
            }
            return val;
        }
    }
}
