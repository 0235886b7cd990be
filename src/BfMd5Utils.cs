/*
 * Hashes a string's UTF-8 bytes with MD5 and returns 32 uppercase hexadecimal characters, two per
 * hash byte; BfPlatformBody uses it for signatures.
 */
using System.Security.Cryptography;
using System.Text;

namespace Evvonex.Base.Utils
{
    /// <summary>
    /// md5 计算
    /// </summary>
    public static class BfMd5Utils
    {
        /// <summary>
        /// 计算MD5
        /// </summary>
        /// <param name="data">源字符串</param>
        /// <returns>md5字符串</returns>
        public static string ComputMD5(string data)
        {
            var s = new StringBuilder();
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(data)))
                {
                    // X2 pads each byte to two digits, so 0x0A becomes "0A".
                    s.Append(b.ToString("X2"));
                }
                return s.ToString();
            }
        }

    }
}
