/*
 * Builds the text of an outgoing MIME message from an editable header model and body model, and
 * can first fill those models from a received message. Constructing with a message string runs
 * AstMailMessageReader over it and copies recognised headers into the header properties. Other
 * headers are kept verbatim, the first part's body becomes Body and later parts are appended as
 * raw part text. GetMessage writes headers in a fixed order with non-ASCII text encoded, then
 * either one ISO-2022-JP text/plain body or a multipart/mixed body built from the parts, with
 * line-start dots doubled. The body model keeps Parts[0] in step with Body whenever parts exist,
 * and one static analyzer serves the writer and its nested classes.
 */
using System;
using System.Text;
using System.IO;
using Alleza.Tool;

namespace Alleza.Mail
{
	/// <summary>
	/// AstMailMessageWriter クラスは、メッセージの生成を行うクラスです。
	/// </summary>
	public class AstMailMessageWriter
	{
		#region private member variables

		/// <summary>改行を定数化</summary>
		private const string CRLF = "\r\n";

		/// <summary>ISO-2022-jp を定数化</summary>
		private const string iso_2022_jp = "iso-2022-jp";

		/// <summary>解析ツールクラス</summary>
		private static AstMailMessageAnalyzeTool sMMAT = new AstMailMessageAnalyzeTool();

		/// <summary>メッセージヘッダー</summary>
		private AstMessageHeader mclsMessageHeader = new AstMessageHeader();

		/// <summary>メッセージボディー</summary>
		private AstMessageBody mclsMessageBody = new AstMessageBody();

		#endregion

		#region Constructor

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		public AstMailMessageWriter()
		{
		}

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="srcMessage">受信したMIMEフォーマットのメッセージ</param>
		public AstMailMessageWriter( string srcMessage )
		{
			SetupMessage( srcMessage );
		}

		#endregion

		#region public MessageHeader プロパティ

		/// <summary>
		/// メッセージヘッダーを取得します。
		/// </summary>
		public AstMessageHeader MessageHeader
		{
			get
			{
				return mclsMessageHeader;
			}
		}

		#endregion

		#region public MessageBody プロパティ

		/// <summary>
		/// メッセージボディーを取得します。
		/// </summary>
		public AstMessageBody MessageBody
		{
			get
			{
				return mclsMessageBody;
			}
		}

		#endregion

		#region public メッセージ組立メソッド

		/// <summary>
		/// MIMEフォーマットで組み立てられたメッセージを取得します。
		/// </summary>
		/// <returns>メッセージ全文を返します</returns>
		public string GetMessage()
		{
			string mstrHeader = "";
			string mstrBody = "";
			string mstrSrcText = "";
			string strRet = "";
			// A new GUID is the default boundary, so two calls on the same message give different
			// boundaries. An additional Content-Type header with a boundary parameter replaces it
			// below.
			string mstrBoundary = Guid.NewGuid().ToString() ;	// MIME boundary

			// Each header is written only when its property is non-empty, in the order shown here.
			// Address headers go through ConvertToEncodedAddressText and Subject through
			// ConvertToEncodedHeader, while Date and the message-id headers are copied raw.
			if( mclsMessageHeader.Date != "" )
			{
				mstrHeader += "Date: " + mclsMessageHeader.Date + CRLF;
			}
			if( mclsMessageHeader.From != "" )
			{
				mstrSrcText = sMMAT.ConvertToEncodedAddressText( mclsMessageHeader.From );
				mstrHeader += "From: " + mstrSrcText + CRLF;
			}
			if( mclsMessageHeader.Subject != "" )
			{
				mstrSrcText = sMMAT.ConvertToEncodedHeader( mclsMessageHeader.Subject );
				mstrHeader += "Subject: " + mstrSrcText + CRLF;
			}
			if( mclsMessageHeader.Sender != "" )
			{
				mstrSrcText = sMMAT.ConvertToEncodedAddressText( mclsMessageHeader.Sender );
				mstrHeader += "Sender: " + mstrSrcText + CRLF;
			}
			if( mclsMessageHeader.To != "" )
			{
				mstrSrcText = sMMAT.ConvertToEncodedAddressText( mclsMessageHeader.To );
				mstrHeader += "To: " + mstrSrcText + CRLF;
			}
			if( mclsMessageHeader.Cc != "" )
			{
				mstrSrcText = sMMAT.ConvertToEncodedAddressText( mclsMessageHeader.Cc );
				mstrHeader += "Cc: " + mstrSrcText + CRLF;
			}
			if( mclsMessageHeader.Bcc != "" )
			{
				mstrSrcText = sMMAT.ConvertToEncodedAddressText( mclsMessageHeader.Bcc );
				mstrHeader += "Bcc: " + mstrSrcText + CRLF;
			}
			if( mclsMessageHeader.Reply_To != "" )
			{
				mstrSrcText = sMMAT.ConvertToEncodedAddressText( mclsMessageHeader.Reply_To );
				mstrHeader += "Reply-To: " + mstrSrcText + CRLF;
			}
			if( mclsMessageHeader.Message_Id != "" )
			{
				mstrHeader += "Message-Id: " + mclsMessageHeader.Message_Id + CRLF;
			}
			if( mclsMessageHeader.In_Reply_To != "" )
			{
				mstrHeader += "In-Reply-To: " + mclsMessageHeader.In_Reply_To + CRLF;
			}
			if( mclsMessageHeader.References != "" )
			{
				mstrHeader += "References: " + mclsMessageHeader.References + CRLF;
			}
			mstrHeader += "MIME-Version: 1.0" + CRLF;

			// Additional headers are written verbatim after MIME-Version, in the order they were
			// added, and before the generated Content-Type.
			if( mclsMessageHeader.AdditionalHeaders != null )
			{
				for( int i = 0; i < mclsMessageHeader.AdditionalHeaders.Length; i++ )
				{
					string strHeader = mclsMessageHeader.AdditionalHeaders[ i ];
					mstrHeader += strHeader + CRLF;

					// Content-Type' の追加ヘッダーならば、ヘッダー値より、
					// MIME boundary を取得して、新たに置き換え
					if( sMMAT.GetHeaderName( strHeader ) == HeaderName.Content_Type )
					{
						string strBoundary = sMMAT.GetParameterValue( strHeader, "boundary" );
						if( strBoundary != "" )
						{
							mstrBoundary = strBoundary;
						}
					}
				}
			}

			// With no parts the message is a single text/plain body; once any part exists, Body is
			// sent only through Parts[0].
			if( mclsMessageBody.Parts == null )
			{
				mstrHeader += "Content-Type: text/plain; charset=iso-2022-jp" + CRLF;
				mstrHeader += "Content-Transfer-Encoding: 7bit" + CRLF;
				mstrBody = mclsMessageBody.Body;
				mstrBody = sMMAT.ConvertToDoubleDotStart( mstrBody );
			}
			else
			{
				mstrHeader += "Content-Type: multipart/mixed; boundary=\"" + mstrBoundary + "\"" + CRLF;
				for( int i = 0; i < mclsMessageBody.Parts.Length; i++ )
				{
					AstMessageBody.AstPart newPart = mclsMessageBody.Parts[ i ];
					string mstrSrcPart = newPart.SrcText;
					// Each part is dot-stuffed on its own before being framed by a boundary line.
					// The CRLF after the part keeps the next boundary at the start of a line.
					mstrSrcPart = sMMAT.ConvertToDoubleDotStart( mstrSrcPart );

					mstrBody += "--" + mstrBoundary + CRLF;
					mstrBody += mstrSrcPart + CRLF;
				}
				// The closing delimiter carries the trailing --, and nothing follows it.
				mstrBody += "--" + mstrBoundary + "--";
			}

			// Every header line above ends in CRLF. Trimming and then adding exactly two CRLFs
			// gives one line end plus one blank line between headers and body.
			mstrHeader = sMMAT.TrimEndCRLF( mstrHeader );

			strRet = mstrHeader + CRLF;
			strRet += CRLF;
			strRet += mstrBody;

			return strRet;
		}

		#endregion

		#region private SetupMessage メソッド

		/// <summary>
		/// MIMEメッセージをクラスのプロパティへセットします
		/// </summary>
		/// <param name="srcMessage">MIMEメッセージ</param>
		private void SetupMessage( string srcMessage )
		{
			AstMailMessageReader reader =
				new AstMailMessageReader( srcMessage );

			// Values come back decoded from GetHeaderValue, so GetMessage re-encodes them on
			// output.
			if( reader.MessageHeader.Headers != null )
			{
				string oriHeader, hName, hValue;

				int headersCount = reader.MessageHeader.Headers.Length;
				for( int headerCount = 0; headerCount < headersCount; ++headerCount )
				{
					oriHeader = reader.MessageHeader.Headers[ headerCount ];
					hName = sMMAT.GetHeaderName( oriHeader );
					hValue = sMMAT.GetHeaderValue( oriHeader );

					// The switch compares the name as written. A name not in lowercase, such as
					// From, falls to default, where AddHeader lowercases it and still sets the
					// matching property or drops it.
					switch( hName )
					{
						case HeaderName.Date:
							MessageHeader.Date = hValue;
							break;
						case HeaderName.From:
							MessageHeader.From = hValue;
							break;
						case HeaderName.Subject:
							MessageHeader.Subject = hValue;
							break;
						case HeaderName.Sender:
							MessageHeader.Sender = hValue;
							break;
						case HeaderName.To:
							MessageHeader.To = hValue;
							break;
						case HeaderName.Cc:
							MessageHeader.Cc = hValue;
							break;
						case HeaderName.Bcc:
							MessageHeader.Bcc = hValue;
							break;
						case HeaderName.Reply_To:
							MessageHeader.Reply_To = hValue;
							break;
						case HeaderName.Message_Id:
							MessageHeader.Message_Id = hValue;
							break;
						case HeaderName.In_Reply_To:
							MessageHeader.In_Reply_To = hValue;
							break;
						case HeaderName.References:
							MessageHeader.References = hValue;
							break;
						case HeaderName.MIME_Version:
						// MIME-Version and the content headers are dropped because GetMessage
						// writes its own.
						case HeaderName.Content_Type:
						case HeaderName.Content_Transfer_Encoding:
							break;
						default:
							MessageHeader.AddHeader( oriHeader );
							break;
					}
				}
			}

			if( reader.MessageBody.Parts == null )
			{
				MessageBody.Body = reader.MessageBody.Body;
			}
			else
			{
				for( int pCount = 0; pCount < reader.MessageBody.Parts.Length; ++pCount )
				{
					// Body is set before any part is added, so when AddPart builds Parts[0] it
					// already holds this text. Only the first part's body is kept; its headers are
					// replaced by the fixed text/plain ones.
					if( pCount == 0 )
					{
						MessageBody.Body = reader.MessageBody.Parts[ pCount ].PartBody.Body;
					}
					else
					{
						// Later parts are copied as raw part text, their headers included.
						MessageBody.AddPart( reader.MessageBody.Parts[ pCount ].SrcText );
					}
				}
			}
		}

		#endregion

		#region AstMessageHeader クラス

		/// <summary>
		/// Holds one string per standard header, all starting empty so GetMessage skips unset ones,
		/// plus raw extra headers in insertion order. AdditionalHeaders stays null until the first
		/// extra header is added.
		/// </summary>
		public class AstMessageHeader
		{
			#region private member variables

			/// <summary>Date ヘッダー</summary>
			private string mstrDate = "";

			/// <summary>From ヘッダー</summary>
			private string mstrFrom = "";

			/// <summary>Subject ヘッダー</summary>
			private string mstrSubject = "";

			/// <summary>Sender ヘッダー</summary>
			private string mstrSender = "";

			/// <summary>To ヘッダー</summary>
			private string mstrTo = "";

			/// <summary>Cc ヘッダー</summary>
			private string mstrCc = "";

			/// <summary>Bcc ヘッダー</summary>
			private string mstrBcc = "";

			/// <summary>Reply_To ヘッダー</summary>
			private string mstrReply_To = "";

			/// <summary>Message_Id ヘッダー</summary>
			private string mstrMessage_Id = "";

			/// <summary>In_Reply_To ヘッダー</summary>
			private string mstrIn_Reply_To = "";

			/// <summary>References ヘッダー</summary>
			private string mstrReferences = "";

			/// <summary>追加ヘッダー</summary>
			private string[] mstrAdditionalHeaders = null;

			#endregion

			#region Constructor

			public AstMessageHeader()
			{
			}

			#endregion

			#region プロパティ

			/// <summary>
			/// Date ヘッダーを取得、設定します。
			/// </summary>
			public string Date
			{
				set { mstrDate = value; }
				get { return mstrDate; }
			}

			/// <summary>
			/// From ヘッダーを取得、設定します。
			/// </summary>
			public string From
			{
				set { mstrFrom = value; }
				get { return mstrFrom; }
			}

			/// <summary>
			/// Subject ヘッダーを取得、設定します。
			/// </summary>
			public string Subject
			{
				set { mstrSubject = value; }
				get { return mstrSubject; }
			}

			/// <summary>
			/// Sender ヘッダーを取得、設定します。
			/// </summary>
			public string Sender
			{
				set { mstrSender = value; }
				get { return mstrSender; }
			}

			/// <summary>
			/// To ヘッダーを取得、設定します。
			/// </summary>
			public string To
			{
				set { mstrTo = value; }
				get { return mstrTo; }
			}

			/// <summary>
			/// Cc ヘッダーを取得、設定します。
			/// </summary>
			public string Cc
			{
				set { mstrCc = value; }
				get { return mstrCc; }
			}

			/// <summary>
			/// Bcc ヘッダーを取得、設定します。
			/// </summary>
			public string Bcc
			{
				set { mstrBcc = value; }
				get { return mstrBcc; }
			}

			/// <summary>
			/// Reply_To ヘッダーを取得、設定します。
			/// </summary>
			public string Reply_To
			{
				set { mstrReply_To = value; }
				get { return mstrReply_To; }
			}

			/// <summary>
			/// Message_Id ヘッダーを取得、設定します。
			/// </summary>
			public string Message_Id
			{
				set { mstrMessage_Id = value; }
				get { return mstrMessage_Id; }
			}

			/// <summary>
			/// In_Reply_To ヘッダーを取得、設定します。
			/// </summary>
			public string In_Reply_To
			{
				set { mstrIn_Reply_To = value; }
				get { return mstrIn_Reply_To; }
			}

			/// <summary>
			/// References ヘッダーを取得、設定します。
			/// </summary>
			public string References
			{
				set { mstrReferences = value; }
				get { return mstrReferences; }
			}

			/// <summary>
			/// AdditionalHeaders ヘッダーを取得します。
			/// </summary>
			public string[] AdditionalHeaders
			{
				get { return mstrAdditionalHeaders; }
			}

			#endregion

			#region public AddHeader メソッド

			/// <summary>
			/// 新規ヘッダーを追加します。
			/// </summary>
			/// <param name="header">新規ヘッダー</param>
			public void AddHeader( string header )
			{
				bool _add = false;

				// The header is parsed with the shared analyzer, so a value stored in a named
				// field is decoded, while an extra header is kept exactly as passed in.
				string hName = AstMailMessageWriter.sMMAT.GetHeaderName( header );
				string hValue = AstMailMessageWriter.sMMAT.GetHeaderValue( header );

				// Names are lowercased to match the HeaderName constants, and a repeated standard
				// header overwrites the earlier value, so the last one wins. Content-Type,
				// Content-Transfer-Encoding and MIME-Version are discarded.
				switch( hName.ToLower() )
				{
					case HeaderName.Date:
						mstrDate = hValue;
						break;
					case HeaderName.From:
						mstrFrom = hValue;
						break;
					case HeaderName.Subject:
						mstrSubject = hValue;
						break;
					case HeaderName.Sender:
						mstrSender = hValue;
						break;
					case HeaderName.To:
						mstrTo = hValue;
						break;
					case HeaderName.Cc:
						mstrCc = hValue;
						break;
					case HeaderName.Bcc:
						mstrBcc = hValue;
						break;
					case HeaderName.Reply_To:
						mstrReply_To = hValue;
						break;
					case HeaderName.Message_Id:
						mstrMessage_Id = hValue;
						break;
					case HeaderName.In_Reply_To:
						mstrIn_Reply_To = hValue;
						break;
					case HeaderName.References:
						mstrReferences = hValue;
						break;
					case HeaderName.MIME_Version:
					case HeaderName.Content_Type:
					case HeaderName.Content_Transfer_Encoding:
						break;
					default:
						_add = true;
						break;
				}
	
				if( _add )
				{
					if( mstrAdditionalHeaders == null )
					{
						mstrAdditionalHeaders = new string[ 1 ];
						mstrAdditionalHeaders[ 0 ] = header;
						return;
					}

					// The array grows by one element per call through AstArray.ConvertArrayLength,
					// with the new header placed last.
					mstrAdditionalHeaders = AstArray.ConvertArrayLength( mstrAdditionalHeaders, mstrAdditionalHeaders.Length + 1 );
					mstrAdditionalHeaders[ mstrAdditionalHeaders.Length - 1 ] = header;
				}
			}

			#endregion

			#region public ClearAdditionalHeaders メソッド

			/// <summary>
			/// 追加ヘッダーを削除します。
			/// </summary>
			public void ClearAdditionalHeaders()
			{
				// Afterwards AdditionalHeaders returns null, which GetMessage treats as no extra
				// headers.
				mstrAdditionalHeaders = null;
			}

			#endregion
		}

		#endregion

		#region AstMessageBody クラス

		/// <summary>
		/// Holds the body text and an optional part list. While Parts is null the message is
		/// single-part; once a part is added, Parts[0] is a generated text/plain part wrapping
		/// Body.
		/// </summary>
		public class AstMessageBody
		{
			#region private member variables

			/// <summary>パート配列</summary>
			private AstMessageBody.AstPart[] mclsParts;

			/// <summary>第1パートボディー文字列</summary>
			private string mstrBody = "";

			#endregion

			#region Constructor

			public AstMessageBody()
			{
			}

			#endregion

			#region プロパティ群

			/// <summary>
			/// body を取得、設定します。
			/// </summary>
			public string Body
			{
				set
				{
					mstrBody = value;
					// This refreshes Parts[0] with the new text when parts exist; with no parts it
					// does nothing more.
					SetupFirstPart();
				}
				get
				{
					return mstrBody;
				}
			}

			/// <summary>
			/// parts を取得します。
			/// </summary>
			public AstMessageBody.AstPart[] Parts
			{
				get
				{
					return mclsParts;
				}
			}

			#endregion

			#region public AddPart メソッド

			/// <summary>
			/// テキスト(第2パート以降)を追加します
			/// </summary>
			/// <param name="srcText">テキスト文字列</param>
			public void AddPart( string srcText )
			{
				// The first added part triggers creation of Parts[0] from the current Body, so
				// after any AddPart there are at least two parts.
				if( mclsParts == null )
				{
					mclsParts = new AstMessageBody.AstPart[ 1 ];
					mclsParts[ 0 ] = new AstMessageBody.AstPart();
					SetupFirstPart();
				}

				int oldCount = mclsParts.Length;
				string[] old_SrcText = new string[ oldCount ];
				for( int i = 0; i < oldCount; i++ )
				{
					old_SrcText[ i ] = mclsParts[ i ].SrcText;
				}

				int newCount = oldCount + 1;
				// The array is rebuilt with fresh AstPart objects carrying the old SrcText. An
				// AstPart reference read from Parts earlier is therefore no longer part of the
				// message.
				mclsParts = new AstMessageBody.AstPart[ newCount ];
				for( int i = 0; i < newCount; i++ )
				{
					mclsParts[ i ] = new AstMessageBody.AstPart();
					if( i < oldCount )
					{
						mclsParts[ i ].SrcText = old_SrcText[ i ];
					}
				}
				mclsParts[ mclsParts.Length - 1 ].SrcText = srcText;
			}

			/// <summary>
			/// 添付ファイル(第2パート以降)を追加します
			/// </summary>
			/// <param name="filePath">添付ファイルのパス名</param>
			/// <param name="fileEncoding">添付ファイルのエンコーディング</param>
			public void AddPart( string filePath, AstFileEncodingType fileEncoding )
			{
				string strHeader = "";
				string strBody = "";
				string strSrcText = "";
				string fileName = Path.GetFileName( filePath );
				// A non-ASCII file name becomes an ISO-2022-JP encoded word inside the quoted
				// filename parameter.
				fileName = sMMAT.ConvertToEncodedHeader( fileName );

				switch( fileEncoding )
				{
					case AstFileEncodingType.Base64:
						// The part header folds onto a second line, using CRLF and a space, before
						// filename.
						strHeader = "Content-Disposition: attachment;" + CRLF;
						strHeader += " filename=\"" + fileName + "\"" + CRLF;
						strHeader += "Content-Transfer-Encoding: base64";
						strBody = ConvertToBase64String( filePath );
						break;
				}

				// No part is added when the Base64 text is empty. That happens for a blank or
				// missing path, an empty file, or an encoding type with no case above.
				if( strBody != "" )
				{
					strSrcText = strHeader + CRLF;
					strSrcText += CRLF;
					strSrcText += strBody;
					AddPart( strSrcText );
				}
			}

			#endregion

			#region public ClearParts メソッド

			/// <summary>
			/// 全てのパートを削除します。
			/// </summary>
			public void ClearParts()
			{
				// With Parts null again, GetMessage writes a single-part message from Body alone.
				mclsParts = null;
			}

			#endregion

			#region private SetupFirstPart メソッド

			/// <summary>
			/// 第1パートを生成します
			/// </summary>
			private void SetupFirstPart()
			{
				// There is nothing to update before the first AddPart, which calls this again
				// after creating Parts[0].
				if( mclsParts == null )
				{
					return;
				}

				string strHeader = "";
				strHeader += "Content-Type: text/plain; charset=iso-2022-jp" + CRLF;
				strHeader += "Content-Transfer-Encoding: 7bit" + CRLF;
				strHeader = sMMAT.TrimEndCRLF( strHeader );

				string strBody = mstrBody;

				string strSrcText = "";
				// Part text is header, CRLF, blank line, then body, the same layout every part's
				// SrcText uses.
				strSrcText = strHeader + CRLF;
				strSrcText += CRLF;
				strSrcText += strBody;

				mclsParts[ 0 ].SrcText = strSrcText;
			}

			#endregion

			#region private ConvertToBase64String メソッド

			// ファイルパスの内容を Base64 に変換して返します
			private string ConvertToBase64String( string filePath )
			{
				string retStr = "";
				byte[] b = null;

				// A blank path or a file that does not exist returns "".
				if( filePath.Trim() != "" )
				{
					if( File.Exists( filePath ) )
					{
						FileStream fs;
						fs = new FileStream( filePath, FileMode.Open, FileAccess.Read );
						BinaryReader br = new BinaryReader( fs );
						// The whole file is read into memory in one call, with its length cast to
						// int; the file is closed even when the read fails.
						try
						{
							b = br.ReadBytes( (int)fs.Length );
						}
						finally
						{
							br.Close();
						}
					}
					if( b != null )
					{
						retStr = Convert.ToBase64String( b );
					}
				}

				return retStr;
			}

			#endregion

			#region AstPart クラス

			/// <summary>
			/// AstPart クラスは、パート情報を持つクラスです。
			/// </summary>
			public class AstPart
			{
				#region private member variables

				/// <summary>パートテキストボディー</summary>
				private string mstrSrcText = "";

				#endregion

				#region Constructor

				public AstPart()
				{
				}

				#endregion

				#region プロパティ

				/// <summary>
				/// srcText ヘッダーを取得、設定します。
				/// </summary>
				public string SrcText 
				{
					// SrcText is the complete raw part: its header lines, a blank line and the
					// body.
					get { return mstrSrcText ; }
					set { mstrSrcText = value ;}
				}

				#endregion
			}

			#endregion
		}

		#endregion

		#region HeaderName クラス

		/// <summary>
		/// These names are lowercase. AddHeader lowercases before comparing, while SetupMessage and
		/// GetMessage compare names as they appear.
		/// </summary>
		private class HeaderName
		{
			public const string Return_Path = "return-path";
			public const string Received = "received";
			public const string Date = "date";
			public const string From = "from";
			public const string Subject = "subject";
			public const string Sender = "sender";
			public const string To = "to";
			public const string Cc = "cc";
			public const string Bcc = "bcc";
			public const string Reply_To = "reply-to";
			public const string Message_Id = "message-id";
			public const string In_Reply_To = "in-reply-to";
			public const string References = "references";
			public const string MIME_Version = "mime-version";
			public const string Content_Type = "content-type";
			public const string Content_Transfer_Encoding = "content-transfer-encoding";
		}

		#endregion

		#region Enum

		/// <summary>
		/// Base64 is the only member and the only case AddPart(filePath, fileEncoding) handles.
		/// </summary>
		public enum AstFileEncodingType
		{
			Base64 = 0,
		}

		#endregion
	}
}
