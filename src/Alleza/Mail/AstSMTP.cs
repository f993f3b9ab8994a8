/*
 * Sends one mail message over SMTP. Connect opens a TCP connection, checks the 220 greeting and
 * sends HELO with the local host name. SendMessage parses the raw text with AstMailMessageReader
 * and takes addresses from its From, To, Cc and Bcc headers. It then runs MAIL FROM, one RCPT TO
 * per address, DATA and the message text, and Close ends with QUIT. Commands go out as ASCII
 * through SendCommand, and ReceiveResponse reads each reply up to its final line. The TcpClient
 * and stream fields are set by Connect and cleared by Close; while the stream is null, sends are
 * skipped and replies read as empty, failing every status check.
 */
using System;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Alleza.Mail
{
	/// <summary>
	/// AstSMTP の概要の説明です。
	/// </summary>
	public class AstSMTP
	{
		private const string CRLF = "\r\n";
		private const string iso_2022_jp = "iso-2022-jp";

		// コネクションオブジェクト
		private TcpClient mTC;

		// ネットワークストリームオブジェクト
		private NetworkStream mNS;

		private string mstrServer = "";
		// SMTP サーバー
		public string Server
		{
			get	{ return mstrServer;	}
			set	{ mstrServer = value;	}
		}

		private string mstrUserId = "";
		// ユーザーID
		public string UserId
		{
			get	{ return mstrUserId;	}
			set	{ mstrUserId = value;	}
		}

		private string mstrPassword = "";
		// パスワード
		public string Password
		{
			get	{ return mstrPassword;	}
			set	{ mstrPassword = value;	}
		}

		/// <summary>
		/// Defaults to 25, the standard SMTP port.
		/// </summary>
		private int mintPort = 25;
		// ポート番号
		public int Port
		{
			get	{ return mintPort;	}
			set	{ mintPort = value;	}
		}

		/// <summary>
		/// Milliseconds, applied to the TcpClient send and receive timeouts only when Connect
		/// creates it.
		/// </summary>
		private int mintTimeout = 30000;
		// タイムアウト値
		public int Timeout
		{
			get	{ return mintTimeout;	}
			set	{ mintTimeout = value;	}
		}

		//---------------------------------------------------------------------
		// コンストラクタ
		//---------------------------------------------------------------------
		public AstSMTP()
		{
		}

		//---------------------------------------------------------------------
		// 接続処理
		//---------------------------------------------------------------------
		public bool Connect()
		{
			bool ret = true;
			string wkResponse;

			// サーバー未指定ならエラー
			if( mstrServer == "" )
			{
				return false;
			}

			// サーバー接続
			mTC = new TcpClient();
			mTC.ReceiveTimeout = mintTimeout;
			mTC.SendTimeout = mintTimeout;
			try
			{
				mTC.Connect( mstrServer, mintPort );
				mNS = mTC.GetStream();
			}
			catch
			{
				Close();
				return false;
			}

			// 応答内容の検査
			wkResponse = ReceiveResponse();
			// A bad greeting is recorded and HELO is still sent; the result is false if either
			// reply has the wrong code.
			if( !wkResponse.StartsWith("220") )
			{
				ret = false;
			}
			// HELOコマンド送信
			SendCommand( "HELO " + System.Net.Dns.GetHostName() + CRLF );
			wkResponse = ReceiveResponse();
			if( !wkResponse.StartsWith("250") )
			{
				ret = false;
			}

			// エラーならQUITコマンドで戻す
			if( !ret )
			{
				// Only QUIT is sent here; the socket and fields remain set until Close.
				SendCommand( "QUIT\r\n" );
			}
			// 終了
			return ret;
		}

		//---------------------------------------------------------------------
		// 切断処理
		//---------------------------------------------------------------------
		public bool Close()
		{
			bool ret = true;

			try
			{
				SendCommand( "QUIT\r\n" );
				mTC.Close();
			}
			catch
			{
				// With no client, mTC.Close throws a null reference that ends here, so the result
				// is false.
				ret = false;
			}
			finally
			{
				mNS = null;
				mTC = null;
			}

			// 終了
			return ret;
		}

		//---------------------------------------------------------------------
		// Eメール送信処理
		//---------------------------------------------------------------------
		public bool SendMessage( string message )
		{
			// An empty message fails at once, before any command is sent.
			if( message == "" )
			{
				return false;
			}
			bool ret = true;
			string wkResponse = "";

			// 処理対象となるMailMessageを設定
			AstMailMessageReader mMessage = new AstMailMessageReader( message );

			// 送信先、Bcc等の設定を取得
			string From = mMessage.MessageHeader.From;
			string To = mMessage.MessageHeader.To;
			string Cc = mMessage.MessageHeader.Cc;
			string Bcc = mMessage.MessageHeader.Bcc;
			// Eメールアドレスを検索するための正規表現
			string ptn = @"[\w.-]+@([\w.-]+\.)+\w+";

			// フロムアドレス取得
			Regex rg = new Regex( ptn );
			// Only the first match in From is used; if From has none, mc.Value is empty and the
			// command goes out as "MAIL FROM:<>".
			Match mc = rg.Match( From );

			// Toアドレスのアドレスを検索
			MatchCollection toMatches = rg.Matches( To );

			// Ccアドレスのアドレスを検索
			MatchCollection ccMatches = rg.Matches( Cc );

			// Bccアドレスのアドレスを検索
			MatchCollection bccMatches = rg.Matches( Bcc );

			// ヘッダー情報を取得
			string[] headers = mMessage.MessageHeader.Headers;
			// With no headers the method fails before any SMTP command is sent.
			if( headers == null )
			{
				return false;
			}

			// Bcc の送信先が他の受信者に見えないように Bcc ヘッダーは除く。
			string wkHeaderData = "";
			for (int i = 0; i < headers.Length; i++)
			{
				// Lowercasing makes the test match "Bcc:", "BCC:" and "bcc:" alike, and each kept
				// header gets its CRLF back.
				if( !( headers[i].ToLower().StartsWith("bcc:")) )
				{
					wkHeaderData = wkHeaderData + headers[i] + CRLF;
				}
			}

			// サーバーに送信可能なメッセージに変換する

			// BODY部の取得
			string mBodyMessage = mMessage.MessageBody.SrcText;

			// 正常に送れないらしいので、
			// DATA部に、ピリオドが存在したらその後ろは、送らない
			int lastPos = mBodyMessage.IndexOf ("\r\n.\r\n");
			// Everything from the first CRLF.CRLF onward is dropped, because that sequence would
			// end DATA early; e.g. the body "a\r\n.\r\nb" is sent as "a", and a body "x\r\n."
			// loses the dot and the line break and becomes "x".
			if (lastPos >= 0)
			{
				mBodyMessage = mBodyMessage.Substring( 0, lastPos );
			}
			else if (mBodyMessage.EndsWith("\r\n."))
			{
				mBodyMessage = mBodyMessage.TrimEnd('.');
				mBodyMessage = mBodyMessage.TrimEnd('\n');
				mBodyMessage = mBodyMessage.TrimEnd('\r');
			}

			// ヘッダー部と本文を結合
			string mHeaderMessage = wkHeaderData + CRLF + mBodyMessage;

			// サーバーに送信可能なバイト型に変換
			byte[] srcData = Encoding.Default.GetBytes( mHeaderMessage );
			byte[] enc = Encoding.Convert( Encoding.Default, Encoding.GetEncoding( iso_2022_jp ), srcData );
			string strTargetMessage = Encoding.ASCII.GetString( enc );

			try
			{
				// 送信処理開始

				// 送信元アドレス
				SendCommand("MAIL FROM:<" + mc.Value + ">" + CRLF);
				// 応答内容の検査
				wkResponse = ReceiveResponse();
				// A rejected step marks the result, and the remaining commands still run up to
				// DATA; the text is sent only when DATA is accepted.
				if( !wkResponse.StartsWith("250") )
				{
					ret = false;
				}

				// TOアドレス
				for ( int i=0; i<toMatches.Count; i++ )
				{
					// Each To, Cc and Bcc match gets its own RCPT TO, so an address listed twice
					// is sent twice.
					SendCommand( "RCPT TO:<" + toMatches[i].Value + ">" + CRLF );
					// 応答内容の検査
					wkResponse = ReceiveResponse();
					if( !wkResponse.StartsWith("250") )
					{
						ret = false;
					}
				}

				// CCアドレス
				for ( int i=0; i<ccMatches.Count; i++ )
				{
					SendCommand( "RCPT TO:<" + ccMatches[i].Value + ">" + CRLF );
					// 応答内容の検査
					wkResponse = ReceiveResponse();
					if( !wkResponse.StartsWith("250") )
					{
						ret = false;
					}
				}

				// BCCアドレス
				for ( int i=0; i<bccMatches.Count; i++ )
				{
					SendCommand( "RCPT TO:<" + bccMatches[i].Value + ">" + CRLF );
					// 応答内容の検査
					wkResponse = ReceiveResponse();
					if( !wkResponse.StartsWith("250") )
					{
						ret = false;
					}
				}

				// DATAコマンド送信
				SendCommand("DATA" + CRLF);
				// 応答内容の検査
				wkResponse = ReceiveResponse();
				if( !wkResponse.StartsWith("354") )
				{
					// A refused DATA returns at once without sending the text, and the session is
					// left for Close.
					return false;
				}

				// メール本文データ送信
				SendCommand(strTargetMessage + CRLF + "." + CRLF);
				// 応答内容の検査
				wkResponse = ReceiveResponse();
				if( !wkResponse.StartsWith("250") )
				{
					ret = false;
				}
			}
			catch
			{
				// Socket errors such as a timeout in any step end here as false.
				ret = false;
			}

			return ret;
		}

		//---------------------------------------------------------------------
		// コマンド送信補助
		//---------------------------------------------------------------------
		private void SendCommand(string command)
		{
			if( mNS == null )
			{
				return;
			}

			// Encodes the command as ASCII with no line ending added; each caller supplies its own
			// CRLF.
			Encoding enc = Encoding.ASCII;
			byte[] buff = enc.GetBytes(command);
			mNS.Write(buff, 0, buff.Length);
		}

		//---------------------------------------------------------------------
		// コマンド応答補助
		//---------------------------------------------------------------------
		private string ReceiveResponse()
		{
			if( mNS == null )
			{
				return "";
			}
			string retMessage = "";
			int i;
			byte[] buff = new byte[1024];
			Encoding enc = Encoding.GetEncoding( iso_2022_jp );
			// Reading stops once the text ends in CRLF and its last line is not a continuation.
			// For example, "250-host\r\n250 OK\r\n" stops, while "250-host\r\n" keeps reading. The
			// regex can only match the final line, because $ anchors at the end and .* cannot
			// cross a line feed.
			do
			{
				// Pumps the Windows message queue before each blocking read, so a calling form
				// stays responsive.
				Application.DoEvents();
				i = mNS.Read(buff, 0, buff.Length);
				if( i <= 0 )
				{
					break;
				}
				retMessage += enc.GetString(buff, 0, i);
			}
			// 改行が見つかるまでループして受信処理を続ける。
			// 複数行の応答("250-...")は最終行("250 ...")まで受信する。
			while (!retMessage.EndsWith(CRLF) || Regex.IsMatch(retMessage, @"(^|\n)\d{3}-.*\r\n$"));
			return retMessage;
		}

		//---------------------------------------------------------------------
		// CRAM-MD5認証応答値取得
		//---------------------------------------------------------------------
		private string GetCramMd5Response(string challenge)
		{
			// Computes HMAC-MD5 by hand. The password is XORed into 64-byte inner (0x36) and outer
			// (0x5C) pads, then the inner pad plus the Base64-decoded challenge is hashed, and the
			// outer pad plus that 16-byte hash is hashed again.
			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] digest = System.Convert.FromBase64String(challenge);

			byte[] secret = Encoding.ASCII.GetBytes(mstrPassword);
			byte[] ipad = new Byte[64];
			byte[] opad = new Byte[64];
			for (int i=0; i<64; i++)
			{
				ipad[i] = 0x36;
				opad[i] = 0x5C;
			}
			for (int i=0; i<secret.Length; i++)
			{
				ipad[i] = (byte)( ipad[i] ^ secret[i] );
				opad[i] = (byte)( opad[i] ^ secret[i] );
			}

			byte[] temp = new Byte[ipad.Length+digest.Length];
			Array.Copy( ipad, 0, temp, 0, ipad.Length );
			Array.Copy( digest, 0, temp, ipad.Length, digest.Length );
			byte[] kipdDigest = md5.ComputeHash(temp);
			byte[] temp2 = new Byte[opad.Length+kipdDigest.Length];
			Array.Copy( opad, 0, temp2, 0, opad.Length );
			Array.Copy( kipdDigest, 0, temp2, opad.Length, kipdDigest.Length );
			byte[] temp3 = md5.ComputeHash( temp2 );

			string outData = "";
			for (int i=0; i<temp3.Length; i++)
			{
				// ToString("X") drops a leading zero, so PadLeft restores two digits; e.g. 0x0A
				// becomes "A", then "0a".
				string wkData = temp3[i].ToString( "X" );
				wkData = wkData.PadLeft( 2, '0' ).ToLower();
				outData = outData + wkData;
			}

			// The reply is the user id, a space and the 32 hex digits, Base64-encoded as a whole.
			string response = mstrUserId + " " + outData;
			byte[] responseByte = Encoding.ASCII.GetBytes(response);
			string base64Response = System.Convert.ToBase64String(responseByte);
			
			return base64Response;
		}
	}
}
