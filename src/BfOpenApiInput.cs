/*
 * JSON input with a user_token string and an input value kept as an unparsed JToken.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evvonex.Base.Utils
{
    public class BfOpenApiInput
    {
        [JsonProperty("user_token")]
        public string UserToken { get; set; }
        [JsonProperty("input")]
        public JToken Input { get; set; }
    }
}
