// Stand-in for the game's servers: master info over HTTPS and the lobby/game protocol over TCP, on 127.0.0.1 only.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading;
using Kernys.Bson;

namespace GameServer
{
	public class ServerOptions
	{
		public int HttpsPort;                 // 0 = a free port
		public int TcpPort;                   // 0 = a free port; lobby and game share it
		public string CertFile = Path.Combine(Path.GetTempPath(), "gameserver-cert.pem");
		public string Notice;                 // master info title/message when set
		public string MinVersion = "0.0.0";
		public double AiWait = 3;             // seconds a lone quick start waits before the computer plays
		// The store's check of a purchase receipt: billing is not rebuilt, so it refuses every receipt.
		// No option sets it; only a test's own in-process call may.
		public Func<string, bool> ReceiptCheck = receipt => false;

		public static ServerOptions Parse(string[] args)
		{
			var o = new ServerOptions();
			for (int i = 0; i + 1 < args.Length; i += 2) {
				string v = args[i + 1];
				switch (args[i]) {
				case "--https-port": o.HttpsPort = int.Parse(v); break;
				case "--tcp-port": o.TcpPort = int.Parse(v); break;
				case "--cert": o.CertFile = Path.GetFullPath(v); break;
				case "--notice": o.Notice = v; break;
				case "--min-version": o.MinVersion = v; break;
				case "--ai-wait": o.AiWait = double.Parse(v, System.Globalization.CultureInfo.InvariantCulture); break;
				default: throw new ArgumentException("Unknown option " + args[i]);
				}
			}
			return o;
		}
	}

	public class StandInServer : IDisposable
	{
		static readonly object CertLock = new object();

		public int HttpsPort { get; private set; }
		public int TcpPort { get; private set; }
		public string CertFile { get; private set; }

		readonly ServerOptions _options;
		readonly X509Certificate2 _cert;
		readonly TcpListener _https, _tcp;
		readonly Lobby _lobby;
		volatile bool _disposed;

		StandInServer(ServerOptions options)
		{
			_options = options;
			CertFile = Path.GetFullPath(options.CertFile);
			_cert = LoadOrMakeCertificate(CertFile);
			_https = new TcpListener(IPAddress.Loopback, options.HttpsPort);
			_tcp = new TcpListener(IPAddress.Loopback, options.TcpPort);
			_https.Start();
			_tcp.Start();
			HttpsPort = ((IPEndPoint)_https.LocalEndpoint).Port;
			TcpPort = ((IPEndPoint)_tcp.LocalEndpoint).Port;
			_lobby = new Lobby(options, TcpPort);
			Loop(_https, ServeHttps);
			Loop(_tcp, ServeTcp);
		}

		public static StandInServer Start(ServerOptions options) { return new StandInServer(options); }

		public void Dispose()
		{
			_disposed = true;
			_https.Stop();
			_tcp.Stop();
			_lobby.Dispose();
		}

		void Loop(TcpListener listener, Action<TcpClient> serve)
		{
			var t = new Thread(() => {
				while (!_disposed) {
					TcpClient c;
					try { c = listener.AcceptTcpClient(); } catch (Exception) { return; }
					var worker = new Thread(() => serve(c)) { IsBackground = true };
					worker.Start();
				}
			}) { IsBackground = true };
			t.Start();
		}

		// Self-signed certificate for 127.0.0.1, kept as PEM (FILE) with its key beside it (FILE minus extension + ".key").
		static X509Certificate2 LoadOrMakeCertificate(string certFile)
		{
			string keyFile = Path.ChangeExtension(certFile, ".key");
			lock (CertLock) {
				if (!File.Exists(certFile) || !File.Exists(keyFile)) {
					using (var rsa = RSA.Create(2048)) {
						var req = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
						var san = new SubjectAlternativeNameBuilder();
						san.AddIpAddress(IPAddress.Loopback);
						req.CertificateExtensions.Add(san.Build());
						req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
						req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));
						req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
						using (var made = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5))) {
							Directory.CreateDirectory(Path.GetDirectoryName(certFile));
							File.WriteAllText(keyFile, rsa.ExportPkcs8PrivateKeyPem());
							File.WriteAllText(certFile, made.ExportCertificatePem());
						}
					}
				}
				using (var pem = X509Certificate2.CreateFromPemFile(certFile, keyFile))
					return X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pkcs12), null);
			}
		}

		// Minimal HTTP/1.1 GET responder: /satellite.json gives the master info, anything else 404.
		void ServeHttps(TcpClient client)
		{
			try {
				using (client)
				using (var ssl = new SslStream(client.GetStream())) {
					ssl.AuthenticateAsServer(_cert);
					var head = new StringBuilder();
					var buf = new byte[1];
					while (!head.ToString().EndsWith("\r\n\r\n") && head.Length < 8192 && ssl.Read(buf, 0, 1) == 1)
						head.Append((char)buf[0]);
					string[] requestLine = head.ToString().Split(' ');
					string path = requestLine.Length > 1 ? requestLine[1].Split('?')[0] : "";
					bool found = requestLine[0] == "GET" && path == "/satellite.json";
					byte[] body = Encoding.UTF8.GetBytes(found ? MasterInfo() : "not found");
					string header = (found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") + "\r\nContent-Type: "
						+ (found ? "application/json" : "text/plain") + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
					ssl.Write(Encoding.ASCII.GetBytes(header));
					ssl.Write(body);
					ssl.Flush();
				}
			} catch (Exception e) when (e is IOException || e is SocketException || e is InvalidOperationException || e is System.Security.Authentication.AuthenticationException) {
			}
		}

		string MasterInfo()
		{
			return JsonSerializer.Serialize(new {
				title = string.IsNullOrEmpty(_options.Notice) ? "" : "Notice",
				message = _options.Notice ?? "",
				ipAddress = "127.0.0.1",
				sslPort = TcpPort.ToString(),
				storeUrl = "https://127.0.0.1:" + HttpsPort + "/store",
				minVersion = _options.MinVersion
			});
		}

		// One TCP connection of the lobby/game protocol: frames of a 4-byte little-endian length + a BSON document.
		void ServeTcp(TcpClient client)
		{
			var session = new Session(client);
			try {
				var reader = new BinaryReader(client.GetStream());
				while (!_disposed) {
					int length = reader.ReadInt32();
					var doc = SimpleBSON.Load(reader.ReadBytes(length));
					_lobby.Handle(session, doc);
				}
			} catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is FormatException) {
			} finally {
				session.Close();
				_lobby.Drop(session);
			}
		}
	}

	// A client connection; sends are serialized, errors on a closed socket are ignored.
	class Session
	{
		readonly TcpClient _client;
		public User User;
		public Room Room;
		public int PlayerId;
		public bool Searching;
		public int SearchToken;
		public bool Started;
		public BSONArray Satellites;
		public int Coin;
		public long Rtt;
		public bool Open = true;

		public Session(TcpClient client) { _client = client; }

		public void Send(BSONObject doc)
		{
			if (!Open) return;
			byte[] bytes = SimpleBSON.Dump(doc);
			lock (this) {
				try {
					var s = _client.GetStream();
					var length = new byte[4];
					System.Buffers.Binary.BinaryPrimitives.WriteInt32LittleEndian(length, bytes.Length);
					s.Write(length);
					s.Write(bytes);
				} catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException) {
					Open = false;
				}
			}
		}

		public void Close()
		{
			Open = false;
			_client.Close();
		}
	}
}
