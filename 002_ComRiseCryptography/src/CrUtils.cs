/*
 * Provides static helpers for three jobs: symmetric encryption (Rijndael with a key derived from a
 * passphrase, and Triple DES with key text supplied by the caller), RSA encryption and decryption,
 * and DSA signing and verification. The string overloads encode their text as UTF-8 and forward to
 * the byte-array overloads. The hex variants route their results through BytesToHexStr and
 * HexStrToBytes, so those two converters must stay exact inverses. The Rijndael pair reads the
 * static fields at call time, so changing them between an encryption and its decryption leaves
 * earlier ciphertext unreadable.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace Com.Rise.Cryptography
{
	/// <summary>
	/// CrUtils 的摘要说明。
	/// Summary description for CrUtils.
	/// </summary>
	public class CrUtils
	{
		/// <summary>
		/// 迭代算法的重复代数限定（1以上，推荐2）
		/// Rijndael Crypt Input Password Iterations
		/// </summary>
		public static int RijndaelPasswordIterations = 2;

		/// <summary>
		/// 初始化向量的内容，虽然可随意，但不可为空
		/// Rijndael Crypt Init Vector
		/// </summary>
		public static string RijndaelInitVector = "@1B2c3A4e5F6e7H8";
		/// <summary>
		/// 加密密钥的大小，范围是128 192 256
		/// </summary>
		public static int RijndaelKeySize = 256;
		/// <summary>
		/// Hash algorithm names that callers can pass as the HashAlgorithm argument of the Rijndael
		/// methods; the DSA formatter and deformatter below are set to the SHA1 name.
		/// </summary>
		public const string HASH_ALG_MD5 = "MD5";
		public const string HASH_ALG_SHA1 = "SHA1";

		/// <summary>
		/// Every member is static, so an instance holds no state.
		/// </summary>
		public CrUtils()
		{

		}

		// Rijndael加密

		#region Rijndael Crypt Code
		/// <summary>
		/// 进行Rijndael加密
		/// </summary>
		/// <param name="SourceText">待加密内容</param>
		/// <param name="PassPhrase">加密密码</param>
		/// <param name="HashAlgorithm">产生密码的算法</param>
		public static byte[] EncryptRijndael(string SourceText, string PassPhrase, string HashAlgorithm)
		{
			// The passphrase doubles as the salt, so the key depends only on the passphrase, the
			// hash name, the iteration count and the key size. Identical inputs always yield the
			// identical key, which is what lets DecryptRijndael rebuild it.
			string SaltValue = PassPhrase;
			// Rijndael uses a 128-bit block by default, so this ASCII encoding of the IV string
			// must come to exactly 16 bytes for CBC mode.
			byte[] InitVectorBytes = Encoding.ASCII.GetBytes(RijndaelInitVector);
			byte[] saltValueBytes  = Encoding.ASCII.GetBytes(SaltValue);
			byte[] PlainText = Encoding.UTF8.GetBytes(SourceText);
			PasswordDeriveBytes pdb = new PasswordDeriveBytes(PassPhrase, saltValueBytes, HashAlgorithm, RijndaelPasswordIterations);

			// The key size is converted from bits to bytes: 256 gives 32 bytes, 192 gives 24 and
			// 128 gives 16. Any other value produces a key length that Rijndael rejects.
			byte[] KeyBytes = pdb.GetBytes(RijndaelKeySize/8);

			RijndaelManaged rm = new RijndaelManaged();
			// With the default PKCS7 padding, CBC output is rounded up to a whole block: 5
			// plaintext bytes give 16 ciphertext bytes, and 16 plaintext bytes give 32.
			rm.Mode = CipherMode.CBC;
			ICryptoTransform icr = rm.CreateEncryptor(KeyBytes, InitVectorBytes);
			MemoryStream ms = new MemoryStream();

			CryptoStream cs = new CryptoStream(ms, icr, CryptoStreamMode.Write);
			cs.Write(PlainText,0,PlainText.Length);
			// Flushing emits the padded final block; without this call the last block would be
			// missing from the memory stream.
			cs.FlushFinalBlock();


			byte[] CryptText = ms.ToArray();
			ms.Close();
			cs.Close();

			return CryptText;

		}

		/// <summary>
		/// 进行Rijndael解密，只支持UTF-8格式的文本
		/// </summary>
		/// <param name="EncryptedContent">密文</param>
		/// <param name="PassPhrase">解密密码</param>
		/// <param name="HashAlgorithm">生成密码所使用的散列算法</param>
		public static string DecryptRijndael(byte[] EncryptedContent, string PassPhrase, string HashAlgorithm)
		{
			// Each derivation step must match EncryptRijndael exactly. A wrong passphrase or hash
			// name gives a different key, and the padding check then normally fails with a
			// CryptographicException while reading.
			string SaltValue = PassPhrase;
			byte[] InitVectorBytes = Encoding.ASCII.GetBytes(RijndaelInitVector);
			byte[] saltValueBytes  = Encoding.ASCII.GetBytes(SaltValue);
			byte[] CryptText = EncryptedContent;
			PasswordDeriveBytes pdb = new PasswordDeriveBytes(PassPhrase, saltValueBytes, HashAlgorithm, RijndaelPasswordIterations);

			byte[] KeyBytes = pdb.GetBytes(RijndaelKeySize/8);

			RijndaelManaged rm = new RijndaelManaged();
			rm.Mode = CipherMode.CBC;
			ICryptoTransform icr = rm.CreateDecryptor(KeyBytes, InitVectorBytes);
			MemoryStream ms = new MemoryStream(CryptText);

			CryptoStream cs = new CryptoStream(ms, icr, CryptoStreamMode.Read);
			// The buffer is sized to the ciphertext, which always fits the plaintext because
			// padding only ever adds bytes. For example, a 32-byte ciphertext of a 16-byte text
			// yields count 16.
			byte[] PlainText = new Byte[CryptText.Length];

			// Read may return fewer bytes than asked for, so it is called until the stream ends.
			int count = 0, read;
			while ((read = cs.Read(PlainText, count, PlainText.Length - count)) > 0)
				count += read;
			ms.Close();
			cs.Close();

			// Only the first count bytes are decoded, so the unused zero tail of the buffer never
			// reaches the string.
			string SourceText = Encoding.UTF8.GetString(PlainText, 0, count);

			return SourceText;
		}
		#endregion //Rijndael Crypt

		#region 3DES Crypt
		/// <summary>
		/// 进行3DES加密内容并返回Base64的内容
		/// </summary>
		/// <param name="SourceContent">要进行加密的内容</param>
		/// <param name="Key3DES">3DES加密__密钥,16/24byte</param>
		/// <param name="IV3DES">3DES加密__初始向量,8byte</param>
		/// <returns>返回3DES加密后密文的Base64编码</returns>
		public static string Encrypt3DESToBase64(string SourceContent, string Key3DES, string IV3DES)
		{
			UTF8Encoding utf8Encoding = new UTF8Encoding();
			// Text is converted to UTF-8, encrypted, then Base64-encoded; Decrypt3DESFromBase64
			// reverses these steps in the opposite order.
			return Convert.ToBase64String( Encrypt3DES( utf8Encoding.GetBytes( SourceContent ), Key3DES, IV3DES ) );
		}

		/// <summary>
		/// 进行3DES加密，返回加密后的字节数组
		/// </summary>
		/// <param name="SourceContent">要进行加密的内容</param>
		/// <param name="Key3DES">3DES加密__密钥,16/24byte</param>
		/// <param name="IV3DES">3DES加密__初始向量,8byte</param>
		/// <returns>返回加密后的字节数组</returns>
		public static byte[] Encrypt3DES(byte[] SourceContent, string Key3DES, string IV3DES)
		{
			UTF8Encoding utf8 = new UTF8Encoding();
			// The key is the UTF-8 bytes of the key text, so the text must encode to 16 or 24
			// bytes. For example, 24 ASCII characters become 24 bytes and a 192-bit key. A
			// multibyte character counts as more than one byte.
			byte[] tdesKey = utf8.GetBytes(Key3DES);
			// The IV text must encode to 8 bytes, the Triple DES block size.
			byte[] tdesInit = utf8.GetBytes(IV3DES);
			MemoryStream ms = new MemoryStream();
			TripleDESCryptoServiceProvider cryptProvider = new TripleDESCryptoServiceProvider();
			// Shifting left by 3 multiplies by 8, turning the byte count into bits: 16 bytes
			// becomes 128.
			cryptProvider.KeySize = tdesKey.Length << 3;

			CryptoStream crs = new CryptoStream(ms, cryptProvider.CreateEncryptor(tdesKey, tdesInit), CryptoStreamMode.Write);
			crs.Write(SourceContent, 0, SourceContent.Length);
			// Closing the CryptoStream writes the padded final block and also closes ms.
			// MemoryStream.ToArray still works after Close, which is why the return below can
			// follow it.
			crs.Close();
			ms.Close();

			return ms.ToArray();
		}

		/// <summary>
		/// 进行3DES解密
		/// </summary>
		/// <param name="EncryptedContent">加密后的密文进行Base64编码的字符串</param>
		/// <param name="Key3DES">3DES加密__密钥,16/24byte</param>
		/// <param name="IV3DES">3DES加密__初始向量,8byte</param>
		/// <returns>返回3DES解密的明文内容</returns>
		public static string Decrypt3DESFromBase64(string EncryptedContent, string Key3DES, string IV3DES)
		{
			UTF8Encoding utf8 = new UTF8Encoding();
			return utf8.GetString( Decrypt3DES( Convert.FromBase64String( EncryptedContent ), Key3DES, IV3DES ) );
		}
		/// <summary>
		/// 进行3DES解密，返回解密后的字节数组。如果要按UTF8格式转换成字符串请使用上面的
		/// </summary>
		/// <param name="EncryptedContent">加密后的密文内容</param>
		/// <param name="Key3DES">3DES加密__密钥,16/24byte</param>
		/// <param name="IV3DES">3DES加密__初始向量,8byte</param>
		/// <returns>返回3DES解密的内容</returns>
		public static byte[] Decrypt3DES(byte[] EncryptedContent, string Key3DES, string IV3DES)
		{
			UTF8Encoding utf8 = new UTF8Encoding();
			byte[] tdesKey = utf8.GetBytes(Key3DES);
			byte[] tdesInit = utf8.GetBytes(IV3DES);
			MemoryStream ms = new MemoryStream();
			TripleDESCryptoServiceProvider cryptProvider = new TripleDESCryptoServiceProvider();
			cryptProvider.KeySize = tdesKey.Length << 3;

			// Decryption also runs in Write mode: the ciphertext is pushed through the decryptor
			// into the empty stream, and the padding is stripped when the stream is closed.
			CryptoStream crs = new CryptoStream(ms, cryptProvider.CreateDecryptor(tdesKey, tdesInit), CryptoStreamMode.Write);
			crs.Write(EncryptedContent, 0, EncryptedContent.Length);
			crs.Close();
			ms.Close();

			return ms.ToArray();
		}
		#endregion //3DES Crypt

		#region RSA Crypt
		/// <summary>
		/// 用RSA算法加密数据
		/// </summary>
		/// <param name="DataToEncrypt">要加密的数据</param>
		/// <param name="RSAKeyInfo">加密者的RSA密钥对信息(含公钥)</param>
		/// <param name="DoOAEPPadding">OAEP Padding方式:方式2（更安全）</param>
		/// <returns>返回RSA加密后的内容</returns>
		public static byte[] EncryptRSA(byte[] DataToEncrypt, RSAParameters RSAKeyInfo, bool DoOAEPPadding)
		{
			RSACryptoServiceProvider rsaCSP = new RSACryptoServiceProvider();
			rsaCSP.ImportParameters(RSAKeyInfo);
			// The input limit depends on the modulus and the padding. With a 1024-bit key, PKCS#1
			// v1.5 allows 117 bytes and OAEP allows 86.
			return rsaCSP.Encrypt(DataToEncrypt, DoOAEPPadding);
		}

		/// <summary>
		/// 用RSA算法加密数据
		/// </summary>
		/// <param name="SourceContent">要加密的UTF-8字符串</param>
		/// <param name="RSAPublicKeyInfoXML">RSA公钥XML字符串</param>
		/// <returns>返回RSA加密后的密文的2位16进制字符串Hex-View</returns>
		public static string EncryptRSAToHex(string SourceContent, string RSAPublicKeyInfoXML)
		{
			UTF8Encoding utf8Encoding = new UTF8Encoding();
			return CrUtils.EncryptRSAToHex( utf8Encoding.GetBytes(SourceContent), RSAPublicKeyInfoXML );
		}
		/// <summary>
		/// 用RSA算法加密数据
		/// </summary>
		/// <param name="SourceContent">要加密的字节流</param>
		/// <param name="RSAPublicKeyInfoXML">RSA公钥XML</param>
		/// <returns>将二进制RSA加密后的密文转换成2位16进制字符串</returns>
		public static string EncryptRSAToHex(byte[] SourceContent, string RSAPublicKeyInfoXML)
		{
			RSACryptoServiceProvider rsaCSP = new RSACryptoServiceProvider();
			// Only the public part of the key is needed to encrypt.
			rsaCSP.FromXmlString(RSAPublicKeyInfoXML);
			// False selects PKCS#1 v1.5 padding. The ciphertext is as long as the modulus, so a
			// 128-byte modulus gives 256 hex characters. Only a decrypt that also passes false can
			// read the result, as DecryptRSAFromHexToBytes does.
			return CrUtils.BytesToHexStr( rsaCSP.Encrypt(SourceContent, false) );
		}

		/// <summary>
		/// 用RSA算法解密数据
		/// </summary>
		/// <param name="DataToDecrypt">要解密的数据</param>
		/// <param name="RSAKeyInfo">解密者的RSA密钥对信息(含私钥/公钥)</param>
		/// <param name="DoOAEPPadding">OAEP Padding方式:方式2（更安全）</param>
		/// <returns>返回RSA解密后的内容（字节流）</returns>
		public static byte[] DecryptRSA(byte[] DataToDecrypt, RSAParameters RSAKeyInfo, bool DoOAEPPadding)
		{
			RSACryptoServiceProvider rsaCSP = new RSACryptoServiceProvider();
			rsaCSP.ImportParameters(RSAKeyInfo);
			// RSAKeyInfo must include the private parameters, and DoOAEPPadding must match the
			// value used to encrypt.
			return rsaCSP.Decrypt(DataToDecrypt, DoOAEPPadding);
		}
		/// <summary>
		/// 用RSA算法解密数据
		/// </summary>
		/// <param name="EncryptedHexContent">要解密的2位16进制字符串数据</param>
		/// <param name="RSAPrivatePublicKeyInfoXML">一个包含私钥决定性信息的RSA密钥对XML字符串</param>
		/// <returns>返回RSA解密后确定的UTF-8字符串</returns>
		public static string DecryptRSAFromHex(string EncryptedHexContent, string RSAPrivatePublicKeyInfoXML)
		{
			UTF8Encoding utf8Encoding = new UTF8Encoding();
			return utf8Encoding.GetString( DecryptRSAFromHexToBytes( EncryptedHexContent, RSAPrivatePublicKeyInfoXML ) );
		}
		/// <summary>
		/// 用RSA算法解密数据
		/// </summary>
		/// <param name="EncryptedHexContent">要解密的2位16进制字符串数据</param>
		/// <param name="RSAPrivatePublicKeyInfoXML">一个包含私钥决定性信息的RSA密钥对XML字符串</param>
		/// <returns>返回RSA解密后确定的字节流</returns>
		public static byte[] DecryptRSAFromHexToBytes(string EncryptedHexContent, string RSAPrivatePublicKeyInfoXML)
		{
			RSACryptoServiceProvider rsaCSP = new RSACryptoServiceProvider();
			rsaCSP.FromXmlString(RSAPrivatePublicKeyInfoXML);
			// The hex text is turned back into bytes and decrypted with the same PKCS#1 v1.5
			// padding that EncryptRSAToHex uses.
			return rsaCSP.Decrypt( CrUtils.HexStrToBytes( EncryptedHexContent ), false);
		}

		#endregion //RSA Crypt

		#region DSA Signture
		/// <summary>
		/// Signs a hash that is already computed, not raw data. Because the formatter is set to
		/// SHA1, HashToSign must be a 20-byte SHA-1 digest. The result pairs with VerifyHashDSA.
		/// </summary>
		public static byte[] SignHashDSA(byte[] HashToSign, DSAParameters DSAKeyInfo)
		{
			DSACryptoServiceProvider dsaCSP = new DSACryptoServiceProvider();
			dsaCSP.ImportParameters(DSAKeyInfo);
			DSASignatureFormatter dsaFormatter = new DSASignatureFormatter(dsaCSP);

			// Set the hash algorithm to SHA1.
			dsaFormatter.SetHashAlgorithm(HASH_ALG_SHA1);
			return dsaFormatter.CreateSignature(HashToSign);
		}

		/// <summary>
		/// 签名
		/// </summary>
		/// <param name="ContentToSign">要签名的内容</param>
		/// <param name="DSAPrivatePublicKeyInfoXML">带私钥的DSA密钥对XML字符串</param>
		/// <returns>返回16进制的字符串内容</returns>
		public static string SignHashDSAToHex(string ContentToSign, string DSAPrivatePublicKeyInfoXML)
		{
			UTF8Encoding utf8Encoding = new UTF8Encoding();
			return CrUtils.SignHashDSAToHex( utf8Encoding.GetBytes(ContentToSign), DSAPrivatePublicKeyInfoXML );
		}
		/// <summary>
		/// 签名
		/// </summary>
		/// <param name="ContentToSign">要签名的字节流</param>
		/// <param name="DSAPrivatePublicKeyInfoXML">带私钥的DSA密钥对XML字符串</param>
		/// <returns>返回16进制的签名字符串</returns>
		public static string SignHashDSAToHex(byte[] ContentToSign, string DSAPrivatePublicKeyInfoXML)
		{
			return CrUtils.BytesToHexStr( CrUtils.SignHashDSAToBytes( ContentToSign, DSAPrivatePublicKeyInfoXML ) );
		}
		/// <summary>
		/// 签名
		/// </summary>
		/// <param name="ContentToSign">要签名的字节流</param>
		/// <param name="DSAPrivatePublicKeyInfoXML">带私钥的DSA密钥对XML字符串</param>
		/// <returns>返回签名的字节流 </returns>
		public static byte[] SignHashDSAToBytes(byte[] ContentToSign, string DSAPrivatePublicKeyInfoXML)
		{
			DSACryptoServiceProvider dsaCSP = new DSACryptoServiceProvider();
			dsaCSP.FromXmlString(DSAPrivatePublicKeyInfoXML);
			// SignData computes the SHA-1 hash of the content itself before signing, unlike
			// SignHashDSA. The 40-byte signature becomes 80 hex characters.
			return dsaCSP.SignData(ContentToSign);
		}

		/// <summary>
		/// Checks a signature made by SignHashDSA: HashValue must be the same SHA-1 digest that was
		/// signed, not the original data.
		/// </summary>
		public static bool VerifyHashDSA(byte[] HashValue,	byte[] SignedHashValue,	DSAParameters DSAKeyInfo)
		{
			DSACryptoServiceProvider dsaCSP = new DSACryptoServiceProvider();
			dsaCSP.ImportParameters(DSAKeyInfo);
			DSASignatureDeformatter dsaDeformatter = new DSASignatureDeformatter(dsaCSP);
			dsaDeformatter.SetHashAlgorithm(CrUtils.HASH_ALG_SHA1);
			return dsaDeformatter.VerifySignature(HashValue, SignedHashValue);
		}

		/// <param name="TestContent">用于检验的内容</param>
		/// <param name="HexSignature">用于检验的16进制签名串</param>
		/// <param name="DSAPublicKeyInfoXML">DSA公钥XML字符串</param>
		/// <returns>返回bool型，true：检验通过 false：检验未通过</returns>
		public static bool VerifyHashDSAFromHex(string TestContent, string HexSignature, string DSAPublicKeyInfoXML)
		{
			UTF8Encoding utf8Encoding = new UTF8Encoding();
			return CrUtils.VerifyHashDSAFromHex( utf8Encoding.GetBytes(TestContent), HexSignature, DSAPublicKeyInfoXML );
		}
		/// <param name="TestContent">用于检验的字节流</param>
		/// <param name="HexSignature">用于检验的16进制签名串</param>
		/// <param name="DSAPublicKeyInfoXML">DSA公钥XML字符串</param>
		/// <returns>返回bool型，true：检验通过 false：检验未通过</returns>
		public static bool VerifyHashDSAFromHex(byte[] TestContent, string HexSignature, string DSAPublicKeyInfoXML)
		{
			DSACryptoServiceProvider dsaCSP = new DSACryptoServiceProvider();
			dsaCSP.FromXmlString(DSAPublicKeyInfoXML);
			// VerifyData hashes TestContent and checks it against the signature, matching what
			// SignHashDSAToBytes produced. It returns false rather than throwing when the content
			// or signature differs.
			return dsaCSP.VerifyData(TestContent, CrUtils.HexStrToBytes(HexSignature) );
		}

		#endregion //DSA Signture

		#region ByteArray & HexStr Converter
		/// <summary>
		/// 字节数组转成16进制表示法格式，如：0x00 0x01 转成"0001"
		/// </summary>
		/// <param name="src">字节流</param>
		/// <returns>返回16进制表示法格式的字符串</returns>
		public static string BytesToHexStr(byte[] src)
		{
			// A null input gives an empty string, and so does an empty array.
			string result = "";

			if (src == null)
				return result;

			for (int i=0; i < src.Length; i++) {
				// The X2 format writes two uppercase digits per byte, so 0x0A becomes "0A" and the
				// output is always twice as long as the input.
				result += src[i].ToString("X2");
			}
			return result;
		}
		/// <summary>
		/// 把16进制字符串转成字节数组表示, HexStrToBytes("0001")==字节数组{00 01}
		/// </summary>
		/// <param name="HexStr">16进制字符串</param>
		/// <returns>返回字节流</returns>
		public static byte[] HexStrToBytes(String HexStr)
		{
			// A null input gives an empty array rather than an exception.
			if (HexStr == null)
				return new byte[0];

			// Halving the length drops a trailing odd character: "0A1" yields a single byte, 0x0A.
			byte[] result = new byte[HexStr.Length >> 1];

			// Each byte is parsed from the character pair at offset 2*i. Upper and lower case are
			// both accepted, and any non-hex character makes byte.Parse throw a FormatException.
			for (int i=0; i < result.Length; i++)
				result[i]=byte.Parse(HexStr.Substring(i << 1,2), System.Globalization.NumberStyles.HexNumber);

			return result;
		}

		#endregion //ByteArray & HexStr Converter
	} //CrUtils class
} //namespace Com.Rise.Cryptography
