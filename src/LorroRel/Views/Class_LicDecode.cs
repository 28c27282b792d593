/*
 * Recovers readable text from a hex-encoded license blob by raw RSA: it cuts the bytes into
 * fixed-offset blocks, raises each block to a PEM public key's exponent modulo its modulus, and
 * joins the results as ASCII. MainDecoding reads the static bigPositive flag, so that flag must be
 * set before the call. It leaves its output in BL1 and data_returned. CheckOccurrences finds where
 * a pattern occurs in a string and stores selected match positions in the static pos_ fields. Both
 * methods keep results in shared static state, so each call overwrites the previous one.
 */
using Org.BouncyCastle.Crypto.Parameters;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace LorroRel.Views
{
    class Class_LicDecode
    {
        /// <summary>
        /// Holds the match positions from CheckOccurrences as strings; each call rebuilds it, then
        /// sets the used entries back to null.
        /// </summary>
        public static string[] tripList = new string[0];
        public static string data_returned; //Returned data from the Main Decoding functions
        public static int pos_Surname; //Stored as an Integer
        public static int pos_init; //Stored as an Integer
        public static int pos_end; //Stored as an Integer
        public static int pos_id; //Stored as an Integer
        /// <summary>
        /// Must be set before MainDecoding, which uses it to choose how the first 128-byte block is
        /// copied.
        /// </summary>
        public static bool bigPositive; //Store True or False to know how to read the next section
        /// <summary>
        /// Overwritten by every MainDecoding call with the first decoded block, including any
        /// leading '\0' padding characters.
        /// </summary>
        public static string BL1; //Stores the first 128byte block as assigned to the measured license value of that block
        /// <summary>
        /// The PEM body of this key is identical to V2_Lic_Key128.
        /// </summary>
        public static string longKey = "-----BEGIN RSA PUBLIC KEY-----\r\n" +
                                "MIGWAoGBAMqfGO9sPz+kxaRh/qVKsZQGul7NdG1gonSS3KPXTjtcHTFfexA4MkGA\r\n" +
                                "mwKeu9XeTRFgMMxX99WmyaFvNzuxSlCFI/foCkx0TZCFZjpKFHLXryxWrkG1Bl9+\r\n" +
                                "+gKTvTJ4rWk1RvnxYhm3n/Rxo2NoJM/822Oo7YBZ5rmk8NuJU4HLAhAYcJLaZFTO\r\n" +
                                "sYU+aRX4RmoF\r\n" +
                                "-----END RSA PUBLIC KEY-----";
        public static string longKey2 = "-----BEGIN PUBLIC KEY-----\r\n" +
                                "MIGsMA0GCSqGSIb3DQEBAQUAA4GaADCBlgKBgQDKnxjvbD8/pMWkYf6lSrGUBrpe\r\n" +
                                "zXRtYKJ0ktyj1047XB0xX3sQODJBgJsCnrvV3k0RYDDMV/fVpsmhbzc7sUpQhSP3\r\n" +
                                "6ApMdE2QhWY6ShRy168sVq5BtQZffvoCk70yeK1pNUb58WIZt5/0caNjaCTP/Ntj\r\n" +
                                "qO2AWea5pPDbiVOBywIQGHCS2mRUzrGFPmkV+EZqBQ==\r\n" +
                                "-----END PUBLIC KEY-----";

        public static string V1_Lic_Key128 = "-----BEGIN RSA PUBLIC KEY-----\r\n" +
                                    "MIGXAoGBAP7S4cJ+M2MxbncxenpSxUmBOVGGvkl0dgxyUY1j4FRKSNCIszLFsMNw\r\n" +
                                    "x2XWXZg8H53gpCsxDMwHrncL0rYdak3M6sdXaJvcv2CEePrzEvYIfMSWw3Ys9cRl\r\n" +
                                    "HK7No0mfrn7bfrQOPhjrMEFw6R7VsVaqzm9DLW7KbMNYUd6MZ49nAhEAu3l//ex/\r\n" +
                                    "nkLJ1vebE3BZ2w==\r\n" +
                                    "-----END RSA PUBLIC KEY-----";

        public static string V1_Lic_Key74 = "-----BEGIN RSA PUBLIC KEY-----\r\n" +
                                    "MGACSwD/POxrX0Djw2YUUbn8+u866wbcIynA5vTczJJ5cmcWzhW74F7tLFcRvPj1\r\n" +
                                    "tsj3J221xDv6owQNwBqxS5xNFvccDOXqlT8MdUxrFwIRANsFuoItmswz+rfY9Cf5\r\n" +
                                    "zmU=\r\n" +
                                    "-----END RSA PUBLIC KEY-----";

        public static string V2_Lic_Key128 = "-----BEGIN RSA PUBLIC KEY-----\r\n" +
                                    "MIGWAoGBAMqfGO9sPz+kxaRh/qVKsZQGul7NdG1gonSS3KPXTjtcHTFfexA4MkGA\r\n" +
                                    "mwKeu9XeTRFgMMxX99WmyaFvNzuxSlCFI/foCkx0TZCFZjpKFHLXryxWrkG1Bl9+\r\n" +
                                    "+gKTvTJ4rWk1RvnxYhm3n/Rxo2NoJM/822Oo7YBZ5rmk8NuJU4HLAhAYcJLaZFTO\r\n" +
                                    "sYU+aRX4RmoF\r\n" +
                                    "-----END RSA PUBLIC KEY-----";

        public static string V2_Lic_Key74 = "-----BEGIN RSA PUBLIC KEY-----\r\n" +
                                    "MF8CSwC0BKDfEdHKz/GhoEjU1XP5U6YsWD10klknVhpteh4rFAQlJq9wtVBUc5Dq\r\n" +
                                    "bsdI0w/bga20kODDahmGtASy9fae9dobZj5ZUJEw5wIQMJz+2XGf4qXiDJu0R2U4\r\n" +
                                    "Kw==\r\n" +
                                    "-----END RSA PUBLIC KEY-----";

        /// <summary>
        /// Reads each pair of hex digits as one byte, so "0aff" gives {0x0A, 0xFF}; an odd-length
        /// string makes the last Substring throw.
        /// </summary>
        private static byte[] HexToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Turns each pair of hex digits into one char code, so "4142" gives "AB"; an odd length
        /// throws.
        /// </summary>
        public static string HEX2ASCII(string hex)
        {
            string res = String.Empty;
            for (int a = 0; a < hex.Length; a += 2)
            {
                Char c = (Char)Convert.ToInt32(hex.Substring(a, 2), 16);
                res += c.ToString();
            }
            return res;
        }

        /// <summary>
        /// Left-pads the unsigned big-endian bytes with zeros up to length, so raw {0x01,0x02} with
        /// length 4 gives {0,0,1,2}. A value longer than length makes BlockCopy throw.
        /// </summary>
        private static byte[] GetPaddedValue(Org.BouncyCastle.Math.BigInteger value, int length)
        {
            var raw = value.ToByteArrayUnsigned();
            var padded = new byte[length];
            Buffer.BlockCopy(raw, 0, padded, length - raw.Length, raw.Length);
            return padded;
        }

        /// <summary>
        /// Reads rgb as an unsigned big-endian number and computes rgb^e mod n. No padding is
        /// removed, so the result is the whole block, zero-padded to size.
        /// </summary>
        private static byte[] EncryptValue(byte[] rgb, Org.BouncyCastle.Math.BigInteger e, Org.BouncyCastle.Math.BigInteger n, int size)
        {
            var block = new Org.BouncyCastle.Math.BigInteger(1, rgb);
            var encrypted = block.ModPow(e, n);
            return GetPaddedValue(encrypted, size);
        }

        /// <summary>
        /// Works the same way as HexToByteArray.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Writes each UTF-8 byte as two lowercase hex digits, so "A" gives "41"; a '\0' character
        /// gives "00".
        /// </summary>
        public static string ASCIITOHex(string ascii)
        {
            var sb = new StringBuilder();

            foreach (byte b in Encoding.UTF8.GetBytes(ascii))
            {
                sb.Append(String.Format("{0:x2}", b));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Expects at least 720 bytes (1440 hex characters): a 6-byte lead, five 128-byte blocks at
        /// offsets 6, 134, 262, 390 and 518, then a 74-byte tail at 646. A shorter input makes
        /// BlockCopy throw.
        /// </summary>
        public static string MainDecoding(string hexdata)
        {
            // The key is parsed again on every call. Its exponent and modulus serve the first five
            // blocks.
            var rsa = (RsaKeyParameters)new Org.BouncyCastle.OpenSsl.PemReader(new StringReader(longKey2)).ReadObject();
            var dl = StringToByteArray(hexdata);

            if (bigPositive == true)
            {
                //Big Positive therefore ignore first byte in block
                // Decode the First block read
                byte[] pb = new byte[128];
                Buffer.BlockCopy(dl, 6, pb, 0, 128);
                var clearpb = EncryptValue(pb, rsa.Exponent, rsa.Modulus, 128); //1st block is RSA
                BL1 = Encoding.ASCII.GetString(clearpb); //first block is plain text
                // Clear the data
                Array.Clear(pb, 0, 128);
            }
            else if (bigPositive == false)
            {
                //Not a Big Positive therefore include first byte in block
                // Decode the First block read
                byte[] pb = new byte[129];
                // Here the same 128 bytes land at index 1, after a zero byte at index 0.
                Buffer.BlockCopy(dl, 6, pb, 1, 128);
                var clearpb = EncryptValue(pb, rsa.Exponent, rsa.Modulus, 128); //1st block is RSA
                BL1 = Encoding.ASCII.GetString(clearpb); //first block is plain text
                // Clear the data
                Array.Clear(pb, 0, 129);
            }

            byte[] rb1 = new byte[128];
            byte[] rb2 = new byte[128];
            byte[] rb3 = new byte[128];
            byte[] rb4 = new byte[128];
            Buffer.BlockCopy(dl, 134, rb1, 0, 128);
            Buffer.BlockCopy(dl, 262, rb2, 0, 128);
            Buffer.BlockCopy(dl, 390, rb3, 0, 128);
            Buffer.BlockCopy(dl, 518, rb4, 0, 128);
            var cleartext1 = EncryptValue(rb1, rsa.Exponent, rsa.Modulus, 128);
            var cleartext2 = EncryptValue(rb2, rsa.Exponent, rsa.Modulus, 128);
            var cleartext3 = EncryptValue(rb3, rsa.Exponent, rsa.Modulus, 128);
            var cleartext4 = EncryptValue(rb4, rsa.Exponent, rsa.Modulus, 128);

            // Encoding.ASCII turns bytes above 0x7F into '?', and padding zeros become '\0'
            // characters.
            var BL2 = Encoding.ASCII.GetString(cleartext1);
            var BL3 = Encoding.ASCII.GetString(cleartext2);
            var BL4 = Encoding.ASCII.GetString(cleartext3);
            var BL5 = Encoding.ASCII.GetString(cleartext4);

            // The 74-byte tail is raised with a separate key and padded to 74 bytes rather than
            // 128.
            var rsa2 = (RsaKeyParameters)new Org.BouncyCastle.OpenSsl.PemReader(new StringReader(V2_Lic_Key74)).ReadObject();
            byte[] rb5 = new byte[74];
            Buffer.BlockCopy(dl, 646, rb5, 0, 74);
            var cleartext5 = EncryptValue(rb5, rsa2.Exponent, rsa2.Modulus, 74);
            var BL6 = Encoding.ASCII.GetString(cleartext5);

            // BL1 through BL6 are joined in block order and hex-encoded. Because each character is
            // one byte, the result is 2 × (5 × 128 + 74) = 1428 hex digits.
            data_returned = ASCIITOHex(BL1 + BL2 + BL3 + BL4 + BL5 + BL6); //Return all the data as sent down

            return data_returned;
        }
        /// <summary>
        /// Unlike HEX2ASCII, this rejects an odd-length input before parsing and decodes the bytes
        /// as ASCII, so a byte above 0x7F becomes '?'.
        /// </summary>
        private static string GetStringFromAsciiHex(string input)
        {
            if ((input.Length % 2) != 0)
            {
                throw new ArgumentException("input");
            }
            var output = new byte[input.Length / 2];
            for (int i = 0; i < input.Length; i += 2)
            {
                string hex = input.Substring(i, 2);
                output[i / 2] = Convert.ToByte(hex, 16);
            }

            return Encoding.ASCII.GetString(output);
        }

        /// <summary>
        /// Counts non-overlapping matches: after a hit the search resumes past it, so "aaaa" with
        /// "aa" gives positions 0 and 2 and returns 2. The pattern must be non-empty, or pos never
        /// advances.
        /// </summary>
        public static int CheckOccurrences(string str1, string pattern)
        {
            int count = 0;   // number of occurrences
            int pos = 0;

            List<string> strList = new List<string>(tripList.ToList());
            strList.Clear();
            while ((pos = str1.IndexOf(pattern, pos)) != -1)
            {
                var positionValue = pos.ToString();
                strList.Add(positionValue);
                // tripList is rebuilt after every match, so after the loop it holds all the match
                // positions in order.
                tripList = strList.ToArray();
                pos += pattern.Length;
                count++;
            }

            pos_Surname = Convert.ToInt32(tripList[4]);
            pos_init = Convert.ToInt32(tripList[5]);
            pos_end = Convert.ToInt32(tripList[6]);
            pos_id = Convert.ToInt32(tripList[12]);
            // Sets the first count entries to null once their values have been copied into the int
            // fields.
            Array.Clear(tripList, 0, count);
            return count;
        }
    }
}
