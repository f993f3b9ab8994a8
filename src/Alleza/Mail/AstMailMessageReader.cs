/*
 * Parses a raw mail message in MIME form into nested objects, and every one of them does its work
 * in its constructor. AstMailMessageReader splits the text at the first blank line.
 * AstMessageHeader reads the header fields, and AstMessageBody decodes the body using the header's
 * Content-Type and Content-Transfer-Encoding. When a boundary is present, the body is cut into
 * AstPart objects, and each is split and decoded the same way by AstPartHeader and AstPartBody.
 * Every parsing step goes through the one static sMMAT instance. After construction the objects
 * return stored results, except GetHeaderValue and GetMessageSize, which work on the source text
 * at each call.
 */
using System;
using System.Text;
using Ast = Alleza.Tool;

namespace Alleza.Mail
{
    /// <summary>
    /// Read mail message (MIME format)
    /// Show header/body
    /// parts have part header & part body
    /// </summary>
    public class AstMailMessageReader
    {
        /// <summary>
        /// Analyze searches for two of these in a row to find the blank line that separates the
        /// message header from the body.
        /// </summary>
        private const string CRLF = "\r\n";
        /// <summary>
        /// Starting capacity of the boundary position array in AstMessageBody.Analyze. The array
        /// doubles whenever it fills, so this does not cap the number of parts.
        /// </summary>
        private const int PARTS_MAX_COUNT = 1024;


        /// <summary>
        /// transfer information about mail message (MIME format)
        /// show header information
        /// when header has not Received, Received property is null
        /// when header has not Content-Type, Content_Type property is "" empty
        /// </summary>
        public class AstMessageHeader
        {
            /// <summary>
            /// Raw header block given to the constructor. Every field below is derived from it once
            /// in Analyze, and GetHeaderValue reads it again at each call.
            /// </summary>
            private string mstrSrcText = "";
            private string mstrReturn_Path = "";
            /// <summary>
            /// Stays null when the header has no Received field, so callers must check for null
            /// before indexing. Otherwise it holds every Received value in header order.
            /// </summary>
            private string[] mstrReceived = null;
            private string mstrDate = "";
            private string mstrFrom = "";
            private string mstrSubject = "";
            private string mstrSender = "";
            /// <summary>
            /// After Analyze this holds every To field joined with ", ", not only the last one. Cc
            /// and Bcc are built the same way.
            /// </summary>
            private string mstrTo = "";
            private string mstrCc = "";
            private string mstrBcc = "";
            private string mstrReply_To = "";
            private string mstrMessage_Id = "";
            private string mstrIn_Reply_To = "";
            private string mstrReferences = "";
            private string mstrMIME_Version = "";
            private string mstrContent_Type = "";
            private string mstrContent_Transfer_Encoding = "";
            /// <summary>
            /// Unfolded header lines as returned by ConvertToHeaders. Stays null until Analyze runs
            /// on a non-empty source.
            /// </summary>
            private string[] mstrHeaders = null;

            //  analyze results
            private string mstrReceivedDate = "";
            /// <summary>
            /// Charset and boundary are read from the Content-Type value only after all fields are
            /// stored, so they reflect the last Content-Type line in the header.
            /// </summary>
            private string mstrCharset = "";
            private string mstrBoundary = "";


            /// <summary>
            /// Name of header
            /// </summary>
            private class HeaderName
            {
                /// <summary>
                /// The names are lower case because Analyze lower-cases each field name before the
                /// switch. An entry with capitals here would never match.
                /// </summary>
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


            /// <summary>
            /// constructor
            /// </summary>
            /// <param name="srcText">Header source</param>
            public AstMessageHeader( string srcText )
            {
                mstrSrcText = srcText;
                // All properties are filled before the constructor returns. An empty string leaves
                // every field at its default.
                Analyze();
            }


            /// <summary>
            /// Source of parts
            /// </summary>
            public string SrcText
            {
                get { return mstrSrcText; }
            }


            /// <summary>
            /// Header Return path value
            /// </summary>
            public string Return_Path
            {
                get { return mstrReturn_Path; }
            }


            /// <summary>
            /// Header Received values
            /// </summary>
            public string[] Received
            {
                get { return mstrReceived; }
            }


            /// <summary>
            /// Header Date value
            /// </summary>
            public string Date
            {
                get { return mstrDate; }
            }


            /// <summary>
            /// Header From value
            /// </summary>
            public string From
            {
                get { return mstrFrom; }
            }


            /// <summary>
            /// Header Subject value
            /// </summary>
            public string Subject
            {
                get { return mstrSubject; }
            }


            /// <summary>
            /// Header Sender value
            /// </summary>
            public string Sender
            {
                get { return mstrSender; }
            }


            /// <summary>
            /// Header To value
            /// </summary>
            public string To
            {
                get { return mstrTo; }
            }


            /// <summary>
            /// Header Cc value
            /// </summary>
            public string Cc
            {
                get { return mstrCc; }
            }


            /// <summary>
            /// Header Bcc value
            /// </summary>
            public string Bcc
            {
                get { return mstrBcc; }
            }


            /// <summary>
            /// Header Reply-To value
            /// </summary>
            public string Reply_To
            {
                get { return mstrReply_To; }
            }
            

            /// <summary>
            /// Header Message-Id value
            /// </summary>
            public string Message_Id
            {
                get { return mstrMessage_Id; }
            }


            /// <summary>
            /// Header In-Reply-To value
            /// </summary>
            public string In_Reply_To
            {
                get { return mstrIn_Reply_To; }
            }


            /// <summary>
            /// Header References value
            /// </summary>
            public string References
            {
                get { return mstrReferences; }
            }


            /// <summary>
            /// Header MIME-Version value
            /// </summary>
            public string MIME_Version
            {
                get { return mstrMIME_Version; }
            }


            /// <summary>
            /// Header Content-Type value
            /// </summary>
            public string Content_Type
            {
                get { return mstrContent_Type; }
            }


            /// <summary>
            /// Header Content-Transfer-Encoding value
            /// </summary>
            public string Content_Transfer_Encoding
            {
                get { return mstrContent_Transfer_Encoding; }
            }


            /// <summary>
            /// Headers text
            /// </summary>
            public string[] Headers
            {
                get { return mstrHeaders; }
            }


            /// <summary>
            /// Get header value
            /// </summary>
            /// <param name="headerName">header name</param>
            /// <returns>header value</returns>
            public string GetHeaderValue( string headerName )
            {
                // An empty source returns "", the same result as a field that is not present.
                if( mstrSrcText == "" )
                {
                    return "";
                }

                //  default value
                string strRes = "";

                //  read all header fields
                string srcText = mstrSrcText;
                // The source is split and scanned again at every call rather than read from
                // mstrHeaders, so each call costs time in proportion to the header size.
                foreach( string header in AstMailMessageReader.sMMAT.ConvertToHeaders( srcText ) )
                {
                    //  current Header
                    string currentHeader = header.Trim();

                    //  header name
                    string hdrName = AstMailMessageReader.sMMAT.GetHeaderName( currentHeader );
                    // The field name is matched without regard to case. A null headerName throws a
                    // NullReferenceException at the ToLower call.
                    if( hdrName.ToLower() == headerName.ToLower() )
                    {
                        strRes = AstMailMessageReader.sMMAT.GetHeaderValue( currentHeader );
                        // This stops at the first match, while Analyze keeps the last one. With
                        // two Subject lines, this method returns the first and the Subject
                        // property holds the second.
                        break;
                    }
                }
                // Returns "" when no field has that name.
                return strRes;
            }


            /// <summary>
            /// Get converted Received date
            /// return "" when receivedHeader is null
            /// </summary>
            /// <returns>Received date "yyyy/mm/dd hh:nn:ss"</returns>
            public string GetReceivedDate()
            {
                // Computed once in Analyze from the first Received field. Stays "" when there is
                // none.
                return mstrReceivedDate;
            }


            /// <summary>
            /// Charset of Content-Type value
            /// </summary>
            /// <returns>charset of Content-Type value</returns>
            public string GetCharset()
            {
                return mstrCharset;
            }


            /// <summary>
            /// boundary of Content-Type value
            /// </summary>
            /// <returns>boundary of Content-Type value</returns>
            public string GetBoundary()
            {
                return mstrBoundary;
            }


            /// <summary>
            /// Analyze header
            /// </summary>
            private void Analyze()
            {
                // A header built from an empty string keeps every default: empty strings, with
                // Received and Headers null.
                if( mstrSrcText == "" )
                {
                    return;
                }

                //  args
                string srcText = mstrSrcText;

                //  counters
                int received_count = 0;
                int to_count = 0;
                int cc_count = 0;
                int bcc_count = 0;

                //  address arrays
                string[] to_array = { "" };
                // Each address list starts with one empty entry, so the join below still works
                // when a field never appears. The array {""} becomes ", ", Trim gives ",", and
                // TrimEnd(',') leaves "".
                string[] cc_array = { "" };
                string[] bcc_array = { "" };

                //  convert to header
                string[] headers = AstMailMessageReader.sMMAT.ConvertToHeaders( srcText );
                // Kept for the Headers property. The loop below reads the same array.
                mstrHeaders = headers;

                //  read headers
                for( int i = 0; i < headers.Length; i++ )
                {
                    //  current header
                    string currentHeader = headers[ i ].Trim();

                    //  header name
                    string hdrName = AstMailMessageReader.sMMAT.GetHeaderName( currentHeader );

                    //  header value
                    string hdrValue = AstMailMessageReader.sMMAT.GetHeaderValue( currentHeader );

                    //  data store
                    switch( hdrName.ToLower() )
                    {
                        // Each occurrence overwrites single-valued fields, so the last one in the
                        // header wins.
                        case HeaderName.Return_Path:
                            mstrReturn_Path = hdrValue;
                            break;

                        case HeaderName.Received:
                            // Each Received line is appended in header order. ConvertArrayLength
                            // is asked for the new count, and the value goes into the last slot.
                            received_count++;
                            mstrReceived = Ast.AstArray.ConvertArrayLength( mstrReceived, received_count );
                            mstrReceived[ received_count - 1 ] = hdrValue;
                            break;

                        case HeaderName.Date:
                            mstrDate = hdrValue;
                            break;

                        case HeaderName.From:
                            mstrFrom = hdrValue;
                            break;

                        case HeaderName.Subject:
                            mstrSubject = hdrValue;
                            break;

                        case HeaderName.Sender:
                            mstrSender = hdrValue;
                            break;

                        case HeaderName.To:
                            // To, Cc and Bcc lines are not stored directly. They are collected
                            // into local arrays and joined after the loop.
                            to_count++;
                            to_array = Ast.AstArray.ConvertArrayLength( to_array, to_count );
                            to_array[ to_count - 1 ] = hdrValue;
                            break;

                        case HeaderName.Cc:
                            cc_count++;
                            cc_array = Ast.AstArray.ConvertArrayLength( cc_array, cc_count );
                            cc_array[ cc_count - 1 ] = hdrValue;
                            break;

                        case HeaderName.Bcc:
                            bcc_count++;
                            bcc_array = Ast.AstArray.ConvertArrayLength( bcc_array, bcc_count );
                            bcc_array[ bcc_count - 1 ] = hdrValue;
                            break;

                        case HeaderName.Reply_To:
                            mstrReply_To = hdrValue;
                            break;

                        case HeaderName.Message_Id:
                            mstrMessage_Id = hdrValue;
                            break;

                        case HeaderName.In_Reply_To:
                            mstrIn_Reply_To = hdrValue;
                            break;

                        case HeaderName.References:
                            mstrReferences = hdrValue;
                            break;

                        case HeaderName.MIME_Version:
                            mstrMIME_Version = hdrValue;
                            break;

                        case HeaderName.Content_Type:
                            mstrContent_Type = hdrValue;
                            break;

                        case HeaderName.Content_Transfer_Encoding:
                            mstrContent_Transfer_Encoding = hdrValue;
                            break;

                        // The switch ignores fields that HeaderName does not list, but those
                        // fields can still be read through Headers and GetHeaderValue.
                        default:
                            break;
                    }
                } //  end of for ( read headers )

                //  Received date
                if( mstrReceived != null )
                {
                    // Index 0 is the first Received field in header order. Its text goes to
                    // GetRfcDateText to produce the stored date string.
                    mstrReceivedDate = AstMailMessageReader.sMMAT.GetRfcDateText( mstrReceived[ 0 ] );
                }

                //  To addresses
                if( mstrTo != null )
                {
                    // Each collected To value is followed by ", ", and the trailing separator is
                    // then stripped. If to_array holds "a@x" and "b@y", the loop builds "a@x, b@y,
                    // ", Trim gives "a@x, b@y," and TrimEnd(',') yields "a@x, b@y".
                    string hdrValue = "";
                    for( int i = 0; i < to_array.Length; i++ )
                    {
                        hdrValue = hdrValue + to_array[ i ] + ", ";
                    }
                    // TrimEnd(',') removes every trailing comma, so a value that itself ends in a
                    // comma loses that comma too.
                    mstrTo = hdrValue.Trim().TrimEnd( ',' );
                }

                //  Cc addresses
                if( cc_array != null )
                {
                    // Cc values are joined the same way as To. With no Cc field, the single empty
                    // entry reduces to "".
                    string hdrValue = "";
                    for( int i = 0; i < cc_array.Length; i++ )
                    {
                        hdrValue = hdrValue + cc_array[ i ] + ", ";
                    }
                    mstrCc = hdrValue.Trim().TrimEnd( ',' );
                }

                //  Bcc addresses
                if( bcc_array != null )
                {
                    // Bcc values are joined the same way. With no Bcc field, the result is "".
                    string hdrValue = "";
                    for( int i = 0; i < bcc_array.Length; i++ )
                    {
                        hdrValue = hdrValue + bcc_array[ i ] + ", ";
                    }
                    mstrBcc = hdrValue.Trim().TrimEnd( ',' );
                }

                //  Content-Type charset and boundary
                mstrCharset = AstMailMessageReader.sMMAT.GetParameterValue( mstrContent_Type, "charset" );
                // Both lookups use the stored Content-Type, which is "" when the field is absent.
                // The boundary found here is only reported; AstMessageBody reads its own boundary
                // from the Content-Type it is given.
                mstrBoundary = AstMailMessageReader.sMMAT.GetParameterValue( mstrContent_Type, "boundary" );
            }

        }   //  end of AstMessageHeader class


        /// <summary>
        /// transfer information about mail message (MIME format)
        /// show body
        /// </summary>
        public class AstMessageBody
        {
            /// <summary>
            /// Body text after the blank line, as passed in by the reader.
            /// </summary>
            private string mstrSrcText = "";
            private string mstrContent_Type = "";
            private string mstrContent_Transfer_Encoding = "";
            /// <summary>
            /// Boundary parameter of Content-Type. An empty value sends Analyze down the
            /// single-part path.
            /// </summary>
            private string mstrBoundaryText = "";
            private string mstrCharset = "";
            
            /// <summary>
            /// Decoded text of a text body, or of the first part of a multipart body. Stays "" for
            /// content that is not text.
            /// </summary>
            private string mstrBody = "";
            /// <summary>
            /// Decoded bytes. Stays null when the source is empty or when a declared boundary
            /// yields no part.
            /// </summary>
            private byte[] mbytBinaryValue = null;

            /// <summary>
            /// Null for a single-part body and when fewer than two delimiters are found. Otherwise
            /// it holds one entry per part, in source order.
            /// </summary>
            private AstPart[] mclsParts = null;


            /// <summary>
            /// constructor
            /// </summary>
            /// <param name="srcText">Body source</param>
            /// <param name="content_Type"></param>
            /// <param name="content_Transfer_Encoding"></param>
            public AstMessageBody( string srcText, string content_Type, string content_Transfer_Encoding )
            {
                //  args
                mstrSrcText = srcText;
                mstrContent_Type = content_Type;
                mstrContent_Transfer_Encoding = content_Transfer_Encoding;

                //  boundary & charset
                mstrBoundaryText = AstMailMessageReader.sMMAT.GetParameterValue( mstrContent_Type, "boundary" );
                // Both parameters must be set before Analyze runs, because Analyze reads
                // mstrBoundaryText and mstrCharset.
                mstrCharset = AstMailMessageReader.sMMAT.GetParameterValue( mstrContent_Type, "charset" );

                //  analyze
                Analyze();
            }


            /// <summary>
            /// source of body
            /// </summary>
            public string SrcText
            {
                get { return mstrSrcText; }
            }


            /// <summary>
            /// Body
            /// </summary>
            public string Body
            {
                get { return mstrBody; }
            }


            /// <summary>
            /// Binary value
            /// </summary>
            public byte[] BinaryValue
            {
                get { return mbytBinaryValue; }
            }


            /// <summary>
            /// body parts
            /// </summary>
            public AstPart[] Parts
            {
                get { return mclsParts; }
            }


            /// <summary>
            /// Analyze body
            /// </summary>
            private void Analyze()
            {
                // An empty body leaves Body "", BinaryValue null and Parts null.
                if( mstrSrcText == "" )
                {
                    return;
                }

                //  args
                string srcText = mstrSrcText;

                //  boundary
                string boundaryText = "--" + mstrBoundaryText;

                //  boundary is not exist
                if( boundaryText == "--" )
                {
                    //  find CRLFdotCRLF
                    int lastPos = srcText.IndexOf( "\r\n.\r\n" );
                    // This path is reached when the boundary parameter is empty, so the delimiter
                    // is just "--". The body is cut at the first CR LF dot CR LF end-of-data
                    // marker, and everything from that point on is dropped.
                    if( lastPos >= 0 )
                    {
                        //  cut CRLFdotCRLF
                        srcText = srcText.Substring( 0, lastPos );
                    }
                    //  cut CRLFdot (in TOPS-20)
                    else if( srcText.EndsWith( "\r\n." ) )
                    {
                        //  delete tail ".CRLF"
                        srcText = srcText.TrimEnd( '.' );
                        // Text that ends in CR LF dot loses all its trailing dots, then all
                        // trailing LFs, then all trailing CRs. TrimEnd removes every trailing copy
                        // of each character, not just one.
                        srcText = srcText.TrimEnd( '\n' );
                        srcText = srcText.TrimEnd( '\r' );
                    }

                    //  convert to single dot
                    srcText = AstMailMessageReader.sMMAT.ConvertToSingleDotStart( srcText );

                    //  data store
                    if( mstrContent_Type.ToLower().StartsWith( "text" ) )
                    {
                        //  decode
                        switch( mstrContent_Transfer_Encoding.ToLower() )
                        {
                            // The text has already passed through ConvertToSingleDotStart.
                            // Convert.FromBase64String skips whitespace such as line breaks but
                            // throws FormatException on other invalid input, and that exception
                            // leaves the constructor.
                            case "base64":
                                mbytBinaryValue = Convert.FromBase64String( srcText );
                                // Encoding.GetEncoding throws for an empty or unknown charset
                                // name, so a text body without a usable charset parameter throws
                                // in every branch of this switch.
                                mstrBody = System.Text.Encoding.GetEncoding( mstrCharset ).GetString( mbytBinaryValue );
                                break;

                            case "quoted-printable":
                                Ast.AstQuotedPrintable quotedPrintable = new Ast.AstQuotedPrintable();
                                mbytBinaryValue = quotedPrintable.DecodeToBytes( srcText );
                                mstrBody = System.Text.Encoding.GetEncoding( mstrCharset ).GetString( mbytBinaryValue );
                                break;

                            default:
                                // For 7bit, 8bit or any other encoding value, the text is kept as
                                // it is, and BinaryValue is made by encoding it again with the
                                // charset.
                                mbytBinaryValue = System.Text.Encoding.GetEncoding( mstrCharset ).GetBytes( srcText );
                                mstrBody = srcText;
                                break;
                        }

                        //  delete HTML tag
                        if( mstrContent_Type.ToLower().StartsWith( "text/html" ) )
                        {
                            // Only Body is converted. BinaryValue keeps the bytes of the HTML
                            // source.
                            mstrBody = AstMailMessageReader.sMMAT.ConvertHtmlToNormalText( mstrBody );
                        }
                    }
                    else
                    {
                        //  decode
                        switch( mstrContent_Transfer_Encoding.ToLower() )
                        {
                            // Content that is not text gets bytes only, and Body stays "". A
                            // message with no Content-Type has the value "", so it also lands in
                            // this branch.
                            case "base64":
                                mbytBinaryValue = Convert.FromBase64String( srcText );
                                mstrBody = "";
                                break;

                            case "quoted-printable":
                                Ast.AstQuotedPrintable quotedPrintable = new Ast.AstQuotedPrintable();
                                mbytBinaryValue = quotedPrintable.DecodeToBytes( srcText );
                                mstrBody = "";
                                break;

                            default:
                                // With no known transfer encoding, the text becomes bytes through
                                // Encoding.Default, which varies with the runtime.
                                mbytBinaryValue = System.Text.Encoding.Default.GetBytes( srcText );
                                mstrBody = "";
                                break;
                        }
                    }

                    // A single-part body reports no parts.
                    mclsParts = null;
                    return;

                } //  end of if ( boundary is not exist )


                //  prepare parts
                int[] headPositions = new int[ PARTS_MAX_COUNT ];
                // Each delimiter is found by searching for "--" plus the boundary. headPositions
                // records where each delimiter starts, and the count is kept separately from the
                // array size.
                int headPositionsCnt = 0;
                int partCount = 0;

                //  find boundary
                for( int startPos = 0; ; )
                {
                    // Each search starts again just past the end of the previous delimiter.
                    startPos = srcText.IndexOf( boundaryText, startPos );
                    if( startPos >= 0 )
                    {
                        //  extend positions when full
                        if( headPositionsCnt >= headPositions.Length )
                        {
                            // The capacity doubles, so any number of delimiters can be recorded.
                            int[] grownPositions = new int[ headPositions.Length * 2 ];
                            Array.Copy( headPositions, grownPositions, headPositions.Length );
                            headPositions = grownPositions;
                        }

                        //  store boundary head position;
                        headPositions[ headPositionsCnt ] = startPos;
                        startPos = startPos + boundaryText.Length;
                        headPositionsCnt++;
                        partCount++;

                        // A delimiter followed directly by "--" is the closing one. It stays
                        // recorded so that the last part has an end, but it is not counted as the
                        // start of a part.
                        if( srcText.Substring( startPos ).StartsWith( "--" ) )
                        {
                            partCount--;
                            break;
                        }
                    }
                    else
                    {
                        // When the text ends without a closing delimiter, the last delimiter found
                        // only ends the part before it. Delimiters at p0, p1 and p2 with p2
                        // closing give partCount 2; p0 and p1 without a closing one give 1; none
                        // at all gives -1.
                        partCount--;
                        break;
                    }
                }

                //  no-part
                if( partCount <= 0 )
                {
                    // With no complete part, Parts stays null and Body stays "", even though a
                    // boundary was declared.
                    return;
                }

                //  analyze parts
                mclsParts = new AstPart[ partCount ];
                // Part i runs from delimiter i to delimiter i+1. That second delimiter always
                // exists, because partCount is one less than headPositionsCnt in both ways the
                // search loop can end.
                for( int i = 0; i < partCount; i++ )
                {
                    //  part start and end
                    int partStart = headPositions[ i ] + boundaryText.Length + 2;
                    // The +2 above skips the CR LF that ends the delimiter line, and the -2 here
                    // drops the CR LF before the next one. With a 10-character delimiter at 0 and
                    // the next one at 50, the part starts at 12 with length 36, covering positions
                    // 12 through 47.
                    int partLength = headPositions[ i + 1 ] - partStart - 2;

                    //  store
                    string partSrcText = srcText.Substring( partStart, partLength );
                    // Each AstPart splits and decodes its own text in its constructor.
                    mclsParts[ i ] = new AstPart( partSrcText );
                }

                //  store body and binary value
                mstrBody = mclsParts[ 0 ].PartBody.Body;
                mbytBinaryValue = mclsParts[ 0 ].PartBody.BinaryValue;
            }


            /// <summary>
            /// transfer about each parts
            /// </summary>
            public class AstPart
            {
                /// <summary>
                /// Both stay null when the part text is empty.
                /// </summary>
                private AstPartHeader mclsPartHeader;
                private AstPartBody mclsPartBody;
                private string mstrSrcText = "";


                /// <summary>
                /// constructor
                /// </summary>
                /// <param name="srcText">source text of Part</param>
                public AstPart( string srcText )
                {
                    mstrSrcText = srcText;
                    Analyze();
                }


                /// <summary>
                /// Source of parts
                /// </summary>
                public string SrcText
                {
                    get { return mstrSrcText; }
                }


                /// <summary>
                /// Part Header
                /// </summary>
                public AstPartHeader PartHeader
                {
                    get { return mclsPartHeader; }
                }


                /// <summary>
                /// Part Body
                /// </summary>
                public AstPartBody PartBody
                {
                    get { return mclsPartBody; }
                }


                /// <summary>
                /// Analyze part
                /// </summary>
                private void Analyze()
                {
                    if( mstrSrcText == "" )
                    {
                        return;
                    }

                    //  part header, body
                    string partHeader = "";
                    string partBody = "";
                    // The first blank line separates the part header from the part body.
                    int pos = mstrSrcText.IndexOf( "\r\n\r\n" );
                    // A part that has no blank line, or that starts with one, has no header
                    // block: its header is empty and all of its text is the body.
                    if( pos <= 0 )
                    {
                        // With an empty Content-Type and an empty encoding, AstPartBody takes its
                        // default branch for content that is not text. Body is then "", and
                        // BinaryValue holds the raw text as Encoding.Default bytes.
                        mclsPartHeader = new AstPartHeader( "" );
                        mclsPartBody = new AstPartBody( mstrSrcText, "", "" );
                        return;
                    }
                    partHeader = mstrSrcText.Substring( 0, pos );
                    // The +4 skips the CR LF CR LF separator itself.
                    partBody = mstrSrcText.Substring( pos + 4 );

                    //  analyze
                    mclsPartHeader = new AstPartHeader( partHeader );
                    // The body is decoded with the Content-Type and encoding from this part's own
                    // header, not from the message header.
                    mclsPartBody = new AstPartBody( partBody, mclsPartHeader.Content_Type, mclsPartHeader.Content_Transfer_Encoding );
                }


                /// <summary>
                /// transfer information about Part Header
                /// </summary>
                public class AstPartHeader
                {
                    private string mstrSrcText = "";
                    private string mstrContent_Type = "";
                    private string mstrContent_Disposition = "";
                    private string mstrContent_Transfer_Encoding = "";
                    /// <summary>
                    /// Only GetHeaderValue fills this field; Analyze does not. Headers therefore
                    /// returns null until that method is called on a non-empty source.
                    /// </summary>
                    private string[] mstrHeaders = null;
                    private string mstrCharset = "";
                    /// <summary>
                    /// Taken only from the Content-Disposition filename parameter, after
                    /// ConvertToDecodedHeader.
                    /// </summary>
                    private string mstrFilename = "";


                    /// <summary>
                    /// Name of header
                    /// </summary>
                    private class PartHeaderName
                    {
                        /// <summary>
                        /// Analyze does not use these constants, because its switch matches the
                        /// same names as string literals. Editing them changes no matching.
                        /// </summary>
                        public const string Content_Type = "content-type";
                        public const string Content_Disposition = "content-disposition";
                        public const string Content_Transfer_Encoding = "content-transfer-encoding";
                    }


                    /// <summary>
                    /// constructor
                    /// </summary>
                    /// <param name="srcText">source text of Header</param>
                    public AstPartHeader( string srcText )
                    {
                        mstrSrcText = srcText;
                        Analyze();
                    }


                    /// <summary>
                    /// Source of parts header
                    /// </summary>
                    public string SrcText
                    {
                        get { return mstrSrcText; }
                    }


                    /// <summary>
                    /// Part Header Conten-Type value
                    /// </summary>
                    public string Content_Type
                    {
                        get { return mstrContent_Type; }
                    }


                    /// <summary>
                    /// Part Header Conten-Deposition value
                    /// </summary>
                    public string Content_Disposition
                    {
                        get { return mstrContent_Disposition; }
                    }


                    /// <summary>
                    /// Part Header Content-Transfer-Encoding value
                    /// </summary>
                    public string Content_Transfer_Encoding
                    {
                        get { return mstrContent_Transfer_Encoding; }
                    }


                    //  Headers text
                    public string[] Headers
                    {
                        get { return mstrHeaders; }
                    }


                    /// <summary>
                    /// Get part header value
                    /// </summary>
                    /// <param name="headerName">part header name</param>
                    /// <returns>part header value</returns>
                    public string GetHeaderValue( string headerName )
                    {
                        // An empty source returns "" and leaves Headers null.
                        if( mstrSrcText == "" )
                        {
                            return "";
                        }

                        //  default value
                        string strRes = "";

                        //  read all header fields
                        string srcText = mstrSrcText;

                        //  convert to headers[]
                        string[] laccum = AstMailMessageReader.sMMAT.ConvertToHeaders( srcText );
                        // Storing the split lines here is what fills the Headers property.
                        mstrHeaders = laccum;

                        //  read all headers
                        for( int i = 0; i < laccum.Length; i++ )
                        {
                            //  current Header
                            string currentHeader = laccum[ i ].Trim();

                            //  header name
                            string hdrName = AstMailMessageReader.sMMAT.GetHeaderName( currentHeader );
                            if( hdrName.ToLower() == headerName.ToLower() )
                            {
                                strRes = AstMailMessageReader.sMMAT.GetHeaderValue( currentHeader );
                                // Returns the first match, while Analyze keeps the last occurrence
                                // of each field.
                                break;
                            }
                        }

                        return strRes;
                    }


                    /// <summary>
                    /// charset of Content_Type
                    /// </summary>
                    /// <returns>charset</returns>
                    public string GetCharset()
                    {
                        return mstrCharset;
                    }


                    /// <summary>
                    /// filename of Content_Disposition
                    /// </summary>
                    /// <returns>filename</returns>
                    public string GetFilename()
                    {
                        return mstrFilename;
                    }


                    /// <summary>
                    /// Analyze part header
                    /// </summary>
                    private void Analyze()
                    {
                        if( mstrSrcText == "" )
                        {
                            return;
                        }

                        //  args
                        string srcText = mstrSrcText;

                        // Later occurrences overwrite earlier ones, so the last Content-Type,
                        // Content-Disposition or Content-Transfer-Encoding line wins.
                        foreach( string header in AstMailMessageReader.sMMAT.ConvertToHeaders( srcText ) )
                        {
                            //  current Header
                            string currentHeader = header.Trim();

                            //  header name & value
                            string hdrName = AstMailMessageReader.sMMAT.GetHeaderName( currentHeader ).ToLower();
                            // The name is lower-cased one line above, so the switch matches
                            // without regard to case. Any field outside the three cases is
                            // skipped.
                            string hdrValue = AstMailMessageReader.sMMAT.GetHeaderValue( currentHeader );

                            //  store
                            switch( hdrName )
                            {
                                case "content-type":
                                    mstrContent_Type = hdrValue;
                                    break;

                                case "content-disposition":
                                    mstrContent_Disposition = hdrValue;
                                    break;

                                case "content-transfer-encoding":
                                    mstrContent_Transfer_Encoding = hdrValue;
                                    break;
                            }
                        }   //  end of foreach ( read headers )

                        //  charset
                        mstrCharset = AstMailMessageReader.sMMAT.GetParameterValue( mstrContent_Type, "charset" );

                        //  filename
                        {
                            // A filename given only as a name parameter of Content-Type is not
                            // picked up.
                            string filename = AstMailMessageReader.sMMAT.GetParameterValue( mstrContent_Disposition, "filename" );
                            mstrFilename = AstMailMessageReader.sMMAT.ConvertToDecodedHeader( filename );
                        }
                    }
                }


                /// <summary>
                /// transfer information about Part Body
                /// </summary>
                public class AstPartBody
                {
                    private string mstrSrcText = "";
                    private string mstrContent_Type = "";
                    private string mstrCharset = "";
                    private string mstrContent_Transfer_Encoding = "";
                    private string mstrBody = "";
                    private byte[] mbytBinaryValue = null;


                    /// <summary>
                    /// constructor
                    /// </summary>
                    /// <param name="srcText">source text of Body</param>
                    /// <param name="content_Type">Part Content-Type value</param>
                    /// <param name="content_Transfer_Encoding">Part Content-Transfer-Encoding value</param>
                    public AstPartBody( string srcText, string content_Type, string content_Transfer_Encoding )
                    {
                        mstrSrcText = srcText;
                        mstrContent_Type = content_Type;
                        mstrContent_Transfer_Encoding = content_Transfer_Encoding;
                        // The charset comes from the Content-Type passed in, which is "" when the
                        // part had no header block.
                        mstrCharset = AstMailMessageReader.sMMAT.GetParameterValue( content_Type, "charset" );
                        Analyze();
                    }


                    /// <summary>
                    /// Source of parts body
                    /// </summary>
                    public string SrcText
                    {
                        get { return mstrSrcText; }
                    }


                    /// <summary>
                    /// Part Body
                    /// </summary>
                    public string Body
                    {
                        get { return mstrBody; }
                    }


                    /// <summary>
                    /// binary value
                    /// </summary>
                    public System.Byte[] BinaryValue
                    {
                        get { return mbytBinaryValue; }
                    }


                    /// <summary>
                    /// Analyze part Body
                    /// </summary>
                    private void Analyze()
                    {
                        // Empty part text leaves Body "" and BinaryValue null.
                        if( mstrSrcText == "" )
                        {
                            return;
                        }


                        //  args
                        string srcText = mstrSrcText;


                        //  convert to single dot
                        srcText = AstMailMessageReader.sMMAT.ConvertToSingleDotStart( srcText );


                        //  analyze
                        if( mstrContent_Type.ToLower().StartsWith( "text" ) )
                        {
                            // The part text has already passed through ConvertToSingleDotStart;
                            // unlike the single-part message body, no end-of-data marker is cut.
                            // Decoding then follows the same rules as AstMessageBody: text types
                            // get Body and bytes, other types get bytes only.
                            switch( mstrContent_Transfer_Encoding.ToLower() )
                            {
                                case "base64":
                                    mbytBinaryValue = Convert.FromBase64String( srcText );
                                    // Encoding.GetEncoding throws when the part's charset is empty
                                    // or unknown, and the exception leaves the AstPart constructor
                                    // too.
                                    mstrBody = System.Text.Encoding.GetEncoding( mstrCharset ).GetString( mbytBinaryValue );
                                    break;

                                case "quoted-printable":
                                    Ast.AstQuotedPrintable quotedPrintable = new Ast.AstQuotedPrintable();
                                    mbytBinaryValue = quotedPrintable.DecodeToBytes( srcText );
                                    mstrBody = System.Text.Encoding.GetEncoding( mstrCharset ).GetString( mbytBinaryValue );
                                    break;

                                default:
                                    mbytBinaryValue = System.Text.Encoding.GetEncoding( mstrCharset ).GetBytes( srcText );
                                    mstrBody = srcText;
                                    break;
                            }

                            //  delete HTML tag
                            if( mstrContent_Type.ToLower().StartsWith( "text/html" ) )
                            {
                                // Only Body loses its HTML. BinaryValue keeps the original bytes.
                                mstrBody = AstMailMessageReader.sMMAT.ConvertHtmlToNormalText( mstrBody );
                            }
                        }
                        else
                        {
                            switch( mstrContent_Transfer_Encoding.ToLower() )
                            {
                                case "base64":
                                    mbytBinaryValue = Convert.FromBase64String( srcText );
                                    mstrBody = "";
                                    break;

                                case "quoted-printable":
                                    Ast.AstQuotedPrintable quotedPrintable = new Ast.AstQuotedPrintable();
                                    mbytBinaryValue = quotedPrintable.DecodeToBytes( srcText );
                                    mstrBody = "";
                                    break;

                                default:
                                    // Encoding.Default varies with the runtime, so the bytes for
                                    // the same text can differ between platforms.
                                    mbytBinaryValue = System.Text.Encoding.Default.GetBytes( srcText );
                                    mstrBody = "";
                                    break;
                            }
                        }
                    }
                }   //  end of AstPartBody class

            }   //  end of Part class

        }   //  end of AstMessageBody class


        /// <summary>
        /// One static instance is shared by every reader and every nested class here. All
        /// splitting, parameter lookup, date and HTML conversion goes through it.
        /// </summary>
        private static AstMailMessageAnalyzeTool sMMAT = new AstMailMessageAnalyzeTool();
        private AstMessageHeader mclsMessageHeader;
        private AstMessageBody mclsMessageBody;
        /// <summary>
        /// Raw message as given. Analyze splits it, and GetMessageSize measures it.
        /// </summary>
        private string mstrSrcMessage = "";


        /// <summary>
        /// Constructor
        /// get mail message (MIME format)
        /// </summary>
        /// <param name="srcMessage">Mail message</param>
        public AstMailMessageReader( string srcMessage )
        {
            mstrSrcMessage = srcMessage;
            // MessageHeader and MessageBody are set here or not at all; they stay null when the
            // message cannot be split.
            Analyze();
        }


        /// <summary>
        /// Source of mail message (MIME format)
        /// </summary>
        public string SrcMessage
        {
            get { return mstrSrcMessage; }
        }


        /// <summary>
        /// Mail header (MIME format)
        /// </summary>
        public AstMessageHeader MessageHeader
        {
            get { return mclsMessageHeader; }
        }


        /// <summary>
        /// Mail body (MIME format)
        /// </summary>
        public AstMessageBody MessageBody
        {
            get { return mclsMessageBody; }
        }


        /// <summary>
        /// Get message length in byte
        /// </summary>
        /// <returns>message length</returns>
        public int GetMessageSize()
        {
            // The size is the byte count under Encoding.Default, so the same message can report
            // different sizes on runtimes with different default encodings.
            byte[] buffer = System.Text.Encoding.Default.GetBytes( mstrSrcMessage );
            return buffer.Length;
        }


        /// <summary>
        /// Analyze mail message
        /// </summary>
        private void Analyze()
        {
            // An empty message leaves MessageHeader and MessageBody null.
            if( mstrSrcMessage == "" )
            {
                return;
            }

            //  message parts
            string head = "";
            string body = "";

            //  find pos of CRLFCRLF
            int pos = mstrSrcMessage.IndexOf( CRLF + CRLF );
            // A blank line must exist, and the message must not start with one. For text that
            // begins with CR LF CR LF, pos is 0, and both objects stay null.
            if( pos <= 0 )
            {
                return;
            }
            head = mstrSrcMessage.Substring( 0, pos );
            // The +4 skips the separator. The header text does not include the CR LF that ended
            // its last line.
            body = mstrSrcMessage.Substring( pos + 4 );

            //  analyze header, body
            mclsMessageHeader = new AstMessageHeader( head );
            // The header is built first because the body needs its Content-Type and
            // Content-Transfer-Encoding. When the header lacks those fields, both values are "".
            mclsMessageBody = new AstMessageBody( body, mclsMessageHeader.Content_Type, mclsMessageHeader.Content_Transfer_Encoding );
        }
    }
}
