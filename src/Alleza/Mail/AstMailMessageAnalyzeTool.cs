/*
 * Provides stateless string helpers for reading and writing mail headers and bodies. They split a
 * header line at its first colon, pull a named parameter, find an RFC-style date, encode non-ASCII
 * text as one ISO-2022-JP Base64 encoded word, and decode B or Q encoded words. They also split
 * and re-encode address lists, dot-stuff and unstuff body lines, unfold header blocks, flatten
 * HTML to text and match mail addresses by regex. No instance fields exist, so one instance can be
 * shared. GetHeaderValue runs its result through ConvertToDecodedHeader, and
 * ConvertToEncodedAddressText splits entries with ConvertToAddressCommentArray before encoding
 * names with ConvertToEncodedHeader.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Alleza.Tool;

namespace Alleza.Mail
{
	/// <summary>
	/// AstMailMessageAnalyzeTool クラスは、メッセージの解析を行うクラスです。
	/// </summary>
	public class AstMailMessageAnalyzeTool
	{
		#region private member const variables

		/// <summary>改行を定数化</summary>
		private const string CRLF = "\r\n";

		/// <summary>ISO-2022-jp を定数化</summary>
		private const string iso_2022_jp = "iso-2022-jp";

		#endregion

		#region Constructor

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		public AstMailMessageAnalyzeTool()
		{
		}

		#endregion

		#region public GetHeaderName メソッド

		/// <summary>
		/// ヘッダー文字列よりヘッダー名だけを返します。
		/// </summary>
		/// <param name="header">ヘッダー文字列</param>
		/// <returns></returns>
		public string GetHeaderName( string header )
		{
			string retHeaderName = "";
			// Only the first colon counts, so "X-Time: 10:20" gives "X-Time". The name keeps its
			// case and any spaces before the colon, and a line with no colon gives "".
			int pos = header.IndexOf(":");
			if( pos >= 0 )
			{
				retHeaderName = header.Substring( 0, pos );
			}
			return retHeaderName;
		}

		#endregion

		#region public GetHeaderValue メソッド

		/// <summary>
		/// ヘッダー文字列よりヘッダー値だけを返します。
		/// </summary>
		/// <param name="header">ヘッダー文字列</param>
		/// <returns></returns>
		public string GetHeaderValue( string header )
		{
			string retHeaderValue = "";
			// Everything after the first colon is the value, trimmed and then decoded, so an
			// encoded Subject comes back as readable text; a line with no colon gives "".
			int pos = header.IndexOf(":");
			if( pos >= 0 )
			{
				retHeaderValue = header.Substring( pos + 1 ).Trim();
				retHeaderValue = ConvertToDecodedHeader( retHeaderValue );
			}
			return retHeaderValue;
		}

		#endregion

		#region public GetParameterValue メソッド

		/// <summary>
		/// ヘッダー文字列から指定した名前のパラメーター値を返します。
		/// </summary>
		/// <param name="header">ヘッダー文字列</param>
		/// <param name="parameterName">パラメーター名</param>
		/// <returns></returns>
		public string GetParameterValue( string header, string parameterName )
		{
			// The parameter name matches case-insensitively, then optional spaces around '=', then
			// either a double-quoted string or a run up to ';' or whitespace. For multipart/mixed;
			// boundary="abc" and "boundary", the captured group is "abc" with its quotes, which
			// the steps below strip.
			string pattern =
				"(?i)" + parameterName + @"\s*=\s*(""[^""]*""|[^;\s]+)";
			Regex re = new Regex( pattern );
			Match m = re.Match( header );
			string retParaValue = "";

			// With no match Value is empty and the method returns "".
			if( m.Value != "" )
			{
				try
				{
					// The value is the quoted string, or the text up to the ';' that ends it.
					string retText = m.Groups[ 1 ].Value;
					retText = retText.Trim();
					// This removes every double quote in the value, not only the enclosing pair.
					retText = retText.Replace( "\"", "" );

					retParaValue = retText;
				}
				catch
				{
					;
				}
			}

			return retParaValue;
		}

		#endregion

		#region public GetRfcDateText メソッド

		/// <summary>
		/// 文字列より RFC 形式の日付部分だけを返します。
		/// </summary>
		/// <param name="srcText">対象文字列</param>
		/// <returns></returns>
		public string GetRfcDateText( string srcText )
		{
			// The pattern accepts an optional weekday and comma, a one- or two-digit day, an
			// English month abbreviation and a two- or four-digit year. It then takes hh:mm with
			// optional :ss and an optional GMT, UT, JST or signed two- or four-digit offset, all
			// case-insensitive. The first such run anywhere in the text is returned, or "" when
			// there is none, so text after it, such as a parenthesised zone name, is left out.
			string pattern =
				@"(?i)"
				+ @"((Mon|Tue|Wed|Thu|Fri|Sat|Sun),\s+)?"
				+ @"\d{1,2}\s+"
				+ @"(Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec)\s+"
				+ @"(\d{4}|\d{2})\s+"			// YYYY | YY
				+ @"\d{2}:\d{2}(:\d{2})?"		// hh:mm | hh:mm:ss
				+ @"(\s+((GMT|UT|JST)|((\+|-)(\d{4}|\d{2}))))?";	// [+|-]hhmm

			Regex re = new Regex( pattern );
			return re.Match( srcText ).Value;
		}

		#endregion

		#region public ConvertToEncodedHeader メソッド

		/// <summary>
		/// ASCII文字以外は日本語にエンコードして返します。
		/// </summary>
		/// <param name="srcText">日本語を含む文字列</param>
		public string ConvertToEncodedHeader( string srcText )
		{
			string retEncodedStr;

			// Text whose characters are all at or below 127 is returned unchanged. Otherwise the
			// whole string becomes a single encoded word =?iso-2022-jp?B?<Base64 of the
			// ISO-2022-JP bytes>?=, never split into several words.
			if( IsAsciiCharOnly( srcText ) )
			{
				retEncodedStr = srcText;
			}
			else
			{
				byte[] bytes = Encoding.GetEncoding( iso_2022_jp ).GetBytes( srcText );
				retEncodedStr = "=?"
					+ iso_2022_jp
					+ "?B?"					// B-Base64
					+ Convert.ToBase64String( bytes )
					+ "?=";
			}

			return retEncodedStr;
		}

		/// <summary>
		/// ASCII文字列以外はデコードして返します。
		/// </summary>
		/// <param name="srcText">ASCII文字以外の文字列</param>
		/// <returns></returns>
		public string ConvertToDecodedHeader( string srcText )
		{
			string convertedText = srcText;

			// Each match is one encoded word =?charset?B-or-Q?text?=. The lazy quantifiers keep
			// several words in one value as separate matches and leave the text between them in
			// place.
			string pattern = @"(?i)=\?.+?\?(b|q)\?.+?\?=";
			Regex re = new Regex( pattern );
			MatchCollection mCol = re.Matches( srcText );

			try
			{
				for( int count = 0; count < mCol.Count; count++ )
				{
					string mainText = mCol[ count ].Value;
					string subText;

					string pattern2 = @"(?i)=\?.+?\?(b|q)\?";
					Regex re2 = new Regex( pattern2 );

					subText = re2.Match( mainText ).Value;

					// Splitting the prefix =?charset?B? on '?' gives an empty first item, then the
					// charset, then the encoding letter.
					string charset = subText.Split( '?' )[ 1 ];
					string encoding = subText.Split( '?' )[ 2 ];
					int subLen = subText.Length;
					// The payload sits between the prefix and the closing ?=, hence the extra 2.
					// For =?utf-8?B?QUJD?= (16 chars) the prefix is 10 chars, leaving 16-10-2 = 4
					// chars, QUJD.
					int mainLen = mainText.Length - subLen - 2;

					string srcPartText;
					srcPartText = mainText.Substring( subLen, mainLen );
					byte[] partBytes;

					if( encoding.ToLower() == "b" )
					{
						partBytes = Convert.FromBase64String( srcPartText );
					}
					else
					{
						// In Q encoding an underscore stands for a space, so it is turned back
						// before the quoted-printable decode done by AstQuotedPrintable.
						srcPartText = srcPartText.Replace( "_", " " );
						AstQuotedPrintable myQuotedPrintable =
							new AstQuotedPrintable();

						partBytes = myQuotedPrintable.DecodeToBytes( srcPartText );
					}

					// The charset named in the word picks the .NET encoding; an unknown name
					// throws and lands in the catch below.
					string convertedPartText =
						Encoding.GetEncoding( charset ).GetString( partBytes );

					// Replace swaps every copy of this encoded word in the text, so a repeated
					// word is fully decoded on its first pass.
					convertedText =
						convertedText.Replace( mCol[ count ].Value, convertedPartText );
				}
			}
			catch
			{	//	変換エラーの場合は呼び出し前の文字列を返す
				// A failure in any word also discards the words decoded before it, so the input
				// comes back exactly as given.
				convertedText = srcText;
			}

			return convertedText;
		}

		#endregion

		#region public ConvertToEncodedAddressText メソッド

		/// <summary>
		/// ASCII文字以外は日本語にエンコードして返します。
		/// </summary>
		/// <param name="srcText">日本語を含む文字列</param>
		/// <returns></returns>
		public string ConvertToEncodedAddressText( string srcText )
		{
			string convertedText = "";

			string pattern;
			Regex re;
			MatchCollection mCol;

			// An empty string has no entries (ConvertToAddressCommentArray returns null for it).
			string[] addressComments = ConvertToAddressCommentArray( srcText ) ?? new string[ 0 ];

			// 引用符付分離
			pattern = "\".*?\"|\\(.*?\\)";
			// Every double-quoted string and every parenthesised comment is collected, so angle
			// brackets inside them can be hidden before the <...> search below.
			re = new Regex( pattern );
			mCol = re.Matches( srcText );

			string langlebracket = Guid.NewGuid().ToString();
			string ranglebracket = Guid.NewGuid().ToString();

			for( int count = 0; count < mCol.Count; count++ )
			{
				string str = mCol[ count ].Value;
					str = str.Replace( "<", langlebracket );
					str = str.Replace( ">", ranglebracket );
				// The piece is masked in whichever comma-separated entry holds it.
				for( int entry = 0; entry < addressComments.Length; entry++ )
				{
					addressComments[ entry ] = addressComments[ entry ].Replace( mCol[ count ].Value, str );
				}
			}

			// Each comma-separated entry is rebuilt in one of three forms. Entries are joined with
			// a comma, CRLF and space, which makes a folded header continuation.
			for( int count = 0; count < addressComments.Length; count++ )
			{
				// グループ1
				// 表示名 <user@host.example>
				// ’表示名’ をグループ1に格納
				pattern = "<.*?>";
				re = new Regex( pattern );
				Match m = re.Match( addressComments[ count ] );
				// An angle address takes priority: the text before it is the display name. That
				// name keeps any surrounding quotes and, if non-ASCII, is encoded together with
				// them as a whole; the address follows unchanged after one space.
				if( m.Success )
				{
					int pos = addressComments[ count ].IndexOf( m.Value );

					string personalName = addressComments[ count ].Substring( 0, pos );
					personalName = personalName.Trim();
					personalName = personalName.Replace( langlebracket, "<" );
					personalName = personalName.Replace( ranglebracket, ">" );
					if( !IsAsciiCharOnly( personalName ) )
					{
						personalName = ConvertToEncodedHeader( personalName );
					}
					convertedText += personalName + " " + m.Value;
				}
				else
				{
					// グループ1以外は ( ) でくくれているものもある
					// user@host.example(表示名)

					pattern = @"\(.*?\)";
					re = new Regex( pattern );
					m = re.Match( addressComments[ count ] );
					if( m.Success )
					{
						int pos = addressComments[ count ].IndexOf( m.Value );
						string mailAddress;
						if( pos == 0 )
						{
							mailAddress = addressComments[ count ].Substring( m.Value.Length ).Trim();
						}
						else
						{
							mailAddress = addressComments[ count ].Substring( 0, pos ).Trim();
						}

						string comment = addressComments[ count ].Substring( pos, m.Value.Length );
						// Trim strips every leading and trailing parenthesis, not just one pair.
						comment = comment.Trim( new char[]{ '(', ')' } );
						comment = comment.Replace( langlebracket, "<" );
						comment = comment.Replace( ranglebracket, ">" );
						if( !IsAsciiCharOnly( comment ) )
						{
							comment = ConvertToEncodedHeader( comment );
						}
						convertedText += mailAddress + " (" + comment + ")";
					}
					else
					{
						// An entry with neither form, such as a bare address, is copied as it is,
						// without encoding.
						convertedText += addressComments[ count ];
					}
				}

				if( count < addressComments.Length - 1 )
				{
					convertedText += ",\r\n ";
				}
			}

			return convertedText;
		}

		#endregion

		#region public ConvertToSingleDotStart メソッド

		/// <summary>
		/// 文字列の先頭にある２つのドットを１つに変換します。
		/// また、文字列中で<CRLF>..と変換されている部分を<CRLF>.に戻します。
		/// </summary>
		/// <param name="srcText">ASCII文字以外の文字列</param>
		/// <returns></returns>
		public string ConvertToSingleDotStart( string srcText )
		{
			string convertedText = srcText;
			// This undoes the doubling that ConvertToDoubleDotStart adds: "..x" becomes ".x", and
			// each CRLF followed by two dots loses one dot. Only CRLF line breaks are recognised.
			if( convertedText.StartsWith( ".." ) )
			{
				convertedText = convertedText.Substring( 1 );
			}
			convertedText = convertedText.Replace( "\r\n..", "\r\n." );

			return convertedText;
		}

		#endregion

		#region public ConvertToDoubleDotStart メソッド

		/// <summary>
		/// 文字列の先頭にあるドットを２つに変換します。
		/// また、文字列中で<CRLF>.と変換されている部分を<CRLF>..に変換します。
		/// </summary>
		/// <param name="srcText">ASCII文字以外の文字列</param>
		/// <returns></returns>
		public string ConvertToDoubleDotStart( string srcText )
		{
			string convertedText = srcText;
			// All line endings are first reduced to a lone CR: CRLF collapses to CR, then any bare
			// LF also becomes CR. This lets one pattern find every line start, and the last step
			// expands each CR back to CRLF, so "a\n.b" becomes "a\r\n..b".
			convertedText = convertedText.Replace( CRLF, "\r" );
			// The first line has no preceding break, so its leading dot is doubled separately.
			if( convertedText.StartsWith( "." ) )
			{
				convertedText = "." + convertedText;
			}
			convertedText = convertedText.Replace( "\n", "\r" );
			convertedText = convertedText.Replace( "\r.", "\r.." );
			convertedText = convertedText.Replace( "\r", CRLF );

			return convertedText;
		}

		#endregion

		#region public TrimEndCRLF メソッド

		/// <summary>
		/// 文字列から最後の部分から<CRLF>を除去します。
		/// </summary>
		/// <param name="srcText">対象文字列</param>
		/// <returns></returns>
		public string TrimEndCRLF( string srcText )
		{
			string convertedText = srcText;

			// Each pass removes all trailing LFs, then all trailing CRs, and the loop repeats
			// while the text still ends in CRLF. "a\r\n\r\n" becomes "a\r\n" after one pass and
			// "a" after two, while an ending like "\n\r\n" leaves a lone "\n".
			while( convertedText.EndsWith( CRLF ) )
			{
				convertedText = convertedText.TrimEnd( '\n' );
				convertedText = convertedText.TrimEnd( '\r' );
			}

			return convertedText;
		}

		#endregion

		#region public ConvertToSingleLineHeader メソッド

		/// <summary>
		/// 文字列から<CRLF>＋スペースを１つの半角スペースに変換します。
		/// その後で、<CRLF>＋タブを１つの半角スペースに変換します。
		/// </summary>
		/// <param name="srcText">対象文字列</param>
		/// <returns></returns>
		public string ConvertToSingleLineHeader( string srcText )
		{
			string convertedText = srcText;

			// Only the CRLF is removed along with the fold character; further whitespace after it
			// stays, so "A:\r\n  b" becomes "A:  b".
			convertedText = convertedText.Replace( "\r\n ", " " );
			convertedText = convertedText.Replace( "\r\n\t", " " );

			return convertedText;
		}

		#endregion

		#region public ConvertToHeaders メソッド

		/// <summary>
		/// ヘッダー部の文字列を、折り返しを１行に戻したヘッダーの配列に変換します。
		/// </summary>
		/// <param name="srcText">ヘッダー部の文字列</param>
		/// <returns>"名前: 値" の配列(出現順、空の要素なし)</returns>
		public string[] ConvertToHeaders( string srcText )
		{
			// Unfolding first puts each header on one line, so splitting on CRLF yields one
			// element per header; blank or whitespace-only lines are skipped.
			string[] lines = ConvertToSingleLineHeader( srcText ).Split( new string[]{ CRLF }, StringSplitOptions.None );

			string[] retHeaders = new string[ 0 ];
			for( int count = 0; count < lines.Length; count++ )
			{
				if( lines[ count ].Trim() != "" )
				{
					// The result grows by one element per kept line through
					// AstArray.ConvertArrayLength. Input with no non-blank line returns an empty
					// array, not null.
					retHeaders = AstArray.ConvertArrayLength( retHeaders, retHeaders.Length + 1 );
					retHeaders[ retHeaders.Length - 1 ] = lines[ count ];
				}
			}

			return retHeaders;
		}

		#endregion

		#region public ConvertHtmlToNormalText メソッド

		/// <summary>
		/// Html文字列を普通のテキストに変換します。
		/// </summary>
		/// <param name="srcHTML">Html文字列</param>
		/// <returns></returns>
		public string ConvertHtmlToNormalText( string srcHTML )
		{
			string convertedText = srcHTML;

			// Source line breaks are removed here, before the break-marking tags are turned into
			// CRLF, so only those tags produce line breaks in the output.
			convertedText = convertedText.Replace( CRLF, "" );
			convertedText = convertedText.Replace( "\r", "" );
			convertedText = convertedText.Replace( "\n", "" );

			string pattern = @"\s{2,}";
			Regex re = new Regex( pattern );
			// Runs of two or more whitespace characters collapse to one space; a single tab or
			// space is kept.
			convertedText = re.Replace( convertedText, " " );

			pattern = "<.*?>";
			re = new Regex( pattern );
			// Tags are collected before </td> is replaced, so when the loop reaches a </td> match
			// it finds nothing left to replace and cells stay tab-separated.
			MatchCollection mCol = re.Matches( convertedText );

			convertedText = convertedText.Replace( "</td>", "\t" );

			for( int count = 0; count < mCol.Count; count++ )
			{
				// The lowercased tag text must match exactly, so <BR> counts as a break but <br/>
				// or <p class=x> is removed like any other tag. Replace then removes every copy
				// with the same spelling at once.
				switch( mCol[ count ].Value.ToLower() )
				{
					case "<br>":
					case "<p>":
					case "</p>":
					case "<div>":
					case "</div>":
					case "</tr>":
					case "<li>":
						convertedText = convertedText.Replace( mCol[ count ].Value, CRLF );
						break;
					default:
						convertedText = convertedText.Replace( mCol[ count ].Value, "" );
						break;
				}
			}

			// Entities are decoded last so that a decoded "&lt;" is not mistaken for a tag.
			convertedText = HttpUtility.HtmlDecode( convertedText );

			return convertedText;
		}

		#endregion

		#region public ConvertToAddressCommentArray メソッド

		/// <summary>
		/// 受取人区切りで " " で囲まれた部分を除いて ',' で区切り配列へ格納して返します。
		/// </summary>
		/// <param name="srcText">対象文字列</param>
		/// <returns></returns>
		public string[] ConvertToAddressCommentArray( string srcText )
		{
			string[] retStr = null;

			// An empty string returns null; any other input, even one without a comma, gives at
			// least one element.
			if( srcText != "" )
			{
				string pattern = "\".*?\"";
				Regex re = new Regex( pattern );
				MatchCollection mCol = re.Matches( srcText );

				string commamarks = Guid.NewGuid().ToString();

				// 引用符付きのリテラルはカンマを置き換え
				for( int count = 0; count < mCol.Count; count++ )
				{
					string str = mCol[ count ].Value;
						str = str.Replace( ",", commamarks );
					srcText = srcText.Replace( mCol[ count ].Value, str );
				}

				string[] strs = srcText.Split( ',' );
				for( int count = 0; count < strs.Length; count++ )
				{
					string str = strs[ count ].Trim();
						str = str.Replace( commamarks, "," );
					strs[ count ] = str;
				}

				retStr = strs;
			}

			return retStr;
		}

		#endregion

		#region public GetMailAddressArray メソッド

		/// <summary>
		/// 文字列の中で、正規表現パターンで言うメールアドレスの
		/// 部分を配列で返します
		/// </summary>
		/// <param name="srcText">対象文字列</param>
		/// <returns></returns>
		public string[] GetMailAddressArray( string srcText )
		{
			string[] retAddresses = null;

			// [\w.-]+\@([\w-]+\.)+\w+
			string pattern = @"[\w.-]+\@([\w-]+\.)+\w+";
			// A match is word characters, dots and hyphens, then @, then one or more dot-ended
			// labels and a final word run. Text with no match returns null, not an empty array.
			Regex re = new Regex( pattern );
			MatchCollection mCol = re.Matches( srcText );

			int count = mCol.Count;
			if( count > 0 )
			{
				retAddresses = new string[ count ];
				for( int i = 0; i < count; i++ )
				{
					retAddresses[ i ] = mCol[ i ].Value;
				}
			}

			return retAddresses;
		}

		#endregion

		#region public IsMailAddress メソッド

		/// <summary>
		/// 文字列が正規表現パターン上、メールアドレスならば true を、
		/// そうでなければ false を戻します。
		/// </summary>
		/// <param name="srcText">対象文字列</param>
		/// <returns></returns>
		public bool IsMailAddress( string srcText )
		{
			bool ret = false;

			// [\w.-]+\@([\w-]+\.)+\w+
			string pattern = @"[\w.-]+\@([\w-]+\.)+\w+";
			Regex re = new Regex( pattern );
			Match m = re.Match( srcText );
			if( m.Success && m.Value.Length == srcText.Length )
			{
				ret = true;
			}

			return ret;
		}

		#endregion

		#region public IsAsciiCharOnly メソッド

		// ASCII文字だけが含まれているかどうかをチェック
		public bool IsAsciiCharOnly( string srcText )
		{
			bool ret = true;

			// UTF-16 code units are checked one by one, so any unit above 127 makes the result
			// false; an empty string is true.
			for ( int i = 0; i < srcText.Length; i++ )
			{
				int charValue = srcText[i];
				if ( charValue > 127 )
				{
					ret = false;
					break;
				}
			}

			return ret;
		}

		#endregion
	}
}
