/*
 * Produces and checks salted SHA-256 password hashes stored as one dash-separated hex string.
 * Create makes a 32-byte salt and hashes the ASCII password followed by the salt.
 * GetPortableString writes salt then hash, 64 bytes or 191 characters, and Load splits that text
 * back so that Compare can rehash a candidate with the stored salt.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Umbrella.Common.Util.Security
{
    public class PasswordHash
    {
        public byte[] Salt;
        public byte[] PasswordHashNoSalt;

        public static bool IsIdenticalPasswordHash(string passwordPlain, string passwordHash)
        {
            if (passwordPlain == null || passwordHash == null)
            {
                return false;
            }

            PasswordHash loginPasswordHash = new PasswordHash();
            // Load throws on text that is not hex pairs or that holds fewer than 64 bytes; the
            // exception is not caught here.
            loginPasswordHash.Load(passwordHash);
            return loginPasswordHash.Compare(passwordPlain);
        }

        public void Create(string password)
        {
            byte[] salt = new byte[128];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }

            using var sha256 = new SHA256CryptoServiceProvider();
            // The 128 random bytes are reduced to a 32-byte salt, matching the 32 bytes Load
            // expects.
            Salt = sha256.ComputeHash(salt);
            Create(Salt, password);
        }

        public void Create(byte[] salt, string password)
        {
            Salt = salt;
            using var sha256 = new SHA256CryptoServiceProvider();
            // Encoding.ASCII turns any non-ASCII character into '?' before hashing.
            var toBeHashed = Encoding.ASCII.GetBytes(password).Concat(salt).ToArray();
            PasswordHashNoSalt = sha256.ComputeHash(toBeHashed);
        }

        public void Load(string passwordHashString)
        {
            // key string to byte array
            var passwordHashBytes =
                passwordHashString.Split('-')
                    .ToList()
                    .Select(h =>
                        Convert.ToByte(h, 16))
                    .ToList();

            Salt = passwordHashBytes.GetRange(0, 32).ToArray();
            PasswordHashNoSalt = passwordHashBytes.GetRange(32, 32).ToArray();
        }

        public string GetPortableString()
        {
            return BitConverter.ToString(Salt.Concat(PasswordHashNoSalt).ToArray());
        }

        public bool Compare(string password)
        {
            var tmp = new PasswordHash();
            tmp.Create(Salt, password);

            return PasswordHashNoSalt.SequenceEqual(tmp.PasswordHashNoSalt);
        }
    }
}
