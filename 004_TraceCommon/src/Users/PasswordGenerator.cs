using System;
using System.Security.Cryptography;
using System.Text;

namespace Trace.Common.Users
{
    /// <summary>
    /// Makes a random password of letters and digits, and symbols unless ExcludeSymbols, with a
    /// length between Minimum and Maximum. RepeatCharacters allows a character more than once;
    /// ConsecutiveCharacters allows the same character twice in a row.
    /// </summary>
    public class PasswordGenerator
    {
        private const string LettersAndDigits = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private const string Symbols = "!@#$%^&*()-_=+[]{};:,.?";

        public int Minimum { get; set; } = 8;
        public int Maximum { get; set; } = 12;
        public bool ConsecutiveCharacters { get; set; }
        public bool ExcludeSymbols { get; set; }
        public bool RepeatCharacters { get; set; }

        public string Generate()
        {
            var characters = ExcludeSymbols ? LettersAndDigits : LettersAndDigits + Symbols;
            var length = Minimum + Next(Maximum - Minimum + 1);
            var password = new StringBuilder(length);

            while (password.Length < length)
            {
                var c = characters[Next(characters.Length)];
                if (!RepeatCharacters && password.ToString().IndexOf(c) >= 0) continue;
                if (!ConsecutiveCharacters && password.Length > 0 && password[password.Length - 1] == c) continue;
                password.Append(c);
            }

            return password.ToString();
        }

        private static int Next(int exclusiveMaximum)
        {
            var bytes = new byte[4];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return (int)(BitConverter.ToUInt32(bytes, 0) % (uint)exclusiveMaximum);
        }
    }
}
