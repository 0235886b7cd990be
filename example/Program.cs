using System;
using System.IO;
using System.Linq;
using Evvonex.Base.Utils;

namespace Evvonex.Base.Utils.Example
{
    /// <summary>
    /// Prints the pinyin initials and the MD5 of a phrase, and packs the given files into
    /// example.zip in the current folder: Example.exe PHRASE [FILE ...]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Example.exe PHRASE [FILE ...]");
                return 2;
            }
            Console.WriteLine("initials: " + ChineseHelper.GetFirstLetters(args[0]));
            Console.WriteLine("md5: " + BfMd5Utils.ComputMD5(args[0]));
            if (args.Length > 1)
            {
                var files = args.Skip(1).Select(f => new FileInfo(f));
                var zip = BfZipHelper.PackageFilesToZip(files, Path.Combine(Environment.CurrentDirectory, "example.zip"));
                Console.WriteLine("zip: " + zip.FullName);
            }
            return 0;
        }
    }
}
