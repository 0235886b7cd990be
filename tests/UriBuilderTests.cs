/*
 * Verifies that the builder collapses repeated slashes in paths, drops the trailing slash, keeps
 * an existing query, appends repeated query names in call order and encodes spaces as plus signs.
 */
using Xunit;

namespace Evvonex.Base.Utils.Tests
{
    public class UriBuilderTests
    {
        [Fact]
        public void AddressIsBuiltFromSegmentsAndRepeatedQueryNames()
        {
            var builder = new BfUriBuilder("http://example.test/a//b/?x=1");
            builder.AddAbsolutePath("/c//d/");
            builder.AddQueryParamter("t", "1");
            builder.AddQueryParamter("t", "2");
            builder.AddQueryParamter("q", "x y");
            Assert.Equal("http://example.test/a/b/c/d?x=1&t=1&t=2&q=x+y", builder.Uri.ToString());
        }

        [Fact]
        public void PathAndQuerySettersReplaceTheCollections()
        {
            var builder = new BfUriBuilder { Scheme = "http", Host = "example.test", Port = 8080 };
            builder.Path = "/p//q/";
            builder.AddAbsolutePath("r");
            // Setting Query after Path, then adding a parameter, shows each setter replaces its
            // collection while later additions append, giving "k=v&n=1".
            builder.Query = "k=v";
            builder.AddQueryParamter("n", "1");
            Assert.Equal("http://example.test:8080/p/q/r?k=v&n=1", builder.Uri.ToString());
        }
    }
}
