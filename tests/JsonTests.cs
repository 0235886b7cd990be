/*
 * Checks BfJsonUtils both ways: how numbers and nulls are written to a string, how numbers are
 * read into typed members, and how a file is written and read back.
 */
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Xunit;

namespace Evvonex.Base.Utils.Tests
{
    public class JsonTests
    {
        public class Order
        {
            public string Name { get; set; }
            public decimal Price { get; set; }
            public double Rate { get; set; }
            public int Count { get; set; }
            public int? Left { get; set; }
        }

        [Fact]
        public void NumbersAreWrittenWithoutTrailingZerosAndReadBack()
        {
            var json = BfJsonUtils.Serializer(new Order { Name = "a", Price = 1.500m, Rate = 2.0, Count = 100 });
            // 1.500m comes out as 1.5 and 2.0 as 2, and the null Left is still written.
            Assert.Equal("{\"Name\":\"a\",\"Price\":1.5,\"Rate\":2,\"Count\":100,\"Left\":null}", json);
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // de-DE uses a comma as its decimal separator, so this shows the output does not
                // follow the current culture.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal("{\"Name\":null,\"Price\":1.5,\"Rate\":0.25,\"Count\":0,\"Left\":null}", BfJsonUtils.Serializer(new Order { Price = 1.50m, Rate = 0.25 }));
            }
            finally
            {
                // The culture is restored in finally, so later code on this thread is not affected
                // by the de-DE setting.
                CultureInfo.CurrentCulture = culture;
            }

            var order = BfJsonUtils.Deserialize<Order>("{\"Price\":1.50,\"Count\":3.0,\"Left\":null}");
            Assert.Equal(1.5m, order.Price);
            // 3.0 is accepted for an int member.
            Assert.Equal(3, order.Count);
            Assert.Null(order.Left);
            // A null for a non-nullable int throws.
            Assert.Throws<JsonSerializationException>(() => BfJsonUtils.Deserialize<Order>("{\"Count\":null}"));
        }

        [Fact]
        public void FileIsWrittenInANewFolderReplacedAndReadBack()
        {
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "order.json"));
            // The folder does not exist yet. The second write has a shorter name, so any bytes
            // left over from the first write would spoil the read.
            BfJsonUtils.Serializer(file, new Order { Name = "a long name that the next write shortens", Count = 1 });
            BfJsonUtils.Serializer(file, new Order { Name = "b", Count = 2 });

            var order = (Order)BfJsonUtils.Deserialize(file, typeof(Order));
            Assert.Equal("b", order.Name);
            Assert.Equal(2, order.Count);
        }
    }
}
