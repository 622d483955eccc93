/*
 * Encrypts and decrypts strings with DES using a key string fixed at construction. The constructor
 * pads or trims the key to eight characters. encrypt turns UTF-8 text into Base64 ciphertext, and
 * decrypt reverses that with the same constant IV, so text only round-trips under the same key
 * string.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using ServiceStack;
using ServiceStack.Text;

namespace SendToDigipoort.Classes
{
    public class Authentication
    {
        /// <summary>
        /// Dividing by eight gives the eight-character key length that DES requires.
        /// </summary>
        public static readonly int KeyBitSize = 64;

        public string _strKey { get; set; }
        public Authentication(string strKey)
        {
            // Example: "abc" becomes "abc00000", and "abcdefghij" becomes "abcdefgh".
            _strKey = padToSize(strKey, KeyBitSize / 8);
        }
        public string encrypt(string strTextToEncrypt)
        {
            byte[] plainbytes = System.Text.Encoding.UTF8.GetBytes(strTextToEncrypt);
            // Must equal the IV in decrypt, or the first decrypted block comes out garbled.
            byte[] IVBytes = new byte[] { 0x21, 0x43, 0x56, 0x87, 0x10, 0xFD, 0xEA, 0x1C };

            try
            {
                // A character outside ASCII takes more than one UTF-8 byte, so such a key yields
                // more than eight bytes and key creation throws.
                byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(_strKey);
                DESCryptoServiceProvider cryptography = new DESCryptoServiceProvider();
                MemoryStream memStream = new MemoryStream();
                CryptoStream encStream = new CryptoStream(memStream, cryptography.CreateEncryptor(keyBytes, IVBytes),
                      CryptoStreamMode.Write);
                encStream.Write(plainbytes, 0, plainbytes.Length);
                // Pads and writes the last block; without it the tail of the ciphertext never
                // reaches memStream.
                encStream.FlushFinalBlock();
                return Convert.ToBase64String(memStream.ToArray());
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        public string decrypt(string strEncryptedText)
        {
            byte[] IVBytes = new byte[] { 0x21, 0x43, 0x56, 0x87, 0x10, 0xFD, 0xEA, 0x1C };
            try
            {
                byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(_strKey);
                DESCryptoServiceProvider cryptography = new DESCryptoServiceProvider();
                // Turns spaces back into '+', since URL form decoding changes '+' in Base64 text
                // into spaces.
                byte[] EncryptedData = Convert.FromBase64String(strEncryptedText.Replace(' ', '+'));
                MemoryStream plainTextStream = new MemoryStream();
                CryptoStream decStream = new CryptoStream(plainTextStream, cryptography.CreateDecryptor(keyBytes, IVBytes),
                      CryptoStreamMode.Write);
                decStream.Write(EncryptedData, 0, EncryptedData.Length);
                decStream.FlushFinalBlock();

                return System.Text.Encoding.UTF8.GetString(plainTextStream.ToArray());
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        private string padToSize(string strInput, int intSize)
        {
            string strReturn = strInput;
            if (strInput.Length > intSize)
            {
                strReturn = strInput.Truncate(intSize);
            }
            if (strInput.Length < intSize)
            {
                // Appends one '0' per missing character up to intSize.
                for (int i = 0; i < intSize - strInput.Length; i++)
                {
                    strReturn = strReturn + "0";
                }
            }
            return strReturn;
        }

    }
}
