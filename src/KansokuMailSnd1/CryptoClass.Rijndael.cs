/*
 * Encrypts a string to bytes and decrypts such bytes back with Rijndael, using a 128-bit block, a
 * 256-bit key, CBC mode and PKCS7 padding. Encrypt and Decrypt each build their own cipher object
 * with identical settings. Each takes its key and IV from a fresh MyDeriveBytes, whose GetBytes
 * copies from one fixed static table, and that shared source is what lets Decrypt reverse
 * Encrypt's output without any stored key. Text goes through a StreamWriter on the encrypt side
 * and a StreamReader on the decrypt side, so both ends share those classes' default UTF-8
 * handling.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

using System.Security;

namespace KansokuMailSnd1
{
    /// <summary>
    /// 共通鍵暗号方式(Rijndael (AES) アルゴリズム) を使用して暗号化/復号化を行うクラスです。
    /// </summary>
    public partial class CryptoClass
    {

        #region 暗号化処理

        /// <summary>
        /// 文字列を共通鍵暗号方式で暗号化します。
        /// </summary>
        /// <param name="plainText">暗号化対象の文字列。</param>
        /// <returns>暗号化されたバイト配列。</returns>
        public static byte[] Encrypt(string plainText)
        {
            #region 例外をスロー
            // Only an empty string is rejected here, with ArgumentNullException; a null argument
            // fails earlier on the Length access with NullReferenceException.
            if (plainText.Length < 1)
                throw new ArgumentNullException("plainText");
            #endregion

            //暗号化処理に使用するクラスのインスタンスを作成
            RijndaelManaged rijndaelManaged = new RijndaelManaged();

            //Rijndael の設定
            rijndaelManaged.BlockSize = 128; //ブロックサイズ := 128bit(default)
            rijndaelManaged.KeySize = 256; //キーサイズ := 256bit
            rijndaelManaged.Mode = CipherMode.CBC; //暗号利用モード := CBC モード(default)
            rijndaelManaged.Padding = PaddingMode.PKCS7; //パディング := PKCS #7(default)

            //共有キーと初期化ベクターを作成
            MyDeriveBytes GenerateKeyAndIV = new MyDeriveBytes();
            // KeySize and BlockSize must already be set, because they size the requests: 256 / 8 =
            // 32 key bytes and 128 / 8 = 16 IV bytes, both taken from the start of the same table.
            byte[] key = GenerateKeyAndIV.GetBytes(rijndaelManaged.KeySize / 8);
            byte[] iv = GenerateKeyAndIV.GetBytes(rijndaelManaged.BlockSize / 8);

            //暗号化に使用する鍵と初期化ベクターをセットする
            rijndaelManaged.Key = key;
            rijndaelManaged.IV = iv;

            //暗号化クライアントの作成
            ICryptoTransform encryptor = rijndaelManaged.CreateEncryptor();

            //出力ストリームの生成
            MemoryStream memoryStream = new MemoryStream();
            // Nothing reaches memoryStream until the CryptoStream is flushed, and the final block
            // with its PKCS7 padding is written only when that stream is closed.
            CryptoStream cryptStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

            //文字列を暗号化クライアントに渡す
            StreamWriter streamWriter = new StreamWriter(cryptStream);
            streamWriter.Write(plainText);

            //ストリームを閉じる（順序重要 streamWriter→cryptStream→memoryStream）
            streamWriter.Close();
            // Order matters: the writer's Close has already pushed its buffered text into
            // cryptStream and closed it, emitting the last padded block; closing cryptStream first
            // would end the cipher before the buffered text arrived.
            cryptStream.Close();
            memoryStream.Close();

            //暗号文(バイト配列)の取得
            byte[] ret = memoryStream.ToArray();
            // ToArray still works on a closed MemoryStream; the result is a multiple of 16 bytes,
            // e.g. 20 bytes of UTF-8 text pad out to 32.
            return ret;
        }

        #endregion

        #region 復号化処理

        /// <summary>
        /// 共通鍵暗号方式で暗号化された文字列を復号化します。
        /// </summary>
        /// <param name="cryptByte">暗号化されたバイト配列。</param>
        /// <returns>復号化された文字列。</returns>
        public static string Decrypt(byte[] cryptByte)
        {
            #region 例外をスロー
            // Only an empty array is rejected here; a null array fails on the Length access
            // instead.
            if (cryptByte.Length < 1)
                throw new ArgumentNullException("cryptByte");
            #endregion

            //復号化処理に使用するインスタンスを作成
            RijndaelManaged rijndaelManaged = new RijndaelManaged();

            //Rijndael の設定
            rijndaelManaged.BlockSize = 128; //ブロックサイズ := 128bit(default)
            rijndaelManaged.KeySize = 256; //キーサイズ := 256bit
            rijndaelManaged.Mode = CipherMode.CBC; //暗号利用モード := CBC モード(default)
            rijndaelManaged.Padding = PaddingMode.PKCS7; //パディング := PKCS #7(default)

            //共有キーと初期化ベクターを作成
            MyDeriveBytes GenerateKeyAndIV = new MyDeriveBytes();
            byte[] key = GenerateKeyAndIV.GetBytes(rijndaelManaged.KeySize / 8);
            byte[] iv = GenerateKeyAndIV.GetBytes(rijndaelManaged.BlockSize / 8);

            //暗号化に使用する鍵と初期化ベクターをセットする
            rijndaelManaged.Key = key;
            rijndaelManaged.IV = iv;

            //復号化クライアントの作成
            ICryptoTransform decryptor = rijndaelManaged.CreateDecryptor();

            //入力ストリームの生成
            MemoryStream memoryStream = new MemoryStream(cryptByte);
            // Read mode decrypts on demand as the reader pulls bytes, so a wrong key or a length
            // that is not a multiple of 16 shows up as a CryptographicException during ReadToEnd,
            // when the padding is checked.
            CryptoStream cryptStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

            //復号化クライアントから文字列（復号化文）を取得
            StreamReader streamReader = new StreamReader(cryptStream);
            // The decrypted bytes are decoded with StreamReader's default UTF-8 detection,
            // matching the StreamWriter used in Encrypt.
            string ret = streamReader.ReadToEnd();

            //ストリームを閉じる
            streamReader.Close();
            cryptStream.Close();
            memoryStream.Close();

            return ret;
        }

        #endregion
    }

    #region kouki

    /// <summary>
    /// Returns prefixes of one static 32-byte table, so every instance gives the same bytes for the
    /// same size; this is why Encrypt and Decrypt agree on key and IV.
    /// </summary>
    public class MyDeriveBytes
    {	//byteの鍵を作る　ハッシュは定数
        private static readonly byte[] keyBytes = new byte[32] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public byte[] GetBytes(int byteSize)
        {
            byte[] ret = new byte[byteSize];
            // At most 32 bytes are copied: a larger request leaves the rest at the byte default, a
            // size of 0 returns an empty array, and a negative size throws when the array is
            // allocated.
            Array.Copy(keyBytes, ret, Math.Min(byteSize, keyBytes.Length));
            return ret;
        }
    }

    #endregion
}
