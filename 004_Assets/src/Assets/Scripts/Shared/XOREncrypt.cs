/*
 * Converts strings to and from Base64 after XOR-ing their UTF-8 bytes with a repeating codeword;
 * applying the same codeword twice restores the input.
 */
using System;
using System.Text;

namespace DalleNia.Shared
{
    public class XOREncrypt
    {
        /// <summary>
        /// Changes the passed array in place; the codeword "ab" over three bytes uses a, b, a. A
        /// null or empty codeword leaves the bytes unchanged.
        /// </summary>
        static private byte[] XORencrypt(byte[] s, string codeword)
        {
            if (!String.IsNullOrEmpty(codeword))
            {
                int strL = s.Length;
                int cwL = codeword.Length;
                int cuL = 0;
                for (int i = 0; i < strL; i++)
                {
                    // A codeword character above 255 overflows Convert.ToByte and throws, and the
                    // public methods catch this.
                    s[i] = Convert.ToByte(s[i] ^ codeword[cuL]);
                    cuL++;
                    if (cuL >= cwL)
                        cuL = 0;
                }
            }
            return s;
        }

        static public string encryptString(string data, string codeword)
        {
            try
            {
                return Convert.ToBase64String(XORencrypt(Encoding.UTF8.GetBytes(data), codeword));
            }
            catch (Exception)
            {
            }
            return data;
        }

        static public string decryptString(string data, string codeword)
        {
            try
            {
                return Encoding.UTF8.GetString(XORencrypt(Convert.FromBase64String(data), codeword));
            }
            catch (Exception)
            {
            }
            // On any failure, such as invalid Base64, the input string is returned unchanged.
            return data;
        }

        public XOREncrypt()
        {
        }
    }
}
