/*
 * Sends one fixed message through an SMTP server, then prints every message in a POP3 mailbox,
 * showing the Alleza mail classes working together. The writer's header and body are filled in
 * before GetMessage turns them into text for SendMessage. On the POP3 side the program counts the
 * messages and fetches each one by number, handing the text to a reader for its fields and file
 * parts. Exit code 2 means too few arguments, 1 a failed send or login, and 0 success.
 */
using System;
using Alleza.Mail;

namespace AllezaExample
{
	/// <summary>
	/// Composes a message, sends it over SMTP, then fetches the mailbox over POP3 and prints
	/// each message.
	/// Usage: AllezaExample SMTP-HOST SMTP-PORT POP-HOST POP-PORT [USER PASSWORD]
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 4)
			{
				Console.WriteLine("usage: AllezaExample SMTP-HOST SMTP-PORT POP-HOST POP-PORT [USER PASSWORD]");
				return 2;
			}

			AstMailMessageWriter writer = new AstMailMessageWriter();
			writer.MessageHeader.From = "Example <example@localhost>";
			writer.MessageHeader.To = "user@localhost";
			writer.MessageHeader.Subject = "Alleza example";
			writer.MessageHeader.Date = DateTime.Now.ToString("r");
			writer.MessageBody.Body = "Sent by the Alleza example.";

			AstSMTP smtp = new AstSMTP { Server = args[0], Port = int.Parse(args[1]) };
			// Short-circuit: SendMessage runs only after Connect succeeds, and Close is called on
			// both the failure and the success path.
			if (!smtp.Connect() || !smtp.SendMessage(writer.GetMessage()))
			{
				Console.WriteLine("SMTP send failed");
				smtp.Close();
				return 1;
			}
			smtp.Close();
			Console.WriteLine("sent");

			AstPOP pop = new AstPOP { Server = args[2], Port = int.Parse(args[3]) };
			// Credentials are set only when both are given; with exactly five arguments the fifth
			// is ignored.
			if (args.Length >= 6)
			{
				pop.UserId = args[4];
				pop.Password = args[5];
			}
			if (!pop.Connect())
			{
				Console.WriteLine("POP3 login failed");
				pop.Close();
				return 1;
			}
			int count = pop.GetMessageCount();
			// POP3 message numbers start at 1, so the loop runs from 1 to count inclusive.
			for (int i = 1; i <= count; i++)
			{
				AstMailMessageReader reader = new AstMailMessageReader(pop.ReceiveMessage(i));
				Console.WriteLine("From:    " + reader.MessageHeader.From);
				Console.WriteLine("Subject: " + reader.MessageHeader.Subject);
				Console.WriteLine("Date:    " + reader.MessageHeader.Date);
				Console.WriteLine(reader.MessageBody.Body);
				if (reader.MessageBody.Parts != null)
				{
					foreach (AstMailMessageReader.AstMessageBody.AstPart part in reader.MessageBody.Parts)
					{
						if (part.PartHeader != null && part.PartHeader.GetFilename() != "")
							Console.WriteLine("File:    " + part.PartHeader.GetFilename());
					}
				}
				Console.WriteLine();
			}
			pop.Close();
			return 0;
		}
	}
}
