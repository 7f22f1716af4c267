/*
 * AES for the network protocols: every encrypted block is the random IV followed by the cipher
 * text, so the receiver needs only the shared key. The key must be 16, 24 or 32 bytes long.
 */
using System.Security.Cryptography;
using System.Text;

namespace SyriNex.Core.Cryptography
{
	public static class Crypto
	{
		/// <summary>
		/// Encrypts the text (UTF-16, as the protocols send plain text) to IV + cipher text.
		/// </summary>
		public static byte[] Encrypt_AES_FromString(string sText, byte[] acKey)
		{
			return Encrypt_AES_FromByte(Encoding.Unicode.GetBytes(sText), acKey);
		}

		public static string Decrypt_AES_ToString(byte[] acData, byte[] acKey)
		{
			(int iLength, byte[] acPlain) = Decrypt_AES_ToByte(acData, acKey);
			return Encoding.Unicode.GetString(acPlain, 0, iLength);
		}

		public static byte[] Encrypt_AES_FromByte(byte[] acData, byte[] acKey)
		{
			using Aes xAes = Aes.Create();
			xAes.Key = acKey;
			xAes.GenerateIV();
			byte[] acCipher = xAes.EncryptCbc(acData, xAes.IV);
			return xAes.IV.Concat(acCipher).ToArray();
		}

		/// <summary>
		/// Splits off the IV and decrypts the rest; Length is the count of plain bytes in Data.
		/// </summary>
		public static (int Length, byte[] Data) Decrypt_AES_ToByte(byte[] acData, byte[] acKey)
		{
			using Aes xAes = Aes.Create();
			xAes.Key = acKey;
			int iIVLength = xAes.BlockSize / 8;
			byte[] acPlain = xAes.DecryptCbc(acData.AsSpan(iIVLength), acData.AsSpan(0, iIVLength));
			return (acPlain.Length, acPlain);
		}
	}
}
