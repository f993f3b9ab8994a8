/*
 * Checks the Alleza mail classes end to end. The reader is tested on hand-built raw messages, the
 * writer by reading its output back, and the SMTP and POP3 clients against the loopback fake
 * servers from the helpers. Each network test starts a fake server and drives the client through
 * Connect, the transfer calls and Close. It then waits for the server session to end before it
 * inspects the recorded commands and messages, because the server thread records them on its own
 * schedule. The Received constant is shared by the reader, forward-writer and POP3 tests.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Alleza.Mail;
using KansokuMail.Tests.Helpers;
using Xunit;

namespace KansokuMail.Tests
{
	public class AllezaMailTests
	{
		/// <summary>
		/// The boundary holds several '=' signs, and Received puts it in a folded Content-Type
		/// line, so the reader must return it whole from a joined header.
		/// </summary>
		private const string Boundary = "===============1234567890==";

		// A received message: encoded subject, two Received fields, a folded header, a quoted-
		// printable text part with flowed format and a base64 file part.
		private static readonly string Received =
			"Received: from b.example by c.example; Tue, 1 Dec 2026 10:20:30 +0900\r\n" +
			"Received: from a.example by b.example; Tue, 1 Dec 2026 10:20:00 +0900\r\n" +
			"From: sender@example.com\r\n" +
			"To: one@example.com\r\n" +
			"Subject: =?iso-2022-jp?B?GyRCJUYlOSVIGyhC?=\r\n" +
			"Content-Type: multipart/mixed;\r\n boundary=\"" + Boundary + "\"\r\n" +
			"\r\n" +
			"--" + Boundary + "\r\n" +
			"Content-Type: text/plain; charset=\"utf-8\"; format=flowed\r\n" +
			"Content-Transfer-Encoding: quoted-printable\r\n" +
			"\r\n" +
			"line one=\r\n continued\r\nline =C3=A9\r\n" +
			"--" + Boundary + "\r\n" +
			"Content-Type: application/octet-stream\r\n" +
			"Content-Disposition: attachment;\r\n filename=\"data.bin\"\r\n" +
			"Content-Transfer-Encoding: base64\r\n" +
			"\r\n" +
			Convert.ToBase64String(new byte[] { 1, 2, 3, 0, 255 }) + "\r\n" +
			"--" + Boundary + "--\r\n";

		[Fact]
		public void ReaderParsesHeadersBodyAndParts()
		{
			AstMailMessageReader reader = new AstMailMessageReader(Received);

			// The subject is an ISO-2022-JP encoded word, and the test expects the reader to
			// decode it to exactly this text.
			Assert.Equal("テスト", reader.MessageHeader.Subject);
			Assert.Equal("sender@example.com", reader.MessageHeader.From);
			Assert.Equal(2, reader.MessageHeader.Received.Length);
			// The date is expected to come from the first Received field, the topmost one, taken
			// after its semicolon.
			Assert.Equal("Tue, 1 Dec 2026 10:20:30 +0900", reader.MessageHeader.GetReceivedDate());
			Assert.Equal(Boundary, reader.MessageHeader.GetBoundary());
			// The count is six: two Received, plus From, To, Subject and the folded Content-Type
			// counted once, which shows that continuation lines are joined into their field.
			Assert.Equal(6, reader.MessageHeader.Headers.Length);

			AstMailMessageReader.AstMessageBody.AstPart[] parts = reader.MessageBody.Parts;
			Assert.Equal(2, parts.Length);
			Assert.Equal("utf-8", parts[0].PartHeader.GetCharset());
			// The soft break '=' at the line end joins "line one" to the next line, whose leading
			// space supplies the gap, and =C3=A9 is decoded with the part's utf-8 charset.
			Assert.Equal("line one continued\r\nline é", parts[0].PartBody.Body);
			// For a multipart message, the top-level Body is expected to be the first part's text.
			Assert.Equal(parts[0].PartBody.Body, reader.MessageBody.Body);
			Assert.Equal("data.bin", parts[1].PartHeader.GetFilename());
			// The base64 payload includes a 0 byte and a 255 byte, so any text round trip that
			// dropped or remapped them would fail here.
			Assert.Equal(new byte[] { 1, 2, 3, 0, 255 }, parts[1].PartBody.BinaryValue);
		}

		[Fact]
		public void ReaderOfSinglePartAndBrokenMessages()
		{
			// A single-part message: Parts stays null, a leading ".." is reduced to ".", and the
			// final "." terminator line and the trailing line break are dropped from Body.
			AstMailMessageReader single = new AstMailMessageReader(
				"Subject: plain\r\nContent-Type: text/plain; charset=us-ascii\r\n\r\n..dot line\r\nend\r\n.\r\n");
			Assert.Null(single.MessageBody.Parts);
			Assert.Equal(".dot line\r\nend", single.MessageBody.Body);
			// A header field that is absent reads as an empty string, not null.
			Assert.Equal("", single.MessageHeader.To);

			// no blank line between header and body: nothing is analysed
			Assert.Null(new AstMailMessageReader("Subject: x\r\n").MessageHeader);

			// a first part with no header block is all body
			AstMailMessageReader headerless = new AstMailMessageReader("Content-Type: multipart/mixed; boundary=b\r\n\r\n" +
				"--b\r\nplain\r\n--b\r\nContent-Type: text/plain; charset=us-ascii\r\n\r\nsecond\r\n--b--\r\n");
			// The first part has no blank line after its boundary, so "plain" is all body. The
			// message's Body is then empty, and that part's bytes are reported through BinaryValue
			// instead.
			Assert.Equal(2, headerless.MessageBody.Parts.Length);
			Assert.Equal("", headerless.MessageBody.Body);
			Assert.Equal(Encoding.ASCII.GetBytes("plain"), headerless.MessageBody.BinaryValue);
			Assert.Equal("second", headerless.MessageBody.Parts[1].PartBody.Body);
		}

		[Fact]
		public void WriterComposesMessageThatReaderReadsBack()
		{
			// AddPart takes a file path, so a real temporary file is attached; its file name is
			// later expected as the part's filename.
			string file = Path.GetTempFileName();
			File.WriteAllBytes(file, new byte[] { 9, 8, 7 });
			AstMailMessageWriter writer = new AstMailMessageWriter();
			writer.MessageHeader.From = "送信者 <from@example.com>";
			// The second address has a quoted display name containing angle brackets, which must
			// survive encoding and parsing unchanged.
			writer.MessageHeader.To = "to@example.com, \"A <B>\" <a@example.com>";
			writer.MessageHeader.Subject = "件名";
			writer.MessageHeader.AddHeader("X-Test: yes");
			// A line starting with "." checks that such a line comes back unchanged after writing
			// and reading.
			writer.MessageBody.Body = "本文\r\n.dot";
			writer.MessageBody.AddPart(file, AstMailMessageWriter.AstFileEncodingType.Base64);

			AstMailMessageReader reader = new AstMailMessageReader(writer.GetMessage());
			Assert.Equal("件名", reader.MessageHeader.Subject);
			Assert.Equal("送信者 <from@example.com>", reader.MessageHeader.From);
			Assert.Equal("to@example.com, \"A <B>\" <a@example.com>", reader.MessageHeader.To);
			// Header lookup is expected to ignore case: the field is added as X-Test and read back
			// as x-test.
			Assert.Equal("yes", reader.MessageHeader.GetHeaderValue("x-test"));
			// Adding a file part makes the message multipart, so the body text is part 0 and the
			// file is part 1.
			Assert.Equal("本文\r\n.dot", reader.MessageBody.Parts[0].PartBody.Body);
			Assert.Equal(Path.GetFileName(file), reader.MessageBody.Parts[1].PartHeader.GetFilename());
			Assert.Equal(new byte[] { 9, 8, 7 }, reader.MessageBody.Parts[1].PartBody.BinaryValue);

			// a writer set up from a received message keeps its fields and its file part
			AstMailMessageWriter forward = new AstMailMessageWriter(Received);
			Assert.Equal("sender@example.com", forward.MessageHeader.From);
			// Rewriting the received message and reading it again must keep both the encoded
			// subject and the binary attachment of Received.
			AstMailMessageReader again = new AstMailMessageReader(forward.GetMessage());
			Assert.Equal("テスト", again.MessageHeader.Subject);
			Assert.Equal(new byte[] { 1, 2, 3, 0, 255 }, again.MessageBody.Parts[1].PartBody.BinaryValue);
			File.Delete(file);
		}

		[Fact]
		public void SmtpSendsToEveryRecipientAndStripsBcc()
		{
			AstMailMessageWriter writer = new AstMailMessageWriter();
			writer.MessageHeader.From = "From Me <me@example.com>";
			writer.MessageHeader.To = "to@example.com";
			writer.MessageHeader.Cc = "cc@example.com";
			writer.MessageHeader.Bcc = "hidden@example.com";
			writer.MessageHeader.Subject = "hello";
			writer.MessageBody.Body = "body";

			// The fake server answers 250 to every ordinary command, so the assertions rest only
			// on the order of the command lines it records.
			using (FakeSmtpServer server = new FakeSmtpServer())
			{
				AstSMTP smtp = new AstSMTP { Server = "127.0.0.1", Port = server.Port };
				Assert.True(smtp.Connect());
				Assert.True(smtp.SendMessage(writer.GetMessage()));
				Assert.True(smtp.Close());
				server.WaitForSessions(1);

				// The client is expected to greet with HELO and the local host name, and to put
				// only the bare address from From into MAIL FROM. It then sends one RCPT TO each
				// for To, Cc and Bcc, in that order, before DATA.
				Assert.Equal(new[] { "HELO " + System.Net.Dns.GetHostName(), "MAIL FROM:<me@example.com>", "RCPT TO:<to@example.com>",
					"RCPT TO:<cc@example.com>", "RCPT TO:<hidden@example.com>", "DATA" }, server.Commands.GetRange(0, 6));
				string sent = server.Messages[0];
				// The Bcc address gets the message as a recipient, but it must not appear anywhere
				// in the sent text, while Cc stays as a header.
				Assert.DoesNotContain("hidden@example.com", sent);
				Assert.Contains("Cc: cc@example.com\r\n", sent);
				Assert.Equal("hello", new AstMailMessageReader(sent).MessageHeader.Subject);
			}
			// With no server set, Connect is expected to return false rather than throw.
			Assert.False(new AstSMTP().Connect());
		}

		[Fact]
		public void SmtpSendsNoTextWhenDataIsRefusedAndClosesAResetConnection()
		{
			AstMailMessageWriter writer = new AstMailMessageWriter();
			writer.MessageHeader.From = "me@example.com";
			writer.MessageHeader.To = "to@example.com";
			writer.MessageHeader.Subject = "refused";
			writer.MessageBody.Body = "body";
			// Reject = "DATA" makes the server answer 554 to DATA, so SendMessage must report
			// failure.
			using (FakeSmtpServer server = new FakeSmtpServer { Reject = "DATA" })
			{
				AstSMTP smtp = new AstSMTP { Server = "127.0.0.1", Port = server.Port };
				Assert.True(smtp.Connect());
				Assert.False(smtp.SendMessage(writer.GetMessage()));
				smtp.Close();
				server.WaitForSessions(1);
				// Skipping the greeting line, the only verbs allowed are MAIL, RCPT, DATA and
				// QUIT. Had the client sent the message text after the refusal, the fake server
				// would have recorded those lines as commands, and the list would be longer.
				Assert.Equal(new[] { "MAIL", "RCPT", "DATA", "QUIT" }, server.Commands.GetRange(1, server.Commands.Count - 1).ConvertAll(c => c.Split(' ')[0]));
			}

			// A raw listener plays a server that greets, answers one command, then resets the
			// connection.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			AstSMTP reset = new AstSMTP { Server = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port };
			Task serve = Task.Run(() =>
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					StreamReader reader = new StreamReader(client.GetStream());
					client.GetStream().Write(Encoding.ASCII.GetBytes("220 hi\r\n"), 0, 8);
					reader.ReadLine();
					client.GetStream().Write(Encoding.ASCII.GetBytes("250 ok\r\n"), 0, 8);
					// A linger option with a zero timeout makes disposing the client send a TCP
					// reset instead of a normal close.
					client.LingerState = new LingerOption(true, 0);
				}
			});
			Assert.True(reset.Connect());
			serve.Wait();
			listener.Stop();
			// The pause lets the reset reach the client before Close is called, so Close must then
			// report failure.
			Thread.Sleep(200);
			Assert.False(reset.Close());
		}

		[Fact]
		public void PopFetchesListsAndDeletesMessages()
		{
			using (FakePop3Server server = new FakePop3Server())
			{
				server.Mailbox.Add("Subject: first\r\n\r\none");
				server.Mailbox.Add(Received);
				// LeaveMessage = false asks the client to delete the messages on the server.
				AstPOP pop = new AstPOP { Server = "127.0.0.1", Port = server.Port, UserId = "user", Password = "secret", LeaveMessage = false };
				Assert.True(pop.Connect());
				Assert.Equal(2, pop.GetMessageCount());
				// Each entry is LIST's "number size" line, where the size is the string length
				// that the fake server reports.
				Assert.Equal(new[] { "1 " + server.Mailbox[0].Length, "2 " + server.Mailbox[1].Length }, pop.GetMessageList());
				Assert.Equal("Subject: first\r\n\r\none", pop.ReceiveMessage(1));
				// The second message passes through the server's dot-stuffing in RETR and back,
				// and must still parse.
				Assert.Equal("テスト", new AstMailMessageReader(pop.ReceiveMessage(2)).MessageHeader.Subject);
				Assert.True(pop.Close());
				server.WaitForSessions(1);

				Assert.Equal(new[] { "USER user", "PASS secret" }, server.Commands.GetRange(0, 2));
				// The fake server applies DELE only at QUIT, so an empty mailbox after Close shows
				// that Close sent QUIT after the deletions.
				Assert.Contains("DELE 2", server.Commands);
				Assert.Empty(server.Mailbox);
			}
		}

		[Fact]
		public void PopKeepsMessagesWhenAskedAndReportsEmptyMailbox()
		{
			using (FakePop3Server server = new FakePop3Server())
			{
				AstPOP pop = new AstPOP { Server = "127.0.0.1", Port = server.Port };
				Assert.True(pop.Connect());
				// An empty mailbox is expected to give a null list, not an empty array.
				Assert.Null(pop.GetMessageList());
				// The message is added after login; the fake server reads the mailbox on each
				// command, so RETR 1 still finds it.
				server.Mailbox.Add("Subject: kept\r\n\r\nx");
				Assert.Equal("Subject: kept\r\n\r\nx", pop.ReceiveMessage(1));
				pop.Close();
				server.WaitForSessions(1);
				// With the default settings, no DELE is expected, and the message stays on the
				// server.
				Assert.DoesNotContain("DELE 1", server.Commands);
				Assert.Single(server.Mailbox);
			}
		}

		[Fact]
		public void PopDecodesJapaneseAcrossReadsAndReturnsNothingForARefusedMessage()
		{
			string japanese = "";
			// Thirty repeats make the body long enough that the client has to read it from the
			// socket in several pieces.
			for (int i = 0; i < 30; i++) japanese += "観測メールの送信テスト、";
			// ListedSize = 101 makes LIST n report a size that differs from the real length; the
			// whole text must still arrive.
			using (FakePop3Server server = new FakePop3Server { ListedSize = 101 })
			{
				// The ISO-2022-JP bytes are 7-bit, so turning them into an ASCII string keeps them
				// unchanged for the ASCII fake server.
				server.Mailbox.Add("Subject: jp\r\n\r\n" + Encoding.ASCII.GetString(Encoding.GetEncoding("iso-2022-jp").GetBytes(japanese)));
				AstPOP pop = new AstPOP { Server = "127.0.0.1", Port = server.Port, Timeout = 3000 };
				Assert.True(pop.Connect());
				// The client is expected to decode the ISO-2022-JP body back to the original text,
				// however the bytes were split across reads.
				Assert.Equal("Subject: jp\r\n\r\n" + japanese, pop.ReceiveMessage(1));
				// Message 5 doesn't exist, so the server answers -ERR, and ReceiveMessage is
				// expected to return an empty string.
				Assert.Equal("", pop.ReceiveMessage(5));
				Assert.True(pop.Close());
			}
		}
	}
}
