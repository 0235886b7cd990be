/*
 * Packs a list of files into one flat zip archive with SharpZipLib at the highest compression
 * level.
 */
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;
using System.IO;

namespace Evvonex.Base.Utils
{
    public static class BfZipHelper
    {
        const int BUFF_SIZE=1024*1024*10;
        public static FileInfo PackageFilesToZip(IEnumerable<FileInfo> files,string outputfile)
        {
            // The extension is always replaced by .zip, so "out/data.tar" becomes "out/data.zip".
            // Create overwrites an existing file.
            FileInfo fileInfo = new FileInfo(Path.Combine(Path.GetDirectoryName(outputfile), Path.GetFileNameWithoutExtension(outputfile)) + ".zip");
            using (ZipOutputStream outputStream = new ZipOutputStream(fileInfo.Create()))
            {
                // A single 10 MB buffer is reused for every file.
                byte[] buffer = new byte[BUFF_SIZE];
                outputStream.SetLevel(9);
                foreach (var local in files)
                {
                    // Only the file name is stored, so the folders of the source files are not
                    // kept in the archive.
                    outputStream.PutNextEntry(new ZipEntry(local.Name));
                    using (FileStream fileReader = local.OpenRead())
                    {
                        var length = fileReader.Read(buffer, 0, buffer.Length);
                        while (length > 0)
                        {
                            outputStream.Write(buffer, 0, length);
                            length = fileReader.Read(buffer, 0, buffer.Length);
                        }
                        outputStream.Flush();
                    }
                }
            }
            return fileInfo;
        }
    }
}
