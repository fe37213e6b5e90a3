using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZennoLix.Weblib
{
    public static class CommonAPIs
    {
        /// <summary>
        /// MD5 of the file's bytes as 32 lower-case hex digits, the form S3 uses in an ETag.
        /// </summary>
        public static string GetMD5(string filepath)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(filepath))
            {
                var hash = md5.ComputeHash(stream);
                var sb = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
