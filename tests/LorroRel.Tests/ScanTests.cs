/*
 * Feeds codes to the Scan page as scanner broadcasts and checks how each kind fills the form. The
 * kinds are a %-separated vehicle code, a 13-digit ID, a Namibian code split by F7 and D7, a
 * |-separated record, and anything else, which is taken as an ID. A further kind is an
 * RSA-encrypted South African licence built from the test's own keys. Codes cut short for their
 * kind must leave the form as it was.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using LorroRel.Views;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Xamarin.Forms;
using Xunit;

namespace LorroRel.Tests
{
    public class ScanTests
    {
        /// <summary>
        /// F7 and D7 are the field separators of the Namibian test codes, each of which starts with
        /// NamibianHeader.
        /// </summary>
        const string F7 = "\u00F7", D7 = "\u00D7", NamibianHeader = "NAM-\u0048\u0001\u0000ABCDEF";

        [Fact]
        public void EachKindOfCodeFillsTheForm()
        {
            using var terminal = new Terminal();
            terminal.Go("Scan");
            // Reads an entry on the Scan page shown at call time.
            string Field(string name) => terminal.Find<Entry>(name).Text;

            terminal.Scan("%MVL1CC33%0155%4025I04L%1%40250041JDRB%CA123456%JHS%");
            Assert.Equal("CA123456", Field("txt_Licence"));

            terminal.Scan("8001015009087");
            Assert.Equal("8001015009087", Field("txt_ID"));
            // The expiry is filled too, but its value is not checked.
            Assert.NotEmpty(Field("txt_Expiry"));

            // The surname runs to the first F7. The initials run to the next, with the trailing <
            // dropped. Two D7-ended fields follow, then the ID, ending at the last F7.
            terminal.Scan(NamibianHeader + "SHIKONGO" + F7 + "MN<" + F7 + "X" + D7 + "Y" + D7 + "85010112345" + F7);
            Assert.Equal(new[] { "SHIKONGO", "MN", "85010112345" }, new[] { Field("txt_Surname"), Field("txt_Initials"), Field("txt_ID") });
            Assert.Equal("Namibian Citizen", terminal.Find<Label>("lbl_Country").Text);

            // An empty ID field, with two D7 in a row, gives the placeholder text instead.
            terminal.Scan(NamibianHeader + "SHIKONGO" + F7 + "MN<" + F7 + "X" + D7 + "Y" + D7 + D7);
            Assert.Equal("ID not available", Field("txt_ID"));

            // Surname first, initials second, and the ID as the fifth field.
            terminal.Scan("DOE|JK|RSA|M|8001015009087|");
            Assert.Equal(new[] { "DOE", "JK", "8001015009087" }, new[] { Field("txt_Surname"), Field("txt_Initials"), Field("txt_ID") });

            // A code of none of the shapes above goes into the ID as it is.
            terminal.Scan("VIS-042");
            Assert.Equal("VIS-042", Field("txt_ID"));
        }

        [Fact]
        public void ACodeTooShortForItsKindLeavesTheForm()
        {
            using var terminal = new Terminal();
            terminal.Go("Scan");
            foreach (var name in new[] { "txt_Surname", "txt_ID", "txt_Licence" })
                terminal.Find<Entry>(name).Text = "kept";

            // Each code stops before the field the test above read. The vehicle code ends after
            // four fields, the Namibian code before its ID, and the |-record has only four fields.
            terminal.Scan("%MVL1CC33%0155%4025I04L%");
            terminal.Scan(NamibianHeader + "SHIKONGO" + F7 + "MN");
            terminal.Scan("DOE|JK|RSA|8001015009087");

            Assert.All(new[] { "txt_Surname", "txt_ID", "txt_Licence" }, name => Assert.Equal("kept", terminal.Find<Entry>(name).Text));
        }

        // The issuer's private keys are nobody's: the test makes its own pair for each block size and encrypts a
        // made-up licence of a 6-byte header, five 128-byte blocks and one 74-byte block, as the licence's barcode holds
        [Fact]
        public void SouthAfricanLicenceDecodesIntoTheForm()
        {
            // One SecureRandom serves both key pairs.
            var random = new SecureRandom();
            AsymmetricCipherKeyPair Keys(int bits)
            {
                var generator = new RsaKeyPairGenerator();
                generator.Init(new KeyGenerationParameters(random, bits));
                return generator.GenerateKeyPair();
            }
            string Pem(AsymmetricKeyParameter key)
            {
                var text = new StringWriter();
                new PemWriter(text).WriteObject(key);
                return text.ToString();
            }
            byte[] Encrypt(AsymmetricCipherKeyPair keys, string block)
            {
                var key = (RsaKeyParameters)keys.Private;
                // Textbook RSA with the private exponent and no padding, so the public key the app
                // holds recovers the block as the big-endian number of its ASCII bytes.
                var value = new BigInteger(1, Encoding.ASCII.GetBytes(block)).ModPow(key.Exponent, key.Modulus).ToByteArrayUnsigned();
                // Left-pads with zero bytes to the block's length, 128 or 74, which equals the
                // modulus size: 1024/8 and 592/8.
                return new byte[block.Length - value.Length].Concat(value).ToArray();
            }
            var keys128 = Keys(1024);
            var keys74 = Keys(592);
            // The decoder's public keys are static fields, set here to the test pairs in PEM text.
            Class_LicDecode.longKey2 = Pem(keys128.Public);
            Class_LicDecode.V2_Lic_Key74 = Pem(keys74.Public);

            // Convert_Scan reads from the 10th char: the surname after the 4th '?', the initials after the 5th, the ID after the 12th
            var licence = ("0123456789????DOE?JK??????" + new string('x', 110) + "?8001015009087").PadRight(714, 'z');
            // 714 chars make five 128-char blocks, 640 in all, plus 74. Block i starts at char
            // i*128, and Math.Min cuts the last one to 714 - 640 = 74.
            var blocks = Enumerable.Range(0, 6).Select(i => licence.Substring(i * 128, Math.Min(128, 714 - i * 128))).ToArray();
            // The block with the ID must read unsigned: its first byte is made 0x80 or more
            for (int i = 0; Encrypt(keys128, blocks[1])[0] < 0x80; i++)
                blocks[1] = blocks[1][..100] + i.ToString().PadLeft(28, 'z');
            // The loop above rewrites only the last 28 chars of block 1, after the ID, which sits
            // at licence chars 137 to 149. The code is 6 + 5*128 + 74 = 720 bytes.
            var code = new byte[] { 0x01, 0xE1, 0x02, 0x45, 0x00, 0x00 }
                .Concat(blocks.SelectMany(block => Encrypt(block.Length == 128 ? keys128 : keys74, block))).ToArray();

            using var terminal = new Terminal();
            terminal.Go("Scan");
            // Latin-1 maps each byte to one char, so the broadcast string carries the encrypted
            // bytes one for one.
            terminal.Scan(Encoding.Latin1.GetString(code));

            Assert.Equal("DOE", terminal.Find<Entry>("txt_Surname").Text);
            Assert.Equal("JK", terminal.Find<Entry>("txt_Initials").Text);
            Assert.Equal("8001015009087", terminal.Find<Entry>("txt_ID").Text);
            Assert.Equal("South African Citizen", terminal.Find<Label>("lbl_Country").Text);
        }
    }
}
