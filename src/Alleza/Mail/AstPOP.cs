/*
 * Runs a POP3 client session over one TCP connection. Connect opens the socket and logs in with
 * USER and PASS. After that, the message count, the LIST lines and single messages can be fetched,
 * and Close ends the session with QUIT. Every command goes out as ASCII through SendCommand.
 * Replies come back through ReceiveResponse for one-line status replies, or through
 * ReceiveMultiLineResponse for dot-terminated listings and message text, and both decode as
 * iso-2022-jp. The TcpClient and its stream are shared state set by Connect and cleared by Close;
 * while the stream is null, sends are skipped and reads return an empty string, so commands issued
 * outside a session fail their +OK checks.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace Alleza.Mail
{
	/// <summary>
	/// AstPOP の概要の説明です。
	/// </summary>
	public class AstPOP
	{
		private const string CRLF = "\r\n";
		private const string iso_2022_jp = "iso-2022-jp";

		// コネクションオブジェクト
		private TcpClient mTC;

		// ネットワークストリームオブジェクト
		private NetworkStream mNS;

		private string mstrServer = "";
		// POP サーバー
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
		/// Defaults to 110, the standard POP3 port.
		/// </summary>
		private int mintPort = 110;
		// ポート番号
		public int Port
		{
			get	{ return mintPort;	}
			set	{ mintPort = value;	}
		}

		/// <summary>
		/// Milliseconds, copied to both the send and receive timeouts of the TcpClient only when
		/// Connect creates it, so a change takes effect at the next Connect.
		/// </summary>
		private int mintTimeout = 30000;
		// タイムアウト値
		public int Timeout
		{
			get	{ return mintTimeout;	}
			set	{ mintTimeout = value;	}
		}

		/// <summary>
		/// When false, ReceiveMessage sends DELE for each message it retrieved with a +OK reply.
		/// </summary>
		private bool mblnLeaveMessage = true;
		// メッセージを残すかどうかのフラグ
		public bool LeaveMessage
		{
			get	{ return mblnLeaveMessage;	}
			set	{ mblnLeaveMessage = value;	}
		}

		//---------------------------------------------------------------------
		// コンストラクタ
		//---------------------------------------------------------------------
		public AstPOP()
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
				// Close releases the client created above and clears both fields, so later calls
				// see no stream.
				Close();
				return false;
			}

			// 応答内容の検査
			wkResponse = ReceiveResponse();
			// Failures are recorded rather than returned, so USER and PASS are still sent after a
			// rejected greeting, and the result is false if any of the three replies lacks +OK.
			if( !wkResponse.StartsWith("+OK") )
			{
				ret = false;
			}
			// ユーザーコマンド送信
			SendCommand( "USER " + mstrUserId + CRLF );
			wkResponse = ReceiveResponse();
			if( !wkResponse.StartsWith("+OK") )
			{
				ret = false;
			}
			// パスワードコマンド送信
			SendCommand( "PASS " + mstrPassword + CRLF );
			wkResponse = ReceiveResponse();
			if( !wkResponse.StartsWith("+OK") )
			{
				ret = false;
			}

			// エラーならQUITコマンドで戻す
			if( !ret )
			{
				// Only QUIT is sent here; the socket and the mTC and mNS fields stay set until
				// Close is called.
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

			// POP3 applies DELE marks only when the session ends with QUIT. The command is skipped
			// when no stream exists, and a failed QUIT still closes the client.
			try
			{
				SendCommand( "QUIT\r\n" );
				mTC.Close();
			}
			catch
			{
				// Calling Close with no client (no prior Connect) makes mTC.Close throw a null
				// reference, which lands here and yields false; the QUIT send was already skipped
				// because mNS is null.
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
		// メッセージ数取得
		//---------------------------------------------------------------------
		// 正常：　メッセージ数
		// 異常：　-1
		//---------------------------------------------------------------------
		public int GetMessageCount()
		{
			int count = 0;
			string strRetData = "";

			SendCommand( "STAT\r\n" );
			strRetData = ReceiveResponse();
			// STAT answers "+OK count size", so the second space-separated field is the count;
			// e.g. "+OK 3 4521" gives 3.
			if( strRetData.StartsWith("+OK") )
			{
				// 応答内容の検査
				count = Int32.Parse( strRetData.Split(' ')[1] );
			}
			else
			{
				count = -1;
			}
			return count;
		}
		
		//---------------------------------------------------------------------
		// メッセージ一覧取得
		//---------------------------------------------------------------------
		// 正常：　メッセージ一覧
		// 異常：　null
		//---------------------------------------------------------------------
		public string[] GetMessageList()
		{
			string[] ret = null;
			string strRetData = "";
			int msgCount = 0;

			// メッセージ数取得
			msgCount = GetMessageCount();
			// A mailbox with zero messages and an error from STAT both give null.
			if( msgCount > 0)
			{
				// メッセージ一覧取得
				SendCommand("LIST" + CRLF);
				// 1024 is only the starting chunk size; the helper keeps reading until the closing
				// dot line.
				strRetData = ReceiveMultiLineResponse(1024);

				// 応答内容の検査
				if (strRetData.StartsWith("+OK"))
				{
					ret = new string[msgCount];
					// After CRLF is folded to CR and split, index 0 is the status line and each
					// later entry is one "num size" line, so entry i comes from temp[i + 1]; e.g.
					// "+OK\r\n1 120\r\n2 300\r\n.\r\n" yields "1 120" and "2 300".
					string strRetDataLf = strRetData.Replace( CRLF, "\r" );
					string[] temp = strRetDataLf.Split('\r');
					for (int i = 0; i < msgCount; i++)
					{
						ret[i] = temp[i + 1];
					}
				}
				else
				{
					ret = null;
				}

			}
			else
			{
				ret = null;
			}
			return ret;
		}

		//---------------------------------------------------------------------
		// メッセージ受信処理
		//---------------------------------------------------------------------
		public string ReceiveMessage(int targetNum)
		{
			string ret = "";
			string retMessage = "";
			int buffSize = 1024;
			// The per-message LIST reply supplies the octet size, used only to choose the read
			// chunk size for RETR.
			SendCommand("LIST " + targetNum.ToString() + CRLF);
			ret = ReceiveResponse();

			// 応答内容の検査
			if (ret.StartsWith("+OK"))
			{
				// メッセージサイズの抽出
				try
				{
					// For "+OK 2 300" the third field gives 300; a missing or non-numeric field
					// throws into the empty catch and keeps 1024.
					int msgSize = Int32.Parse( ret.Split(' ')[2] );
					if( msgSize > 0 )
					{
						buffSize = msgSize;
					}
				}
				catch
				{}
			}

			// メッセージ取得
			SendCommand("RETR " + targetNum.ToString() + CRLF);
			ret = ReceiveMultiLineResponse(buffSize);

			// 応答内容の検査
			if (ret.StartsWith("+OK"))
			{
				// ヘッダー部		[+OK 43186 octets\r\n] を切り取る
				int iStrPos = ret.IndexOf(CRLF);
				// Drops the "+OK ..." status line and its CRLF, so the text starts at the first
				// header line.
				ret = ret.Substring(iStrPos + CRLF.Length);

				// フッター部		[\r\n.\r\n] を切り取る
				int iCutLen = CRLF.Length + CRLF.Length + 1;
				// CRLF + CRLF + 1 is 5, the length of "\r\n.\r\n"; e.g. a 105-character remainder
				// keeps its first 100.
				retMessage = ret.Substring(0, ret.Length - iCutLen);

				// メッセージを削除する
				if( !mblnLeaveMessage )
				{
					SendCommand( "DELE " + targetNum.ToString() + CRLF );
					// The DELE reply is read so the next reply lines up with the next command; its
					// status is not checked.
					ReceiveResponse();
				}
			}
			else
			{
				retMessage = "";
			}

			return retMessage;
		}

		//---------------------------------------------------------------------
		// コマンド送信補助
		//---------------------------------------------------------------------
		private void SendCommand(string command)
		{
			// Writes the command as ASCII bytes with no line ending added, so each caller appends
			// its own CRLF.
			if( mNS == null )
			{
				return;
			}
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
			do
			{
				// Pumps the Windows message queue before each blocking read, so a calling form
				// keeps handling events during a slow reply.
				Application.DoEvents();
				i = mNS.Read(buff, 0, buff.Length);
				// A zero-byte read means the server closed the connection, and whatever text has
				// arrived is returned; a timeout instead throws from Read.
				if( i <= 0 )
				{
					break;
				}
				retMessage += enc.GetString(buff, 0, i);
			}
			// 改行が見つかるまでループして受信処理を続ける。
			while (!retMessage.EndsWith(CRLF));
			return retMessage;
		}

		private string ReceiveMultiLineResponse(int buffSize)
		{
			if( mNS == null )
			{
				return "";
			}
			int chunkSize = buffSize;
			// A non-positive size, or one larger than the socket receive buffer, falls back to
			// ReceiveBufferSize; e.g. a 43186-octet message with an 8192-byte buffer is read in
			// chunks of up to 8192.
			if( chunkSize <= 0 || chunkSize > mTC.ReceiveBufferSize )
			{
				chunkSize = mTC.ReceiveBufferSize;
			}
			// The bytes are kept and decoded once, as a whole, so a shifted kanji run split
			// between two reads is decoded as one. The ends that stop the loop are ASCII, so only
			// those bytes are read on each pass.
			MemoryStream received = new MemoryStream(chunkSize);
			string head = "";
			string tail = "";
			int i;
			byte[] buff = new byte[chunkSize];
			Encoding enc = Encoding.GetEncoding( iso_2022_jp );
			do
			{
				Application.DoEvents();
				i = mNS.Read(buff, 0, buff.Length);
				if( i <= 0 )
				{
					break;
				}
				received.Write(buff, 0, i);
				int length = (int)received.Length;
				// GetBuffer returns the stream's backing array, which can be longer than the data,
				// so each slice is bounded by Length: the first four bytes are checked for "-ERR"
				// and the last five for "\r\n.\r\n", and for a 3-byte total the tail slice is
				// bytes 0 to 2.
				head = Encoding.ASCII.GetString(received.GetBuffer(), 0, Math.Min(length, 4));
				tail = Encoding.ASCII.GetString(received.GetBuffer(), Math.Max(0, length - 5), Math.Min(length, 5));
			}
			// ピリオドのみの行が見つかるまでループして受信処理を続ける。
			// 否定応答(-ERR)は１行で終わる。
			while (!(tail.EndsWith( CRLF + "." + CRLF )) && !(head.StartsWith("-ERR") && tail.EndsWith(CRLF)));
			// 全角文字列が変換できるように iso-2022-jp で文字列に変換する。
			return enc.GetString(received.GetBuffer(), 0, (int)received.Length);
		}

		//---------------------------------------------------------------------
		// APOP認証応答値取得
		//---------------------------------------------------------------------
		private string GetApopResponse(string challenge)
		{
			// Hashes the challenge bytes, taken in the system default encoding, with MD5 and
			// returns 32 lowercase hex digits after removing the dashes that BitConverter puts
			// between bytes.
			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] source = Encoding.Default.GetBytes( challenge );
			byte[] hash = md5.ComputeHash( source );
			string output = BitConverter.ToString( hash );
			output = output.Replace( "-", "" ).ToLower();
			return output;
		}
	}
}
