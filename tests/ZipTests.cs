/*
 * Packs two files into a target named out.dat, then packs one file to the same name. The helper
 * writes out.zip instead, and the second call replaces the first archive rather than adding to it.
 */
using System;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Evvonex.Base.Utils.Tests
{
    public class ZipTests
    {
        [Fact]
        public void FilesArePackedAndAnOlderZipIsReplaced()
        {
            // A fresh GUID-named temp directory keeps each run's files apart.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            var first = new FileInfo(Path.Combine(dir.FullName, "first.txt"));
            var second = new FileInfo(Path.Combine(dir.FullName, "second.bin"));
            File.WriteAllText(first.FullName, "first file");
            File.WriteAllBytes(second.FullName, Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray());

            BfZipHelper.PackageFilesToZip(new[] { first, second }, Path.Combine(dir.FullName, "out.dat"));
            var zip = BfZipHelper.PackageFilesToZip(new[] { first }, Path.Combine(dir.FullName, "out.dat"));

            Assert.Equal(Path.Combine(dir.FullName, "out.zip"), zip.FullName);
            using (var file = new ZipFile(zip.FullName))
            {
                // Assert.Single proves the older archive's two entries did not survive. The entry
                // name carries no directory part, only the file name.
                var entry = Assert.Single(file.Cast<ZipEntry>());
                Assert.Equal("first.txt", entry.Name);
                using (var reader = new StreamReader(file.GetInputStream(entry)))
                {
                    Assert.Equal("first file", reader.ReadToEnd());
                }
            }
        }
    }
}
