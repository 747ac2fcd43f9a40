// Own networking layer: the peer, its state and one TCP connection at a time (lobby or game server)
// with a reader thread queuing BSON frames.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Kernys.Bson;

namespace Peldaro
{
	public class PeldaroPeer
	{
		public PeerState State { get; internal set; }

		internal Connection Current;
		internal readonly ConcurrentQueue<PeerEvent> Events = new ConcurrentQueue<PeerEvent>();

		internal PeldaroPeer()
		{
			State = PeerState.PeerCreated;
		}

		// Any current connection is closed without an OnDisconnected.
		internal void Connect(ServerConnection type, string host, int port)
		{
			if (Current != null) Current.Close(true);
			Current = new Connection(this, type, host, port);
		}
	}

	internal enum PeerEventKind
	{
		Connected,
		ConnectFailed,
		Message,
		Closed
	}

	internal class PeerEvent
	{
		public Connection Connection;
		public PeerEventKind Kind;
		public BSONObject Document;
	}

	// Frames: a 4-byte little-endian length, then a BSON document.
	internal class Connection
	{
		public readonly ServerConnection Type;
		public bool IsOpen;        // set on the main thread when OnConnected is handed out
		public bool Reported;      // its closing was handed out
		readonly PeldaroPeer _peer;
		readonly TcpClient _client = new TcpClient();
		volatile bool _closed;

		public Connection(PeldaroPeer peer, ServerConnection type, string host, int port)
		{
			_peer = peer;
			Type = type;
			new Thread(() => Run(host, port)) { IsBackground = true, Name = "Peldaro " + type }.Start();
		}

		void Run(string host, int port)
		{
			try {
				_client.NoDelay = true;
				_client.Connect(host, port);
			} catch (Exception) {
				Post(PeerEventKind.ConnectFailed, null);
				return;
			}
			Post(PeerEventKind.Connected, null);
			try {
				var reader = new BinaryReader(_client.GetStream());
				while (true) {
					int length = reader.ReadInt32();
					Post(PeerEventKind.Message, SimpleBSON.Load(reader.ReadBytes(length)));
				}
			} catch (Exception) {
				Post(PeerEventKind.Closed, null);
			}
		}

		void Post(PeerEventKind kind, BSONObject doc)
		{
			if (!_closed) _peer.Events.Enqueue(new PeerEvent { Connection = this, Kind = kind, Document = doc });
		}

		public bool Send(BSONObject doc)
		{
			if (_closed || !IsOpen) return false;
			byte[] body = SimpleBSON.Dump(doc);
			byte[] frame = new byte[4 + body.Length];
			System.Buffers.Binary.BinaryPrimitives.WriteInt32LittleEndian(frame, body.Length);
			body.CopyTo(frame, 4);
			try {
				_client.GetStream().Write(frame, 0, frame.Length);
				return true;
			} catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException) {
				return false;   // the reader thread reports the closing
			}
		}

		/// <summary>
		/// silent: no OnDisconnected; otherwise the closing is handed out on the next dispatch.
		/// </summary>
		public void Close(bool silent)
		{
			if (_closed) return;
			_closed = true;
			_client.Close();
			if (!silent) _peer.Events.Enqueue(new PeerEvent { Connection = this, Kind = PeerEventKind.Closed });
		}
	}
}
