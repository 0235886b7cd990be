/*
 * Derives a password of len characters from key: a running sum of character codes picks characters
 * from a 94-character pool, so the same key and len always give the same result.
 */
using System.Text;

namespace Evvonex.Base.Utils
{
    /// <summary>
    /// 密码生成器
    /// </summary>
    public static class BfPasswordGenerator
    {
        /// <summary>
        /// 密钥字符池
        /// </summary>
        private const string PWD_POOL = @"0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!""#$%&'()*+,-./:;<=>?@[\]^_`{|}~";
        /// <summary>
        /// 生成密钥
        /// </summary>
        /// <param name="key">本乡</param>
        /// <returns>密钥</returns>
        public static string GeneratePassword(string key, int len)
        {
            string lstr = key;
            if (lstr.Length > len)
            {
                lstr = lstr.Substring(0, len);
            }
            int op = 0;
            StringBuilder sb = new StringBuilder();
            foreach (var ch in lstr)
            {
                op += ch;
                sb.Append(PWD_POOL[op % PWD_POOL.Length]);
            }
            // Key "ab", len 4: sums 97 and 195 give '3' and '7'; the loop then adds
            // lstr[195%2]='b' to reach 293 for 'b', then 'a' for 'f', giving "37bf". An empty key
            // with a positive len divides by zero here.
            while (sb.Length < len)
            {
                op += lstr[op % lstr.Length];
                sb.Append(PWD_POOL[op++ % PWD_POOL.Length]);
            }
            return sb.ToString();
        }
    }
}
