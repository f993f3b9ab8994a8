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
					}
				}
			}
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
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

	/// <summary>SMTP server that accepts every message and keeps its DATA text.</summary>
	public class FakeSmtpServer : FakeServer
	{
		public readonly List<string> Messages = new List<string>();

		protected override void Serve(StreamReader reader, StreamWriter writer)
		{
			writer.WriteLine("220 localhost ESMTP test");
			string line;
			while ((line = ReadCommand(reader)) != null)
			{
				string verb = line.Split(' ')[0].ToUpperInvariant();
				if (verb == "DATA")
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

		protected override void Serve(StreamReader reader, StreamWriter writer)
		{
			writer.WriteLine("+OK ready");
			List<int> deleted = new List<int>();
			string line;
			while ((line = ReadCommand(reader)) != null)
			{
				string[] parts = line.Split(' ');
				string verb = parts[0].ToUpperInvariant();
				int n;
				int.TryParse(parts.Length > 1 ? parts[1] : "", out n);
				switch (verb)
				{
					case "STAT":
						writer.WriteLine("+OK " + Mailbox.Count + " " + TotalSize());
						break;
					case "LIST":
						if (n > 0)
						{
							writer.WriteLine("+OK " + n + " " + Mailbox[n - 1].Length);
							break;
						}
						writer.WriteLine("+OK " + Mailbox.Count + " messages");
						for (int i = 0; i < Mailbox.Count; i++)
							writer.WriteLine((i + 1) + " " + Mailbox[i].Length);
						writer.WriteLine(".");
						break;
					case "RETR":
						writer.WriteLine("+OK " + Mailbox[n - 1].Length + " octets");
						writer.Write(Mailbox[n - 1].Replace("\r\n.", "\r\n.."));
						writer.WriteLine();
						writer.WriteLine(".");
						break;
					case "DELE":
						deleted.Add(n - 1);
						writer.WriteLine("+OK deleted");
						break;
					case "QUIT":
						deleted.Sort();
						for (int i = deleted.Count - 1; i >= 0; i--)
							Mailbox.RemoveAt(deleted[i]);
						writer.WriteLine("+OK bye");
						return;
					default:
						writer.WriteLine("+OK");
						break;
				}
			}
		}

		private int TotalSize()
		{
			int size = 0;
			foreach (string m in Mailbox) size += m.Length;
			return size;
		}
	}
}
