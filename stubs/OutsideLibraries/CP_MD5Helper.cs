// Stand-in for the platform's norraren.cp.basic library, of which PersonDiskApp calls only the MD5 helper
// (PublicClass.SetServerAddr's access_token): the MD5 of the text's UTF-8 bytes, as lowercase hex.
using System.Security.Cryptography;
using System.Text;

namespace norraren.cp.basic.sysbaseclass
{
    public static class CP_MD5Helper
    {
        public static string GetMd5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder hex = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(input)))
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }
    }
}
