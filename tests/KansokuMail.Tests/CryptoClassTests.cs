/*
 * Tests CryptoClass. Folder settings encrypted into a file with a password must come back only
 * with that same password, and a password string must survive EncryptString followed by
 * DecryptString.
 */
using System.IO;
using KansokuMailSnd1;
using Xunit;

namespace KansokuMail.Tests
{
	public class CryptoClassTests
	{
		[Fact]
		public void FolderSettingsEncryptedWithSendPasswordDecryptWithItOnly()
		{
			FolderSettingClass fsc = new FolderSettingClass();
			fsc.Path1 = "data\\a";
			fsc.Path2 = "data\\b";
			fsc.Path1_Date = 1;
			fsc.Path2_Date = 3;
			string file = Path.GetTempFileName();

			// a key longer than the DES key: every byte of it counts
			Assert.True(CryptoClass.Encrypt(new FolderStructSetting(fsc), file, "send-password-long"));

			FolderStructSetting back = CryptoClass.Decrypt(file, "send-password-long");
			Assert.Equal("data\\a", back.Path1);
			Assert.Equal("data\\b", back.Path2);
			Assert.Equal(1, back.Path1_Date);
			Assert.Equal(3, back.Path2_Date);
			// This key differs from the right one only in the case of its last character.
			Assert.Null(SafeDecrypt(file, "send-password-lonG"));
			File.Delete(file);
		}

		/// <summary>
		/// Turns the CryptographicException thrown on a wrong key into null, so the test can assert
		/// that decryption failed.
		/// </summary>
		private static FolderStructSetting SafeDecrypt(string file, string key)
		{
			try { return CryptoClass.Decrypt(file, key); }
			catch (System.Security.Cryptography.CryptographicException) { return null; }
		}

		[Fact]
		public void PasswordStringRoundTrips()
		{
			string enc = CryptoClass.EncryptString("pop-pass");
			Assert.NotEqual("pop-pass", enc);
			Assert.Equal("pop-pass", CryptoClass.DecryptString(enc));
		}
	}
}
