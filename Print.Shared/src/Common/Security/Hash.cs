using System.Security.Cryptography;
using System.Text;

namespace Print.Shared.Common.Security
{
    public static class Hash
    {
        /// <summary>
        /// MD5 of the UTF-8 bytes of text, as lower-case hex.
        /// </summary>
        public static string GetMD5Hash(string text)
        {
            using (var md5 = MD5.Create())
            {
                var builder = new StringBuilder();
                foreach (var b in md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)))
                    builder.Append(b.ToString("x2"));
                return builder.ToString();
            }
        }
    }
}
