using System.Security.Cryptography;

namespace Alleza.Tool
{
	/// <summary>
	/// AstCryptogram の概要の説明
	/// </summary>
	public class AstCryptogram
	{
		/// <summary>
		///	Des (Data Encryption Standard) 暗号化する。
		///	参考:「.NET Framework の使い方」(アスキー)
		/// </summary>
		/// <param name="src">暗号化したいバイト</param>
		/// <param name="key">暗号化する際のキー</param>
		/// <returns>暗号化されたバイト</returns>
		public byte[] Encrypt(byte[] src, byte[] key)
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			// DES needs exactly 8 bytes here. The same array also becomes the IV, so the key must
			// suit both.
			des.Key = key;
			des.IV = key;
			// Default mode is CBC with PKCS7 padding, so output is rounded up to a multiple of 8:
			// 10 bytes in give 16 out.
			ICryptoTransform encryptor = des.CreateEncryptor();

			// 暗号化されたデータを出力する
			byte[] encryptedText = encryptor.TransformFinalBlock(
				src, 0, src.Length);
			// 後処理
			encryptor.Dispose();

			return encryptedText;
		}

		/// <summary>
		///	Des (Data Encryption Standard) の暗号化を解く。
		///	参考:「.NET Framework の使い方」(アスキー)
		/// </summary>
		/// <param name="src">暗号を解きたいバイト</param>
		/// <param name="key">暗号を解く際のキー</param>
		/// <returns>暗号が解かれたバイト</returns>
		public byte[] Decrypt(byte[] src, byte[] key)
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = key;
			des.IV = key;
			// The key and IV must match those used by Encrypt. A wrong key usually fails the
			// padding check and throws.
			ICryptoTransform decryptor = des.CreateDecryptor();

			// 復号化されたデータを出力する
			byte[] DecryptedBytes = decryptor.TransformFinalBlock(
				src, 0, src.Length);
			// 後処理
			decryptor.Dispose();

			return DecryptedBytes;
		}
	}
}
