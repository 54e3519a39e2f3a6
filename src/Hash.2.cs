using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security;
using System.Text;

namespace LocalOutlookSync
{
    public class Hash
    {
        public static String Ripemd160Hash(String INHALT, String SALT)
        {
            RIPEMD160 hashe = RIPEMD160.Create();
            hashe.ComputeHash(System.Text.Encoding.UTF8.GetBytes(SALT + INHALT));
            StringBuilder Sb = new StringBuilder();

            for (int i = 0; i <= hashe.Hash.Length - 1; i++)
            {
                Sb.Append(hashe.Hash[i].ToString("x2"));
            }
            return Sb.ToString();
        }

        public static string ReadPassword()
        {
            var password = new Stack<char>();
            ConsoleKeyInfo keyInfo;

            while ((keyInfo = Console.ReadKey(intercept: true)).Key != ConsoleKey.Enter)
            {
                if (keyInfo.Key == ConsoleKey.Backspace)
                {
                    if (password.Count > 0)
                    {
                        password.Pop();
                        Console.Write("\b \b"); // Entfernt das letzte Zeichen auf der Konsole
                    }
                }
                else
                {
                    password.Push(keyInfo.KeyChar);
                    Console.Write("*");
                }
            }

            Console.WriteLine(); // Neue Zeile nach Enter
            return new string(password.Reverse().ToArray());
        }
    }

}
