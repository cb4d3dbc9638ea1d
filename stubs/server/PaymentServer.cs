// Stand-in for the payment server, which can't be had here. A small HTTP server on 127.0.0.1
// answering the program's requests - the proxy-form ones ("POST http://host/path HTTP/1.1") that
// arrive when http_proxy (or WebRequest.DefaultWebProxy) points at it - and the updater's two
// files. Users, balances, favourites, bills, messages and payments live in memory
// (PaymentServer.Requests.cs); providers, banks and the update come from catalogue.xml beside it.
// Run: mono IXTADOR.Server.exe PORT [START_BALANCE]
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace IXTADOR.Server
{
	public partial class PaymentServer
	{
		public const decimal DefaultBalance = 100m;

		private TcpListener listener;

		/// <summary>
		/// Where the "SMS" to users (a new password, a bill) and the calls made are written
		/// </summary>
		public TextWriter Out = Console.Out;

		public PaymentServer(decimal startBalance)
		{
			this.startBalance = startBalance;
			catalogue = XElement.Load(Path.Combine(Path.GetDirectoryName(new Uri(typeof(PaymentServer).Assembly.CodeBase).LocalPath), "catalogue.xml"));
		}

		public static void Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: mono IXTADOR.Server.exe PORT [START_BALANCE]");
				return;
			}
			PaymentServer server = new PaymentServer(args.Length > 1 ? Amount(args[1]) : DefaultBalance);
			server.Start(int.Parse(args[0]));
			Console.WriteLine("Payment server stand-in on 127.0.0.1:" + server.Port);
			Thread.Sleep(Timeout.Infinite);
		}

		public int Port
		{
			get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
		}

		/// <summary>
		/// Listens on 127.0.0.1:port (0 takes a free port, see Port)
		/// </summary>
		public void Start(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Thread accept = new Thread(Accept);
			accept.IsBackground = true;
			accept.Start();
		}

		public void Stop()
		{
			listener.Stop();
		}

		private void Accept()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (SocketException)
				{
					return;
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(delegate
				{
					try
					{
						Serve(client);
					}
					catch (Exception e)
					{
						Out.WriteLine("request failed: " + e.Message);
					}
				});
			}
		}

		/// <summary>
		/// One HTTP exchange a connection: the request line's URL may be absolute (proxy form)
		/// or a path; POST goes to the protocol, GET of *.xml / *.cab to the updater's files.
		/// </summary>
		private void Serve(TcpClient client)
		{
			using (client)
			{
				NetworkStream stream = client.GetStream();
				string[] line = ReadLine(stream).Split(' ');
				int length = 0;
				for (string header = ReadLine(stream); header != ""; header = ReadLine(stream))
				{
					string[] h = header.Split(new char[] {':'}, 2);
					if (h[0].Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
						length = int.Parse(h[1].Trim());
					if (h[0].Equals("Expect", StringComparison.OrdinalIgnoreCase))
						Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
				}
				byte[] body = new byte[length];
				for (int n = 0, read = 1; n < length && read > 0; n += read)
					read = stream.Read(body, n, length - n);

				string path = line[1].StartsWith("/") ? line[1] : new Uri(line[1]).AbsolutePath;
				if (line[0] == "POST")
					Reply(stream, "200 OK", "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(Handle(Encoding.UTF8.GetString(body))));
				else if (path.EndsWith(".xml"))
					Reply(stream, "200 OK", "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(VersionInfo()));
				else if (path.EndsWith(".cab"))
					Reply(stream, "200 OK", "application/vnd.ms-cab-compressed", Cabinet("app.xml", Encoding.UTF8.GetBytes(VersionInfo())));
				else
					Reply(stream, "404 Not Found", "text/plain", Encoding.ASCII.GetBytes(path));
			}
		}

		private static string ReadLine(Stream stream)
		{
			StringBuilder sb = new StringBuilder();
			for (int b = stream.ReadByte(); b != -1 && b != '\n'; b = stream.ReadByte())
				if (b != '\r')
					sb.Append((char)b);
			return sb.ToString();
		}

		private static void Write(Stream stream, string text)
		{
			byte[] data = Encoding.ASCII.GetBytes(text);
			stream.Write(data, 0, data.Length);
		}

		private static void Reply(Stream stream, string status, string type, byte[] data)
		{
			Write(stream, "HTTP/1.1 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n");
			stream.Write(data, 0, data.Length);
		}

		private string VersionInfo()
		{
			XElement update = catalogue.Element("update");
			return new XElement("VersionInfo", new XElement("Version", (string)update.Attribute("version")),
				new XElement("ReleaseDate", (string)update.Attribute("date")),
				new XElement("Comment", (string)update.Attribute("comment"))).ToString(SaveOptions.DisableFormatting);
		}

		/// <summary>
		/// The offered update: a cabinet file (MS-CAB) holding one file, stored without compression
		/// </summary>
		private static byte[] Cabinet(string name, byte[] data)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			int files = 36 + 8, blocks = files + 16 + name.Length + 1;
			DateTime now = DateTime.Now;
			w.Write(Encoding.ASCII.GetBytes("MSCF"));
			w.Write(0); w.Write(blocks + 8 + data.Length); w.Write(0); w.Write(files); w.Write(0);
			w.Write((byte)3); w.Write((byte)1); w.Write((short)1); w.Write((short)1);
			w.Write((short)0); w.Write((short)0); w.Write((short)0);
			w.Write(blocks); w.Write((short)1); w.Write((short)0);
			w.Write(data.Length); w.Write(0); w.Write((short)0);
			w.Write((ushort)(((now.Year - 1980) << 9) | (now.Month << 5) | now.Day));
			w.Write((ushort)((now.Hour << 11) | (now.Minute << 5) | (now.Second / 2)));
			w.Write((short)0x20);
			w.Write(Encoding.ASCII.GetBytes(name + "\0"));
			w.Write(0); w.Write((ushort)data.Length); w.Write((ushort)data.Length);
			w.Write(data);
			return ms.ToArray();
		}

		/// <summary>
		/// The program's key: see User.EncryptionKey
		/// </summary>
		private static byte[] Key(string login, string password)
		{
			MD5 md5 = MD5.Create();
			byte[] d1 = md5.ComputeHash(Encoding.UTF8.GetBytes(password));
			byte[] d2 = md5.ComputeHash(Encoding.UTF8.GetBytes(login + BitConverter.ToString(d1).Replace("-", "").ToLowerInvariant()));
			byte[] key = new byte[24];
			Array.Copy(d1, key, 16);
			Array.Copy(d2, 8, key, 16, 8);
			for (int i = 8; i < 16; i++)
				key[i] ^= d2[i - 8];
			return key;
		}

		/// <summary>
		/// Base64 of 3DES-ECB blocks over UTF-8 padded with spaces (HTTPConnection.Encrypt)
		/// </summary>
		private static string Decrypt(byte[] key, string base64)
		{
			TripleDES des = TripleDES.Create();
			des.Key = key;
			des.Mode = CipherMode.ECB;
			des.Padding = PaddingMode.None;
			byte[] data = Convert.FromBase64String(base64.Trim());
			return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
		}

		private static decimal Amount(string text)
		{
			return decimal.Parse(text, CultureInfo.InvariantCulture);
		}

		private static string Money(decimal amount)
		{
			return amount.ToString("0.00", CultureInfo.InvariantCulture);
		}
	}
}
