using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace KansokuMail.Tests.Helpers
{
	/// <summary>
	/// Base of the loopback test servers: listens on 127.0.0.1 at a free port, serves one
	/// client at a time on a background thread and records every command line it receives.
	/// </summary>
	public abstract class FakeServer : IDisposable
	{
		private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		private readonly Thread thread;
		public readonly List<string> Commands = new List<string>();
		private int sessions;

		protected FakeServer()
		{
			listener.Start();
			thread = new Thread(AcceptLoop) { IsBackground = true };
			thread.Start();
		}

		public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

		private void AcceptLoop()
		{
			try
			{
				while (true)
				{
					using (TcpClient client = listener.AcceptTcpClient())
					{
						client.ReceiveTimeout = 10000;
						NetworkStream ns = client.GetStream();
						StreamReader reader = new StreamReader(ns, Encoding.ASCII);
						StreamWriter writer = new StreamWriter(ns, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
						try { Serve(reader, writer); }
						catch (IOException) { }
						Interlocked.Increment(ref sessions);
					}
				}
			}
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
		}

		/// <summary>Waits until count client sessions have ended (the clients don't wait for them).</summary>
		public void WaitForSessions(int count)
		{
			for (int i = 0; i < 100 && Volatile.Read(ref sessions) < count; i++)
				Thread.Sleep(50);
		}

		protected string ReadCommand(StreamReader reader)
		{
			string line = reader.ReadLine();
			if (line != null)
				lock (Commands) Commands.Add(line);
			return line;
		}

		protected abstract void Serve(StreamReader reader, StreamWriter writer);

		public void Dispose()
		{
			listener.Stop();
		}
	}

	/// <summary>SMTP server that accepts every message but the Reject command's, and keeps its DATA text.</summary>
	public class FakeSmtpServer : FakeServer
	{
		public readonly List<string> Messages = new List<string>();
		public string Reject = "";

		protected override void Serve(StreamReader reader, StreamWriter writer)
		{
			writer.WriteLine("220 localhost ESMTP test");
			string line;
			while ((line = ReadCommand(reader)) != null)
			{
				string verb = line.Split(' ')[0].ToUpperInvariant();
				if (verb == Reject)
				{
					writer.WriteLine("554 refused");
				}
				else if (verb == "DATA")
				{
					writer.WriteLine("354 go ahead");
					StringBuilder data = new StringBuilder();
					string dataLine;
					while ((dataLine = reader.ReadLine()) != null && dataLine != ".")
						data.Append(dataLine).Append("\r\n");
					lock (Messages) Messages.Add(data.ToString());
					writer.WriteLine("250 queued");
				}
				else if (verb == "QUIT")
				{
					writer.WriteLine("221 bye");
					return;
				}
				else
				{
					writer.WriteLine("250 ok");
				}
			}
		}
	}

	/// <summary>POP3 server over a mailbox of messages; DELE marks are applied at QUIT.</summary>
	public class FakePop3Server : FakeServer
	{
		public readonly List<string> Mailbox = new List<string>();
		public string Password = null;		// null takes any
		public int ListedSize = 0;			// size that LIST n reports, 0 for the message's own

		protected override void Serve(StreamReader reader, StreamWriter writer)
		{
			Reply(writer, "+OK ready");
			List<int> deleted = new List<int>();
			string line;
			while ((line = ReadCommand(reader)) != null)
			{
				string[] parts = line.Split(' ');
				string verb = parts[0].ToUpperInvariant();
				int n;
				int.TryParse(parts.Length > 1 ? parts[1] : "", out n);
				if (verb == "PASS" ? Password != null && parts[1] != Password : n > Mailbox.Count)
				{
					Reply(writer, "-ERR refused");
					continue;
				}
				switch (verb)
				{
					case "STAT":
						Reply(writer, "+OK " + Mailbox.Count + " " + TotalSize());
						break;
					case "LIST":
						if (n > 0)
						{
							Reply(writer, "+OK " + n + " " + (ListedSize > 0 ? ListedSize : Mailbox[n - 1].Length));
							break;
						}
						Reply(writer, "+OK " + Mailbox.Count + " messages");
						for (int i = 0; i < Mailbox.Count; i++)
							Reply(writer, (i + 1) + " " + Mailbox[i].Length);
						Reply(writer, ".");
						break;
					case "RETR":
						Reply(writer, "+OK " + Mailbox[n - 1].Length + " octets");
						Reply(writer, Mailbox[n - 1].Replace("\r\n.", "\r\n.."));
						Reply(writer, ".");
						break;
					case "DELE":
						deleted.Add(n - 1);
						Reply(writer, "+OK deleted");
						break;
					case "QUIT":
						deleted.Sort();
						for (int i = deleted.Count - 1; i >= 0; i--)
							Mailbox.RemoveAt(deleted[i]);
						Reply(writer, "+OK bye");
						return;
					default:
						Reply(writer, "+OK");
						break;
				}
			}
		}

		// a client may close before it reads a reply: the reply may fail
		private static void Reply(StreamWriter writer, string line)
		{
			try { writer.WriteLine(line); }
			catch (IOException) { }
		}

		private int TotalSize()
		{
			int size = 0;
			foreach (string m in Mailbox) size += m.Length;
			return size;
		}
	}
}
