/*
 * Console demo of CrUtils and HdwIDUtils. It encrypts the first argument with Rijndael, 3DES and
 * RSA, printing each cipher and its decryption. It signs the text with DSA and checks the
 * signature against the text and against a changed copy. Last it prints the two hardware ids.
 * Without an argument it prints usage and exits with 1.
 */
using System;
using System.Security.Cryptography;
using Com.Rise.Cryptography;

namespace ComRiseCryptographyExample
{
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: dotnet run --project 002_ComRiseCryptography/example -- \"some text\"");
                return 1;
            }
            string text = args[0];

            byte[] rijndael = CrUtils.EncryptRijndael(text, "pass phrase", CrUtils.HASH_ALG_MD5);
            Console.WriteLine("Rijndael (MD5): {0}", CrUtils.BytesToHexStr(rijndael));
            Console.WriteLine("  decrypted:    {0}", CrUtils.DecryptRijndael(rijndael, "pass phrase", CrUtils.HASH_ALG_MD5));

            // A 16-character key and an 8-character IV; the tests use the same lengths.
            string tdes = CrUtils.Encrypt3DESToBase64(text, "0123456789abcdef", "init-vec");
            Console.WriteLine("3DES (Base64):  {0}", tdes);
            Console.WriteLine("  decrypted:    {0}", CrUtils.Decrypt3DESFromBase64(tdes, "0123456789abcdef", "init-vec"));

            // A new key pair each run: the public-only XML (false) encrypts and the private XML
            // (true) decrypts, so the printed cipher differs between runs.
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            string rsaHex = CrUtils.EncryptRSAToHex(text, rsa.ToXmlString(false));
            Console.WriteLine("RSA (hex):      {0}", rsaHex);
            Console.WriteLine("  decrypted:    {0}", CrUtils.DecryptRSAFromHex(rsaHex, rsa.ToXmlString(true)));

            DSACryptoServiceProvider dsa = new DSACryptoServiceProvider();
            string signature = CrUtils.SignHashDSAToHex(text, dsa.ToXmlString(true));
            // Puts 'x' first, or 'y' if the text already starts with 'x', so the second check
            // always runs on different text.
            string changed = (text[0] == 'x' ? 'y' : 'x') + text.Substring(1);
            Console.WriteLine("DSA signature:  {0}", signature);
            Console.WriteLine("  verifies \"{0}\": {1}", text, CrUtils.VerifyHashDSAFromHex(text, signature, dsa.ToXmlString(false)));
            Console.WriteLine("  verifies \"{0}\": {1}", changed, CrUtils.VerifyHashDSAFromHex(changed, signature, dsa.ToXmlString(false)));

            Console.WriteLine("GetHDDVolID(\"C\"): {0}", HdwIDUtils.GetHDDVolID("C"));
            Console.WriteLine("GetCompName():    {0}", HdwIDUtils.GetCompName());
            return 0;
        }
    }
}
