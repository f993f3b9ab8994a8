/*
 * Unit tests for the Alleza helper classes. They cover header splitting, parameter parsing,
 * address and encoded-word handling, dot-stuffing, quoted-printable, DES and a few small
 * utilities. The WinForms helpers are run on real controls and forms. The file-dialog checks go
 * through FormTestHelper.CloseModals, which closes each window that opens and returns its caption
 * and text.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Alleza.Mail;
using Alleza.Tool;
using KansokuMail.Tests.Helpers;
using Xunit;

namespace KansokuMail.Tests
{
	public class AllezaToolTests
	{
		private readonly AstMailMessageAnalyzeTool tool = new AstMailMessageAnalyzeTool();

		[Fact]
		public void HeadersAreSplitWithFoldedLinesJoined()
		{
			// A continuation line starting with a space or tab is joined to the field above it
			// with one space. Fields after a blank line are still returned.
			string[] headers = tool.ConvertToHeaders("To: a@x.com,\r\n b@x.com\r\nSubject: s\r\n\tmore\r\n\r\nX-Empty:");
			Assert.Equal(new[] { "To: a@x.com, b@x.com", "Subject: s more", "X-Empty:" }, headers);
			// Empty input gives an empty array, not null.
			Assert.Empty(tool.ConvertToHeaders(""));
		}

		[Fact]
		public void ParameterValuesEndAtSemicolonAndKeepEqualsSigns()
		{
			string contentType = "Content-Type: text/plain; charset=\"utf-8\"; format=flowed";
			// Quotes around a value are removed, and a value ends at the next semicolon.
			Assert.Equal("utf-8", tool.GetParameterValue(contentType, "charset"));
			Assert.Equal("flowed", tool.GetParameterValue(contentType, "format"));
			// Equals signs inside a quoted value stay part of it.
			Assert.Equal("==a=b==", tool.GetParameterValue("multipart/mixed; boundary=\"==a=b==\"", "boundary"));
			// Parameter names match regardless of case, and a missing parameter gives an empty
			// string.
			Assert.Equal("iso-2022-jp", tool.GetParameterValue("text/plain; CHARSET=iso-2022-jp", "charset"));
			Assert.Equal("", tool.GetParameterValue("text/plain", "charset"));
		}

		[Fact]
		public void AddressTextKeepsEveryAddressAndEncodesNames()
		{
			// Addresses are rejoined with a folding line break after each comma, and a quoted
			// ASCII name with brackets is kept as it is.
			Assert.Equal("x@y.com,\r\n \"A <B>\" <a@b.com>", tool.ConvertToEncodedAddressText("x@y.com, \"A <B>\" <a@b.com>"));
			Assert.Equal("\"A\" (c) <a@b.com>", tool.ConvertToEncodedAddressText("\"A\" (c) <a@b.com>"));
			// A comment with non-ASCII text is encoded inside the parentheses, with a space put
			// before it.
			Assert.Equal("a@b.com (" + tool.ConvertToEncodedHeader("名前") + ")", tool.ConvertToEncodedAddressText("a@b.com(名前)"));
			// A non-ASCII display name is encoded, and decoding the header restores the input.
			Assert.Equal("名前 <a@b.com>", tool.ConvertToDecodedHeader(tool.ConvertToEncodedAddressText("名前 <a@b.com>")));
			Assert.Equal("", tool.ConvertToEncodedAddressText(""));
		}

		[Fact]
		public void HeaderTextTools()
		{
			Assert.Equal("Subject", tool.GetHeaderName("Subject: =?iso-2022-jp?Q?=1B$B$3$s=1B(B?="));
			Assert.Equal("こん", tool.GetHeaderValue("Subject: =?iso-2022-jp?Q?=1B$B$3$s=1B(B?="));
			// Dot-stuffing doubles a leading dot on each line and turns a bare LF into CRLF; the
			// reverse halves the dots.
			Assert.Equal("..a\r\n..b", tool.ConvertToDoubleDotStart(".a\n.b"));
			Assert.Equal(".a\r\n.b", tool.ConvertToSingleDotStart("..a\r\n..b"));
			// A <br> becomes CRLF, a </td> becomes a tab, and the <td> tag is dropped.
			Assert.Equal("a\r\nbc\t", tool.ConvertHtmlToNormalText("a<br>b<td>c</td>"));
			// Only bare addresses come back, with display names and angle brackets removed.
			Assert.Equal(new[] { "a@b.com", "c@d.org" }, tool.GetMailAddressArray("A <a@b.com>, c@d.org"));
			Assert.True(tool.IsMailAddress("a@b.com"));
			Assert.False(tool.IsMailAddress("<a@b.com>"));
			Assert.Equal("x", tool.TrimEndCRLF("x\r\n\r\n"));
		}

		[Fact]
		public void QuotedPrintableKeepsLineBreaksAndDropsSoftBreaks()
		{
			AstQuotedPrintable qp = new AstQuotedPrintable();
			// Hard line breaks decode to CRLF whether written as CRLF or LF.
			Assert.Equal(new byte[] { 0x61, 0x0D, 0x0A, 0x62 }, qp.DecodeToBytes("a\r\nb"));
			Assert.Equal(new byte[] { 0x61, 0x0D, 0x0A, 0x62 }, qp.DecodeToBytes("a\nb"));
			// The soft break "=" at the line end is dropped, and =3D decodes to "=".
			Assert.Equal(new byte[] { 0x61, 0x62, 0x3D }, qp.DecodeToBytes("a=\r\nb=3D"));
			byte[] bytes = Encoding.UTF8.GetBytes("é = x\r\n");
			// The round trip covers a non-ASCII byte pair, a literal "=" and a trailing line
			// break.
			Assert.Equal(bytes, qp.DecodeToBytes(qp.EncodeFromBytes(bytes)));
		}

		[Fact]
		public void SmallTools()
		{
			AstCryptogram des = new AstCryptogram();
			// DES uses an 8-byte key, so the test key is exactly eight ASCII bytes.
			byte[] key = Encoding.ASCII.GetBytes("8bytekey");
			byte[] secret = des.Encrypt(Encoding.ASCII.GetBytes("secret"), key);
			Assert.Equal("secret", Encoding.ASCII.GetString(des.Decrypt(secret, key)));

			// ConvertArrayLength pads with the element type's default or truncates, and a null
			// input gives a new array of defaults.
			Assert.Equal(new[] { 1, 2, 0 }, AstArray.ConvertArrayLength(new[] { 1, 2 }, 3));
			Assert.Equal(new[] { "a" }, AstArray.ConvertArrayLength(new[] { "a", "b" }, 1));
			Assert.Equal(new object[2], AstArray.ConvertArrayLength((object[])null, 2));

			AstBoolCount count = new AstBoolCount();
			// Each assignment to Entry counts one true or one false.
			count.Entry = true; count.Entry = false; count.Entry = true;
			Assert.Equal(2, count.TrueCount);
			Assert.Equal(1, count.FalseCount);
			count.Reset();
			Assert.Equal(0, count.TrueCount + count.FalseCount);

			DateTime start = DateTime.Now;
			AstOther.Pause(150, false);
			Assert.True((DateTime.Now - start).TotalMilliseconds >= 150);

			System.IO.StringWriter output = new System.IO.StringWriter();
			Console.SetOut(output);
			AstDebug.ConsoleWriteTicks("mark");
			// Standard output is restored before the assertion, so a failure can't leave Console
			// writing into the StringWriter.
			Console.SetOut(new System.IO.StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
			// The expected line is the label, a colon, a tab and a tick count, ended with CRLF.
			Assert.Matches(@"^mark:\t\d+\r\n$", output.ToString());
		}

		[Fact]
		public void WinFormsHelpers()
		{
			ComboBox combo = new ComboBox();
			combo.Items.AddRange(new object[] { "apple", "banana" });
			// "ban" is expected to select "banana", at index 1; a combo box with no items keeps
			// SelectedIndex at -1.
			combo.Text = "ban";
			AstControlManager.SetComboBoxMatchingItem(combo);
			Assert.Equal(1, combo.SelectedIndex);
			ComboBox empty = new ComboBox();
			AstControlManager.SetComboBoxMatchingItem(empty);
			Assert.Equal(-1, empty.SelectedIndex);

			using (Form owner = new Form { IsMdiContainer = true })
			using (Form owned = new Form { Name = "child" })
			{
				owner.AddOwnedForm(owned);
				Assert.Same(owned, AstFormManager.GetOwnedForm(owner, "child"));
				Assert.Null(AstFormManager.GetOwnedForm(owner, "none"));

				object tag = new object();
				Form mdi1 = new Form { Name = "doc", MdiParent = owner, Tag = tag };
				Form mdi2 = new Form { Name = "doc", MdiParent = owner };
				owner.Show(); mdi1.Show(); mdi2.Show();
				// Both children named "doc" are counted, while GetMdiChild also needs the Tag to
				// match, which picks mdi1.
				Assert.Equal(2, AstFormManager.GetMdiChildrenCount(owner, "doc"));
				Assert.Same(mdi1, AstFormManager.GetMdiChild(owner, "doc", tag));
				AstFormManager.CloseAllMdiChildren(owner);
				Assert.Empty(owner.MdiChildren);

				owner.WindowState = FormWindowState.Minimized;
				AstFormManager.ActivateAndSetState(owner);
				// ActivateAndSetState is expected to restore a minimized form to Normal.
				Assert.Equal(FormWindowState.Normal, owner.WindowState);
			}

			string name = "x";
			// CloseModals closes the open-file dialog as soon as it appears, which gives an empty
			// name. The caption it records starts with the title passed in.
			var seen = FormTestHelper.CloseModals(() =>
				name = AstFileDialogManager.GetOpenFileName("pick a zip", AstFileDialogManager.DialogFilterContents.ZipFile, ""));
			Assert.Equal("", name);
			Assert.StartsWith("pick a zip|", seen[0]);
			seen = FormTestHelper.CloseModals(() =>
				name = AstFileDialogManager.GetSaveFileName("save csv", AstFileDialogManager.DialogFilterContents.CsvFile, ""));
			Assert.Equal("", name);
			Assert.StartsWith("save csv|", seen[0]);
		}
	}
}
