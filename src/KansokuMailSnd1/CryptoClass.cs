/*
 * Saves a FolderStructSetting as a DES-encrypted XML file and reads it back, and also encrypts
 * short strings to Base64 and back. Every method builds the DES key and IV from the same UTF-8
 * bytes of a text key, folded by ResizeBytesArray, so decryption works only with the identical key
 * text. Encrypt reports failure with false, while Decrypt lets file and decryption errors
 * propagate and returns null only when the decrypted XML cannot be deserialized.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace KansokuMailSnd1
{
	/// <summary>
	/// DES暗号化のクラス
	/// </summary>
	public partial class CryptoClass
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public CryptoClass()
		{
		}

		/// <summary>
		/// 暗号化
		/// </summary>
		/// <param name="fss">XMLシリアライズ対象データ</param>
		/// <param name="fileName">ファイル名</param>
		/// <param name="key">暗号化キー</param>
		/// <returns>成功した場合は true</returns>
		public static bool Encrypt(FolderStructSetting fss, string fileName, string key)
		{
			// XMLへシリアル化して、いったんメモリストリームに格納	
			XmlSerializer	serializer	= new XmlSerializer(typeof(FolderStructSetting));

			// Serializing into memory first means an XmlSerializer failure throws before the
			// output file is created; because this is outside the try, such a failure is not
			// turned into false.
			MemoryStream	ms			= new MemoryStream();
			serializer.Serialize(ms, fss);
			byte[] strText	= ms.ToArray();

			//FileClose
			ms.Close();

			FileStream	fs		= null;
			try
			{
				//DESCryptoServiceProviderオブジェクトの作成
				DESCryptoServiceProvider	des		= new DESCryptoServiceProvider();

				//共有キーと初期化ベクタを設定
				byte[] btKey = System.Text.Encoding.UTF8.GetBytes(key);

				// Key and IV both get the folded key bytes, and Encrypt and Decrypt must derive
				// them the same way.
				des.Key = ResizeBytesArray(btKey, des.Key.Length);
				des.IV	= ResizeBytesArray(btKey, des.IV.Length);

				//暗号化したデータの出力用ストリーム
				fs		= new FileStream(fileName, FileMode.Create, FileAccess.Write);

 				//ICryptoTransformの作成
				//共有キーと初期化ベクタを使って、DecryptorとEncryptor
				//を作成できる
				ICryptoTransform	desencrypt	= des.CreateEncryptor();
				
				//暗号化されたデータを書き込むためのCryptoStream
				CryptoStream		cs			= new CryptoStream(fs, desencrypt, CryptoStreamMode.Write);
			
				//cryptStreamに書き込む
				cs.Write(strText, 0, strText.Length);

				//CryptStreamを閉じる
				//内部バッファも書き出される
				cs.Close();

				//FileStreamを閉じる
				fs.Close();
               
				// True is returned only after cs.Close, which writes the padded final block to the
				// file.
				return true;
			}
			catch
			{
				//失敗してもファイルを開いたままにしない
				if (fs != null) fs.Close();
				// FileMode.Create has already truncated any existing file, so a failure can leave
				// that file partly written.
				return false;
			}
		}


		/// <summary>
		/// 暗号化されたXMLファイルを復号して、FolderStructSettingクラスで返す
		/// </summary>
		/// <param name="fileName">ファイル名</param>
		/// <param name="key">復号化キー</param>
		/// <returns>復号したデータ。デシリアライズできない場合は null</returns>
		public static FolderStructSetting Decrypt(string fileName, string key)
		{
			// DESCryptoServiceProviderオブジェクトの作成
			DESCryptoServiceProvider	des		= new DESCryptoServiceProvider();

			// 共有キーと初期化ベクタを設定
			byte[] btKey = System.Text.Encoding.UTF8.GetBytes(key);

			des.Key = ResizeBytesArray(btKey, des.Key.Length);
			des.IV	= ResizeBytesArray(btKey, des.IV.Length);

			//暗号化されたファイルを開くストリーム
			FileStream			fs		= new FileStream(fileName, FileMode.Open, FileAccess.Read);

			//ICryptoTransformの作成
			//共有キーと初期化ベクタを使って、DecryptorとEncryptor
			//を作成できる
			ICryptoTransform	desdecrypt	= des.CreateDecryptor();

			//暗号化されたデータを読み込むためのCryptStreamを作成する
			CryptoStream		cs			= new CryptoStream(fs, desdecrypt, CryptoStreamMode.Read);

			//CryptoStreamからbyte[]に書き込む
			MemoryStream		ms			= new MemoryStream();
			// The decrypted stream is copied in 256-byte chunks until Read returns 0. A wrong key
			// or damaged data can make Read throw, and that exception propagates after the finally
			// block closes the file.
			byte[] btemp					= new byte[256];
			int intReadSize;
			try
			{
				while((intReadSize = cs.Read(btemp, 0, btemp.Length)) > 0)
				{
					ms.Write(btemp, 0, intReadSize);
				}
			}
			finally
			{
				//復号に失敗してもファイルを閉じる
				fs.Close();
			}

			//復号結果
			string strDecrypt;

			byte[] btSrc;
			btSrc = ms.ToArray();

			strDecrypt	= System.Text.Encoding.UTF8.GetString(btSrc);
            
			ms.Close();

			// 指定したクラスにデシリアライズする
			XmlSerializer	serializer	= new XmlSerializer(typeof(FolderStructSetting));
			FolderStructSetting fs2;

			try
			{
				// Deserialization reads a fresh stream over the decrypted bytes.
				ms		= new MemoryStream(btSrc);
				fs2		= (FolderStructSetting)serializer.Deserialize(ms);
				ms.Close();
			}
			catch (Exception)
			{
				// Null tells the caller that the bytes decrypted but did not form a valid
				// FolderStructSetting.
				return null;
			}

			return fs2;
		}

		/// <summary>
		/// 文字列暗号化
		/// </summary>
		/// <param name="str">暗号化したい文字列</param>
		/// <returns>暗号化した文字列</returns>
		public static string EncryptString(string str)
		{
			// パスワード文字列
			string password = "CHANGE_ME";

			// バイト配列に変換
			byte[] btText	= System.Text.Encoding.UTF8.GetBytes(str);

			//DESCryptoServiceProviderオブジェクトの作成
			DESCryptoServiceProvider	des		= new DESCryptoServiceProvider();

			//共有キーと初期化ベクタを設定
			byte[] btKey	= System.Text.Encoding.UTF8.GetBytes(password);
			des.Key = ResizeBytesArray(btKey, des.Key.Length);
			des.IV	= ResizeBytesArray(btKey, des.IV.Length);

			MemoryStream		ms		= new MemoryStream();

			//ICryptoTransformの作成
			//共有キーと初期化ベクタを使って、DecryptorとEncryptor
			//を作成できる
			ICryptoTransform	desencrypt = des.CreateEncryptor();
				
			//暗号化されたデータを書き込むためのCryptoStream
			CryptoStream		cs			= new CryptoStream(ms, desencrypt, CryptoStreamMode.Write);
			
			//cryptStreamに書き込む
			cs.Write(btText, 0, btText.Length);
			// FlushFinalBlock writes the padded last block into ms before ToArray; without it, the
			// copied bytes would lack the final block.
			cs.FlushFinalBlock();

			byte[] src = ms.ToArray();

			cs.Close();
			ms.Close();

			//Base64変換して返す
			return System.Convert.ToBase64String(src);
		}


		/// <summary>
		/// 文字列復号化
		/// </summary>
		/// <param name="str">復号化したい文字列</param>
		/// <returns>復号化した文字列</returns>
		public static string DecryptString(string str)
		{
			// パスワード文字列
			string password = "CHANGE_ME";

			DESCryptoServiceProvider	des		= new DESCryptoServiceProvider();

			// 共有キーと初期化ベクタを設定
			byte[] btKey = System.Text.Encoding.UTF8.GetBytes(password);
			des.Key = ResizeBytesArray(btKey, des.Key.Length);
			des.IV	= ResizeBytesArray(btKey, des.IV.Length);

			// Base64逆変換する
			byte[] src = System.Convert.FromBase64String(str);

			// FromBase64String above throws FormatException for text that is not valid Base64.
			MemoryStream		ms			= new MemoryStream(src);

			//ICryptoTransformの作成
			//共有キーと初期化ベクタを使って、DecryptorとEncryptor
			//を作成できる
			ICryptoTransform	desdecrypt	= des.CreateDecryptor();

			//暗号化されたデータを読み込むためのCryptStreamを作成する
			CryptoStream		cs			= new CryptoStream(ms, desdecrypt, CryptoStreamMode.Read);

			//結果を読みだす
			StreamReader sr = new StreamReader(cs, System.Text.Encoding.UTF8);
			// ReadToEnd drains the CryptoStream and decodes the result as UTF-8, matching
			// EncryptString.
			string strResult = sr.ReadToEnd();

            sr.Close();
			cs.Close();
			ms.Close();

			return strResult;
		}

		/// <summary>
		/// バイト配列を指定した長さに合わせる
		/// 長いキーは余った部分を先頭から XOR で折り返して、全てのバイトを反映する
		/// </summary>
		/// <param name="bytes">元のバイト配列</param>
		/// <param name="newSize">新しい長さ</param>
		/// <returns>指定した長さのバイト配列</returns>
		private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
		{
			// Bytes past newSize wrap around and are XORed in. For example, folding a 10-byte key
			// into 8 gives b0^b8 and b1^b9 at positions 0 and 1, with positions 2 to 7 copied as
			// they are. A key shorter than newSize leaves its tail positions zero.
			byte[] newBytes = new byte[newSize];
			for(int i = 0; i < bytes.Length; i++)
			{
				newBytes[i % newSize] ^= bytes[i];
			}
			return newBytes;
		}

	}
}
