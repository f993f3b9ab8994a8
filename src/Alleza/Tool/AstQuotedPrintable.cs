/*
 * Converts text and bytes to and from Quoted-Printable form. The constructor fills a 256-entry
 * lookup table once. Encoding maps each byte through that table, then rewraps the result into
 * lines of at most 76 characters with '=' soft breaks and escapes whitespace only at a line end.
 * Decoding drops soft breaks and turns each =XX back into a byte. Text goes through
 * Encoding.Default in both directions, so a round trip needs the same system code page on both
 * sides.
 */
using System;
using System.Text;

namespace Alleza.Tool
{
	/// <summary>
	/// AstQuotedPrintable の概要の説明。
	/// </summary>
	public class AstQuotedPrintable
	{
		/// <summary>
		/// Used for hard line breaks in the output and after the '=' of each soft break.
		/// </summary>
		private const string CRLF = "\r\n";	// 改行文字列

		/// <summary>
		/// Indexed by byte value; each entry is either the character itself or a three-character
		/// =XX escape.
		/// </summary>
		private string[] mstrEncoded = new string[256];	// Quoted-Printable エンコードデータ

		/// --------------------------------------------------------------------
		/// <summary>
		///		コンストラクタ
		/// </summary>
		/// --------------------------------------------------------------------
		public AstQuotedPrintable()
		{
			// 初期化
			SetupEncodeData();
		}

		/// --------------------------------------------------------------------
		/// <summary>
		///		Quoted-Printable 文字列に変換する
		/// </summary>
		/// <param name="srcText">文字列</param>
		/// <returns>Quoted-Printable 変換後の文字列</returns>
		/// --------------------------------------------------------------------
		public string EncodeFromString(string srcText)
		{
			if (srcText == "")
			{
				return "";
			}

			string	strSrc;
			string	strDst;
			string[] strAryTemp;

			// 改行で、いったん分割する
			StringBuilder stbDst = new StringBuilder();
			strSrc = srcText;
			// CRLF is folded to CR first so it counts as one break, then a lone LF also becomes
			// CR; for example, "a\r\nb\nc" splits into a, b and c.
			strSrc = strSrc.Replace(CRLF, "\r");
			strSrc = strSrc.Replace("\n", "\r");
			strAryTemp = strSrc.Split('\r');

			for (int intCntr = 0; intCntr < strAryTemp.Length; intCntr++)
			{
				// Shift-JIS のバイト列に変換する
				byte[] bytSrc = Encoding.Default.GetBytes(strAryTemp[intCntr]);

				// Quoted-Printable 変換する
				strDst = EncodeFromBytes(bytSrc);

				stbDst.Append(strDst);

				// CR付加
				if (intCntr < strAryTemp.Length - 1)
				{
					// Lines are joined with CRLF, with none after the last, so an input that ends
					// in a newline yields an empty last part and output ending in CRLF.
					stbDst.Append(CRLF);
				}
			}
			return stbDst.ToString();
			
		}

		/// --------------------------------------------------------------------
		/// <summary>
		///		バイト列を Quoted-Printable 文字列に変換する
		/// </summary>
		/// <param name="srcBytes">バイト列</param>
		/// <returns>Quoted-Printable 変換後の文字列</returns>
		/// --------------------------------------------------------------------
		public string EncodeFromBytes(byte[] srcBytes)
		{
			if (srcBytes == null)
			{
				return "";
			}
			
			StringBuilder stbResult = new StringBuilder();

			// srcBytes をQuotedPrintableに変換
			StringBuilder stbEncoded = new StringBuilder();
			for (int intCntr = 0; intCntr < srcBytes.Length; intCntr++)
			{
				// A byte value is always 0 to 255, so the lookup never leaves the table.
				stbEncoded.Append(mstrEncoded[srcBytes[intCntr]]);
			}
			string strEncoded = stbEncoded.ToString();

			// Output of 76 characters or fewer needs no soft breaks and goes to the else branch.
			if (strEncoded.Length > 76)
			{
				// 76文字を超える場合は76文字単位でソフト改行を挿入する
				int intLen = strEncoded.Length;
				int intPos = 0;
				while (intPos < intLen)
				{
					int intTemp;
					// A full chunk is at most 75 characters, so with its trailing '=' the line is
					// 76. The cut moves back to 73 or 74 when an =XX escape starting there would
					// otherwise be split; for example, an escape at offset 74 gives a 74-character
					// chunk.
					if (intLen - intPos > 76)
					{
						// 76文字単位でちょん切る
						if (strEncoded.Substring(intPos + 73, 1) == "=")
						{
							intTemp = 73;
						}
						else if (strEncoded.Substring(intPos + 74, 1) == "=")
						{
							// -3で76文字
							intTemp = 74;
						}
						else
						{
							// -2 もしくは -1で76文字
							intTemp = 75;
						}
					}
					else
					{
						// 残りが76文字以下なら全部
						intTemp = intLen - intPos;
					}

					// ちょん切ったものを取り出す
					string strPart;
					strPart = strEncoded.Substring(intPos, intTemp);
					// Tab and space escapes inside the chunk become literal again, and only a
					// trailing one is re-encoded below, so the chunk never grows past its cut
					// length.
					strPart = strPart.Replace("=09", "\t");
					strPart = strPart.Replace("=20", " ");
					
					// ちょん切ったものの行末がタブもしくはスペースの場合は
					// QuotedPribtableにエンコードする
					int intLineLen = strPart.Length;
					// The chunk is never empty here: a full cut is at least 73 characters, and the
					// loop condition leaves at least one character for the last chunk.
					switch (strPart.Substring(intLineLen - 1, 1))
					{
						case "\t":
							strPart = strPart.Substring(0, intLineLen - 1) + "=09";
							break;
						case " ":
							strPart = strPart.Substring(0, intLineLen - 1) + "=20";
							break;
					}

					// ちょん切ったものを格納
					stbResult.Append(strPart);

					// 次の取り出し位置を検索
					intPos = intPos + intTemp;
					if (intPos < intLen)
					{
						// 末尾にソフト改行を付加して、76文字単位に分割済みであることを明示する
						stbResult.Append("=" + CRLF);
					}
				}
			}
			else
			{
				// An empty byte array skips this block, so Substring is never called on a
				// zero-length string.
				if (strEncoded != "")
				{
					// 76文字以下の場合は、末尾がタブもしくはスペースの場合はQuotedPribtableにエンコードする
					strEncoded = strEncoded.Replace("=09", "\t");
					strEncoded = strEncoded.Replace("=20", " ");
				
					// 行末がタブもしくはスペースの場合は
					// QuotedPribtableにエンコードする
					int intLineLen = strEncoded.Length;
					switch (strEncoded.Substring(intLineLen - 1, 1))
					{
						case "\t":
							strEncoded = strEncoded.Substring(0, intLineLen - 1) + "=09";
							break;
						case " ":
							strEncoded = strEncoded.Substring(0, intLineLen - 1) + "=20";
							break;
					}

					stbResult.Append(strEncoded);
				}
			}
			return stbResult.ToString();
		}

		/// --------------------------------------------------------------------
		/// <summary>
		///		Quoted-Printable 文字列を文字列に変換する
		/// </summary>
		/// <param name="srcText">Quoted-Printable 文字列</param>
		/// <returns>文字列</returns>
		/// --------------------------------------------------------------------
		public string DecodeToSting(string srcText)
		{
			string strResult = "";
			byte[] bytesSrc = null;
			
			try
			{
				// Any decoding exception propagates unchanged, because the catch only rethrows.
				bytesSrc = DecodeToBytes(srcText);
				strResult = Encoding.Default.GetString(bytesSrc);
			}
			catch
			{
				throw;
			}
			return strResult;
		}

		/// --------------------------------------------------------------------
		/// <summary>
		///		Quoted-Printable 文字列をバイト列に変換する
		/// </summary>
		/// <param name="srcText">Quoted-Printable 文字列</param>
		/// <returns>バイト列</returns>
		/// --------------------------------------------------------------------
		public byte[] DecodeToBytes(string srcText)
		{
			string strSrc = srcText;
			int intDst = 0;

			// Order matters: line endings are unified to CR before soft breaks are removed, so an
			// '=' followed by either CRLF or LF is caught; for example, "ab=\r\ncd" becomes
			// "abcd".
			strSrc = strSrc.Replace(CRLF, "\r");	// CR+LF―>CR へ
			strSrc = strSrc.Replace("\n", "\r");	// LF―>CR へ
			strSrc = strSrc.Replace("=\r", "");		// ソフト改行を削除
			strSrc = strSrc.Replace("\r", CRLF);	// 残った改行を CR+LF へ戻す
			// Each input character yields at most one byte, so the string length is an upper
			// bound, and the array is trimmed after the loop.
			byte[] bytesDst = new byte[strSrc.Length];

			int intPos = 0;
			while (intPos < strSrc.Length)
			{
				// "=" ならQuotedPrintableなので変換
				if (strSrc.Substring(intPos, 1) == "=")
				{
					try
					{
						string strTemp;
						// An '=' must be followed by two hex digits. A non-hex pair makes
						// Convert.ToByte throw FormatException, and an '=' in the last two
						// positions makes Substring throw.
						strTemp = strSrc.Substring(intPos + 1, 2);
						bytesDst[intDst] = Convert.ToByte(strTemp, 16);
					}
					catch
					{
						throw;
					}
					intPos = intPos + 3;
				}
				else
				{
					// 普通のASCII文字
					try
					{
						string strTemp;
						strTemp = strSrc.Substring(intPos, 1);
						// Convert.ToByte of a char throws OverflowException for any character
						// above 255, so the encoded input is expected to hold only single-byte
						// characters.
						bytesDst[intDst] = Convert.ToByte(char.Parse(strTemp));
					}
					catch
					{
						throw;
					}
					intPos++;
				}
				intDst++;
			}
			// 変換後のByte数がわからないので調整する
			byte[] bytesResult = new byte[intDst];
			Array.Copy(bytesDst, 0, bytesResult, 0, intDst);
			
			return bytesResult;
		}

		/// --------------------------------------------------------------------
		/// <summary>
		///		QuotedPrintableのエンコードデータをセットアップする
		/// </summary>
		/// --------------------------------------------------------------------
		private void SetupEncodeData()
		{
			// 0x0〜0xFFを一旦セットアップ
			for (int intCntr = 0; intCntr <= 255; intCntr++)
			{
				// The hex is uppercase and padded to two digits; for example, 10 gives "A" and the
				// entry "=0A".
				string strTemp = intCntr.ToString("X");
				mstrEncoded[intCntr] = "=" + strTemp.PadLeft(2, '0');
			}

			// 印字可能なASCII文字はそのままセット
			mstrEncoded[33] = "!";
			// Bytes 33 to 126 map to themselves, except 61. Space and tab stay escaped in the
			// table, and the encoder turns them back into literal characters wherever they do not
			// end a line.
			mstrEncoded[34] = "\"";
			mstrEncoded[35] = "#";
			mstrEncoded[36] = "$";
			mstrEncoded[37] = "%";
			mstrEncoded[38] = "&";
			mstrEncoded[39] = "'";
			mstrEncoded[40] = "(";
			mstrEncoded[41] = ")";
			mstrEncoded[42] = "*";
			mstrEncoded[43] = "+";
			mstrEncoded[44] = ",";
			mstrEncoded[45] = "-";
			mstrEncoded[46] = ".";
			mstrEncoded[47] = "/";
			mstrEncoded[48] = "0";
			mstrEncoded[49] = "1";
			mstrEncoded[50] = "2";
			mstrEncoded[51] = "3";
			mstrEncoded[52] = "4";
			mstrEncoded[53] = "5";
			mstrEncoded[54] = "6";
			mstrEncoded[55] = "7";
			mstrEncoded[56] = "8";
			mstrEncoded[57] = "9";
			mstrEncoded[58] = ":";
			mstrEncoded[59] = ";";
			mstrEncoded[60] = "<";
			// '=' marks escapes, so a literal one must itself be escaped to keep decoding
			// unambiguous.
			mstrEncoded[61] = "=3D";	// "=" だけは特別扱いの必要あり
			mstrEncoded[62] = ">";
			mstrEncoded[63] = "?";
			mstrEncoded[64] = "@";
			mstrEncoded[65] = "A";
			mstrEncoded[66] = "B";
			mstrEncoded[67] = "C";
			mstrEncoded[68] = "D";
			mstrEncoded[69] = "E";
			mstrEncoded[70] = "F";
			mstrEncoded[71] = "G";
			mstrEncoded[72] = "H";
			mstrEncoded[73] = "I";
			mstrEncoded[74] = "J";
			mstrEncoded[75] = "K";
			mstrEncoded[76] = "L";
			mstrEncoded[77] = "M";
			mstrEncoded[78] = "N";
			mstrEncoded[79] = "O";
			mstrEncoded[80] = "P";
			mstrEncoded[81] = "Q";
			mstrEncoded[82] = "R";
			mstrEncoded[83] = "S";
			mstrEncoded[84] = "T";
			mstrEncoded[85] = "U";
			mstrEncoded[86] = "V";
			mstrEncoded[87] = "W";
			mstrEncoded[88] = "X";
			mstrEncoded[89] = "Y";
			mstrEncoded[90] = "Z";
			mstrEncoded[91] = "[";
			mstrEncoded[92] = "\\";
			mstrEncoded[93] = "]";
			mstrEncoded[94] = "^";
			mstrEncoded[95] = "_";
			mstrEncoded[96] = "`";
			mstrEncoded[97] = "a";
			mstrEncoded[98] = "b";
			mstrEncoded[99] = "c";
			mstrEncoded[100] = "d";
			mstrEncoded[101] = "e";
			mstrEncoded[102] = "f";
			mstrEncoded[103] = "g";
			mstrEncoded[104] = "h";
			mstrEncoded[105] = "i";
			mstrEncoded[106] = "j";
			mstrEncoded[107] = "k";
			mstrEncoded[108] = "l";
			mstrEncoded[109] = "m";
			mstrEncoded[110] = "n";
			mstrEncoded[111] = "o";
			mstrEncoded[112] = "p";
			mstrEncoded[113] = "q";
			mstrEncoded[114] = "r";
			mstrEncoded[115] = "s";
			mstrEncoded[116] = "t";
			mstrEncoded[117] = "u";
			mstrEncoded[118] = "v";
			mstrEncoded[119] = "w";
			mstrEncoded[120] = "x";
			mstrEncoded[121] = "y";
			mstrEncoded[122] = "z";
			mstrEncoded[123] = "{";
			mstrEncoded[124] = "|";
			mstrEncoded[125] = "}";
			mstrEncoded[126] = "~";
		}
	}
}
