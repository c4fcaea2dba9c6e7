/*
 * Encrypts and decrypts text with the XXTEA block cipher and carries the result as base64. Text
 * and password are UTF-8 encoded and packed into 32-bit little-endian words by ToLongs. The
 * password is doubled until it has at least 16 characters, and its first 16 form the key. Decrypt
 * runs the same rounds in reverse order, and ToBytes turns the words back into bytes.
 */
using System;
using System.Text;

namespace talnelor
{
    /// <summary>
    /// Simple Class for data encryption and encoding
    /// </summary>
    public static class XXTea
    {
        /// <summary>
        /// Encrypt some text with a password
        /// </summary>
        /// <param name="text">The text to encrypt</param>
        /// <param name="password">The password to use</param>
        /// <returns>The string of encrypted characters</returns>
        public static string Encrypt(string text, string password)
        {
            // check for zero length strings and zero length passwords outright
            if (text.Length == 0)
            {
                return "";

            }

            if (password.Length < 8)

            {

                throw new ArgumentException("The salt for encryption is too short");

            }

            // Example: an 8-character password is doubled once to 16; a 10-character one becomes
            // 20, and its first 16 are used.
            while (password.Length < 16)

            {

                password += password;

            }

            uint[] v = ToLongs(new UTF8Encoding().GetBytes(text));

            // The cipher needs at least two words, so input of four bytes or fewer gets a zero
            // word added.
            if (v.Length == 1) Array.Resize(ref v, 2);
            uint[] k = ToLongs(new UTF8Encoding().GetBytes(password.Substring(0, 16)));

            uint n = (uint)v.Length;
            uint z = v[n - 1];
            uint y = v[0];

            uint q;
            uint sum = 0, e;
            const uint delta = 0x9E3779B9;

            // Round count: n = 2 gives 6 + 26 = 32 rounds, and any n above 52 gives 6.
            q = 6 + 52 / n;

            while (q-- > 0)
            {
                sum += delta;
                // e, combined with p & 3, selects which of the four key words each position mixes
                // in.
                e = sum >> 2 & 3;

                uint p;
                for (p = 0; p < n - 1; p++)
                {
                    y = v[p + 1];
                    z = v[p] += (z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (k[(p & 3) ^ e] ^ z);
                }
                y = v[0];
                // The last word wraps around with v[0] as its neighbor; p equals n - 1 after the
                // loop, which picks its key word.
                z = v[n - 1] += (z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (k[(p & 3) ^ e] ^ z);
            }

            // The output is always a multiple of 4 bytes, so padding zeros from ToLongs remain in
            // the ciphertext.
            return Convert.ToBase64String(ToBytes(v));
        }

        /// <summary>
        /// Decrypt some text with a password
        /// </summary>
        /// <param name="ciphertext">The base64 encrypted text</param>
        /// <param name="password">The password used to encrypt the text</param>
        /// <returns>The original, decrypted text</returns>
        public static string Decrypt(string ciphertext, string password)
        {
            if (ciphertext.Length == 0)
            {
                return "";
            }

            while (password.Length > 0 && password.Length < 16)
            {
                password += password;
            }

            uint[] v = ToLongs(Convert.FromBase64String(ciphertext));

            uint[] k = ToLongs(new UTF8Encoding().GetBytes(password.Substring(0, 16)));

            uint n = (uint)v.Length;
            uint z = v[n - 1];
            uint y = v[0];
            const uint delta = 0x9E3779B9;
            uint q;
            uint sum;
            q = 6 + 52 / n;
            // Starts sum at the value Encrypt reached after its last round, wrapping like uint
            // does, and steps it back to zero so the rounds undo in reverse.
            sum = q * delta;

            while (sum != 0)
            {
                uint e = sum >> 2 & 3;
                uint p;
                for (p = n - 1; p > 0; p--)
                {
                    z = v[p - 1];
                    y = v[p] -= (z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (k[(p & 3) ^ e] ^ z);
                }

                z = v[n - 1];
                y = v[0] = (v[0] - ((z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (k[(p & 3) ^ e] ^ z)));

                sum -= delta;
            }

            // Every word's bytes are decoded, so any zero bytes added as padding before encryption
            // stay in the returned string.
            return new UTF8Encoding().GetString(ToBytes(v));
        }

        private static uint[] ToLongs(byte[] s)
        {
            // Example: 5 bytes give ceil(5/4) = 2 words; the missing bytes of the last word read
            // as zero.
            uint[] l = new uint[(int)Math.Ceiling((decimal)s.Length / 4)];
            for (int i = 0; i < l.Length; i++)
            {
                l[i] = s[i * 4] + (i * 4 + 1 >= s.Length ? ((uint)0) : (uint)(s[i * 4 + 1] << 8))
                       + (i * 4 + 2 >= s.Length ? ((uint)0) : (uint)(s[i * 4 + 2] << 16))
                       + (i * 4 + 3 >= s.Length ? ((uint)0) : (uint)(s[i * 4 + 3] << 24));
            }

            return l;
        }

        /// <summary>
        /// Inverse of ToLongs, lowest byte first, always giving 4 bytes per word.
        /// </summary>
        private static byte[] ToBytes(uint[] l)
        {
            byte[] s = new byte[l.Length * 4];
            for (int i = 0; i < l.Length; i++)
            {
                s[i * 4] = (byte)(l[i] & (uint)0xff);
                s[i * 4 + 1] = (byte)(l[i] >> 8);
                s[i * 4 + 2] = (byte)(l[i] >> 16);
                s[i * 4 + 3] = (byte)(l[i] >> 24);
            }

            return s;
        }
    }
}
