/*
 * Supplies a RIPEMD-160 hex digest of a value joined with a key, and a console prompt that reads a
 * password without echoing it.
 */
using System;
using System.Security.Cryptography;
using System.Text;


namespace LocalOutlookSync
{
    internal class Hash
    {

        /// <summary>
        /// secretKey is appended directly to value with no separator, encoded as UTF-8 and hashed.
        /// The 20-byte digest becomes 40 lowercase hex characters.
        /// </summary>
        public static string Ripemd160Hash(string value, string secretKey)
        {
            var input = value + secretKey;

            using (var ripemd = RIPEMD160.Create())
            {
                var inputBytes = Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = ripemd.ComputeHash(inputBytes);
                var sb = new StringBuilder();
                foreach (var b in hashBytes) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }


        #region --------- Nicht besonders sicher, hat aber funktioniert ----------
        /// <summary>
        /// Read the user password and allow for backspacing to edit
        /// </summary>
        /// <returns></returns>
        public static string ReadPassword()
        {
            StringBuilder sb = new StringBuilder("");

            while (true)
            {
                ConsoleKeyInfo cki = Console.ReadKey(true);
                if (cki.Key == ConsoleKey.Enter)
                {
                    Console.WriteLine();
                    break;
                }
                else if (cki.Key == ConsoleKey.Backspace)
                {
                    if (sb.Length > 0) sb.Remove(sb.Length - 1, 1);
                }
                else
                {
                    sb.Append(cki.KeyChar);
                }
            }

            return sb.ToString();
        }
        #endregion
    }
}
