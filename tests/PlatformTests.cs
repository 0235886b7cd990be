/*
 * Checks BfPlatformBody signing, and the BfPlatformUtils POST against LocalHttpServer. A body
 * survives a round trip through its query string with its sign intact. The sign depends on both
 * the secret and the data.
 */
using System;
using Xunit;

namespace Evvonex.Base.Utils.Tests
{
    public class PlatformTests
    {
        private const string SECRET = "s3cret";

        [Fact]
        public void BodyLoadedFromItsQueryStringMatchesItsSignUntilChanged()
        {
            // Data contains & and =, so the query string must escape them for the round trip to
            // give the same body.
            var body = new BfPlatformBody { SysKey = "sys", Token = "tok", Data = "{\"a\":\"x&y=z\"}", TimeStamp = "2026-01-02 03:04:05" };
            // ToString joins keys and values in alphabetical key order with no separators, and
            // includes format "json" and version "1.0" although neither was set.
            Assert.Equal("data{\"a\":\"x&y=z\"}formatjsonsyskeysystimestamp2026-01-02 03:04:05tokentokversion1.0", body.ToString());

            var loaded = new BfPlatformBody();
            loaded.LoadFromQueryString(body.ToQueryString(SECRET));
            Assert.Equal(body.ToString(), loaded.ToString());
            Assert.Equal(loaded.ComputVerifyCode(SECRET), loaded.Sign);
            Assert.NotEqual(loaded.ComputVerifyCode("other"), loaded.Sign);

            loaded.Data = "{\"a\":\"changed\"}";
            Assert.NotEqual(loaded.ComputVerifyCode(SECRET), loaded.Sign);
        }

        [Fact]
        public void SignedRequestIsPostedAndItsAnswerReturned()
        {
            using (var server = new LocalHttpServer((request, text) =>
            {
                var body = new BfPlatformBody();
                body.LoadFromQueryString(text);
                // The server returns RetCode "0" only when the sign checks with the same secret,
                // and echoes SysKey, Token and Data. SysKey arrives as "dest", the first argument
                // of PostRequestToPlatform.
                var result = new BfPlatformResult { RetCode = body.Sign == body.ComputVerifyCode(SECRET) ? "0" : "9", Data = body.SysKey + "/" + body.Token + "/" + body.Data };
                return Tuple.Create(200, BfJsonUtils.Serializer(result));
            }))
            {
                var answer = new BfPlatformUtils(server.Url, "sys", SECRET).PostRequestToPlatform("dest", "tok", "op", "{\"q\":1}");

                var result = BfJsonUtils.Deserialize<BfPlatformResult>(answer);
                Assert.Equal("0", result.RetCode);
                Assert.Equal("dest/tok/{\"q\":1}", result.Data);
            }
        }

        [Fact]
        public void HttpFailureThrows()
        {
            using (var server = new LocalHttpServer((request, text) => Tuple.Create(500, "down")))
            {
                var error = Assert.Throws<BfException>(() => new BfPlatformUtils(server.Url, "sys", SECRET).PostRequestToPlatform("dest", "tok", "op", "{}"));
                // A 500 answer throws BfException, and its message contains the status code.
                Assert.Contains("500", error.Message);
            }
        }
    }
}
