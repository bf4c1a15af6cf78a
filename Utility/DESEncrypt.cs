using System;
using System.Security.Cryptography;
using System.Text;

namespace Utility
{
    /// <summary>
    /// Reversible password encoding: DES under the application's key, as Base64, so that a password of
    /// up to 23 bytes fits UserInfo.Pwd varchar(32) and the SMS text can carry the plain password.
    /// </summary>
    public static class DESEncrypt
    {
        private const string Key = "TeachEva";

        public static string Encrypt(string text)
        {
            using (DES des = Create())
            {
                byte[] data = Encoding.UTF8.GetBytes(text ?? "");
                return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string Decrypt(string text)
        {
            using (DES des = Create())
            {
                byte[] data = Convert.FromBase64String(text ?? "");
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static DES Create()
        {
            DES des = DES.Create();
            des.Key = Encoding.ASCII.GetBytes(Key);
            des.IV = Encoding.ASCII.GetBytes(Key);
            return des;
        }
    }
}
