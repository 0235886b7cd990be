/*
 * Runs the HTTP helpers against a local server whose handler echoes the method, content type,
 * X-Trace header and body, so each answer shows what was sent. Failures are checked against a port
 * with nothing serving it.
 */
using System;
using System.Net;
using Xunit;

namespace Evvonex.Base.Utils.Tests
{
    public class WebTests
    {
        [Fact]
        public void GetAndPostReturnTheBody()
        {
            using (var server = new LocalHttpServer((request, body) => Tuple.Create(200, request.HttpMethod + " " + request.ContentType + " " + request.Headers["X-Trace"] + " " + body)))
            {
                // A GET here sends no content type, header or body, so only the three separating
                // spaces remain; an empty message means success.
                Assert.Equal("GET   ", BfWebUtil.SendHttpGetRequest(out var getMsg, server.Url + "item?id=1"));
                Assert.Equal(string.Empty, getMsg);

                var headers = new WebHeaderCollection { { "X-Trace", "t1" } };
                // The non-ASCII JSON arrives unchanged, with a content type carrying a UTF-8
                // charset.
                var answer = BfWebUtil.SendHttpPostRequest(out var postMsg, server.Url, "{\"名\":\"é\"}", WebContentType.Josn, headers);
                Assert.Equal("POST application/json;charset=utf-8 t1 {\"名\":\"é\"}", answer);
                Assert.Equal(string.Empty, postMsg);
            }
        }

        [Fact]
        public void FailureGivesMinusOneAndAMessage()
        {
            var refused = "http://127.0.0.1:" + LocalHttpServer.FreePort() + "/";
            // Both helpers report a failed request as the string "-1" with a non-empty message
            // instead of throwing.
            Assert.Equal("-1", BfWebUtil.SendHttpGetRequest(out var getMsg, refused));
            Assert.NotEmpty(getMsg);
            Assert.Equal("-1", BfWebUtil.SendHttpPostRequest(out var postMsg, refused, "x"));
            Assert.NotEmpty(postMsg);
        }

        [Fact]
        public void OnlyAbsoluteAddressesAreUrls()
        {
            Assert.True(BfWebUtil.IsUrl("http://example.test/a?b=1"));
            Assert.False(BfWebUtil.IsUrl("/a/b"));
        }
    }
}
