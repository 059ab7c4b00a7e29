// Stand-in for Systron.Components.Security, a library the barcode code (RenmeFen) calls and that can't be had here:
// EncryptDES / DecryptDES of a text with a key, done with the framework's DES (CBC, the key's first 8 bytes as key
// and IV, UTF-8 text, Base64 cipher text).
using System;
using System.Security.Cryptography;
using System.Text;

namespace Systron.Components.Security
{
    public static class Security
    {
        static DES Des(string key)
        {
            byte[] k = new byte[8];
            byte[] b = Encoding.UTF8.GetBytes(key ?? "");
            Array.Copy(b, k, Math.Min(8, b.Length));
            DES des = DES.Create();
            des.Key = k;
            des.IV = k;
            return des;
        }

        public static string EncryptDES(string text, string key)
        {
            using (DES des = Des(key))
            using (ICryptoTransform t = des.CreateEncryptor())
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(t.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string DecryptDES(string text, string key)
        {
            using (DES des = Des(key))
            using (ICryptoTransform t = des.CreateDecryptor())
            {
                byte[] data = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(t.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
