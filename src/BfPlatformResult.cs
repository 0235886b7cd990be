/*
 * Response envelope serialized with camel-case JSON names; a new instance starts with RetCode "0",
 * empty message and sign, the current local time to the second, and null Data.
 */
using System;
using Newtonsoft.Json;

namespace Evvonex.Base.Utils
{
    public class BfPlatformResult
    {
        public BfPlatformResult()
        {
            RetCode = "0";
            RetMsg = string.Empty;
            Sign = string.Empty;
            TimeStamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Data = null;
        }

        [JsonProperty("retCode")]
        public string RetCode { get; set; }
        [JsonProperty("retMsg")]
        public string RetMsg { get; set; }
        [JsonProperty("timestamp")]
        public string TimeStamp { get; set; }
        [JsonProperty("sign")]
        public string Sign { get; set; }
        [JsonProperty("data")]
        public object Data { get; set; }
    }
}
