/*
 * Builds and reads the signed form body exchanged with the platform. s_Verify_Propertys fixes the
 * signed fields as all public properties except Sign, sorted by name. ToString joins each
 * lowercase name with its value, and ComputVerifyCode hashes that string with the secret on both
 * sides through BfMd5Utils. ToQueryString form-encodes the fields plus that signature, and
 * LoadFromQueryString fills them and Sign from a received body.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Web;

namespace Evvonex.Base.Utils
{
    public class BfPlatformBody
    {
        private const string SIGN_FIELD = "sign";

        public BfPlatformBody()
        {
            SysKey = string.Empty;
            Token = string.Empty;
            Data = string.Empty;
            // Local time to the second; it is part of the signed string.
            TimeStamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Format = "json";
            Version = "1.0";
        }
        public string SysKey { get; set; }
        public string Token { get; set; }
        public string TimeStamp { get; set; }
        public string Format { get; set; }
        public string Version { get; set; }
        public string Data { get; set; }
        public string Sign { get; private set; }
        private const string P_FMT = "{0}{1}";
        /// <summary>
        /// Case-insensitive exclusion keeps Sign out of the signed content; sorting gives Data,
        /// Format, SysKey, TimeStamp, Token, Version, so both sides build the same string.
        /// </summary>
        private static readonly PropertyInfo[] s_Verify_Propertys = typeof(BfPlatformBody)
               .GetProperties(BindingFlags.Public | BindingFlags.Instance)
               .Where(p => { return string.Compare(p.Name, SIGN_FIELD, true) != 0; })
               .OrderBy(p => p.Name)
               .ToArray();

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in s_Verify_Propertys)
            {
                // With Data "x" the string starts "datax" then "formatjson"; a null value
                // contributes nothing after its name.
                sb.Append(string.Format(P_FMT, item.Name.ToLower(), item.GetValue(this)));
            }
            return sb.ToString();
        }

        public void LoadFromQueryString(string query)
        {
            NameValueCollection body = HttpUtility.ParseQueryString(query);
            Sign = body.Get(SIGN_FIELD);
            foreach (var item in s_Verify_Propertys)
            {
                // A field absent from the query becomes null; Sign keeps the received value for
                // comparison with ComputVerifyCode.
                item.SetValue(this, body.Get(item.Name.ToLower()));
            }
        }
        public string ToQueryString(string secrtKey)
        {
            Dictionary<string, string> body = new Dictionary<string, string>
            {
                { SIGN_FIELD, ComputVerifyCode(secrtKey) }
            };
            foreach (var item in s_Verify_Propertys)
            {
                body.Add(item.Name.ToLower(), item.GetValue(this) as string);
            }
            // Blocks on the async read; the result is URL-encoded key=value pairs joined by '&'.
            return new FormUrlEncodedContent(body).ReadAsStringAsync().Result;
        }
        public string ComputVerifyCode(string secrtKey)
        {
            return BfMd5Utils.ComputMD5(secrtKey + this.ToString() + secrtKey);
        }
    }
}
