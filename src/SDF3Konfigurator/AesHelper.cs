using System;
using System.Linq;
using System.Security.Cryptography;

namespace SDF3Konfigurator
{
    // A profile's configuration as it travels: without a password the data in Base64; with one
    // Base64 of salt (16) | IV (16) | AES-CBC of the data | HMAC-SHA256 of all before it, both keys
    // made from the password and the salt (PBKDF2), so a wrong password gives null, never data.
    public static class AesHelper
    {
        static byte[] Keys(string password, byte[] salt)
        {
            // 64 bytes are derived: the first 32 become the AES-256 key and the last 32 the HMAC
            // key. Both directions must use the same salt, iteration count and split.
            using (var kdf = new Rfc2898DeriveBytes(password, salt, 10000)) return kdf.GetBytes(64);
        }

        public static string EncryptConfig(byte[] data, string password)
        {
            if (string.IsNullOrEmpty(password)) return Convert.ToBase64String(data);
            var salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            var keys = Keys(password, salt);
            using (var aes = Aes.Create())
            using (var mac = new HMACSHA256(keys.Skip(32).ToArray()))
            {
                aes.Key = keys.Take(32).ToArray();
                // Aes.Create defaults to CBC with PKCS7 padding and a random IV. 100 bytes of data
                // encrypt to 112, so the blob is 16 + 16 + 112 + 32 = 176 bytes before Base64.
                var body = salt.Concat(aes.IV).Concat(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length)).ToArray();
                return Convert.ToBase64String(body.Concat(mac.ComputeHash(body)).ToArray());
            }
        }

        // password null: a plain profile; any other (even empty, as typed for a locked one) must open it.
        public static byte[] DecryptConfig(string configuration, string password)
        {
            try
            {
                var b = Convert.FromBase64String(configuration);
                if (password == null) return b;
                var keys = Keys(password, b.Take(16).ToArray());
                int n = b.Length - 32;
                using (var aes = Aes.Create())
                using (var mac = new HMACSHA256(keys.Skip(32).ToArray()))
                {
                    // The MAC is checked before anything is decrypted. Under 48 bytes there is no
                    // room for salt, IV and one cipher block.
                    if (n < 48 || !mac.ComputeHash(b, 0, n).SequenceEqual(b.Skip(n))) return null;
                    aes.Key = keys.Take(32).ToArray();
                    aes.IV = b.Skip(16).Take(16).ToArray();
                    return aes.CreateDecryptor().TransformFinalBlock(b, 32, n - 32);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
