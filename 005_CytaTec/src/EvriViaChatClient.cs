/*
 * Keeps a TCP chat connection, optionally wrapped in TLS, on background threads and turns the
 * incoming byte stream into whole packets. Connect starts a connector thread that retries the
 * connection and runs the TLS handshake when ssl is set. It then starts a worker thread and
 * reports the outcome to the caller's handler through Loom.QueueOnMainThread. Every 125 ms the
 * worker, holding _lock, writes up to three queued packets and moves received bytes into
 * _waitingReceived. Callers push packets with Send and poll Receive, which splits off one packet
 * at a time using a base-128 varint length prefix.
 */
using System;
using System.Collections.Generic;

using System.Net;
using System.Net.Sockets;

using System.Threading;
using System.Security.Cryptography;

using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;

using System.IO;
using System.IO.Compression;
using UnityEngine;


public class EvriViaChatClient
{
	/// <summary>
	/// Starting size of both byte buffers; the send buffer may grow past it, while the receive
	/// buffer keeps this size.
	/// </summary>
	public const int BUFFER_LENGTH = 384;

	/// <summary>
	/// One queued outgoing packet. In this class handler is called only when a send fails with a
	/// socket error other than WouldBlock, never on success.
	/// </summary>
	private class _PacketInfo
	{
		public byte[] bytes; public System.Action<int> handler;
	}

	public string domain { get; private set; }
	public int port { get; private set; }
	public string ssl { get; private set; }

	private Socket _socket;
	private System.Action<bool> _connectionHandler;

	/// <summary>
	/// Outgoing packets in send order; only the head is written, and it is removed only after all
	/// of its bytes went out.
	/// </summary>
	private Queue<_PacketInfo> _waitingSends = new Queue<_PacketInfo>();

	private byte[] _byteRecvBuffer = new byte[BUFFER_LENGTH];
	private byte[] _byteSendBuffer = new byte[BUFFER_LENGTH];

	/// <summary>
	/// Raw received bytes not yet handed out by Receive; the list may end with a partial packet or
	/// a partial length prefix.
	/// </summary>
	private List<byte> _waitingReceived = new List<byte>();

	/// <summary>
	/// Guards both queues and the teardown; taken by Send, Receive and Disconnect, and by the
	/// worker for each whole send-and-receive pass.
	/// </summary>
	private object _lock = new object();

	/// <summary>
	/// Scratch list for collecting varint prefix bytes. It is static and so shared by every
	/// instance, which is why both GetBase128VariantLength overloads lock on it.
	/// </summary>
	private static List<byte> _byteLength = new List<byte>();

	private Thread _connectorThread;
	private Thread _workerThread;

	private SslStream _sslStream;
	private NetworkStream _networkStream;
	private byte[] _sslCertificate;

	/// <summary>
	/// Derived from the socket rather than stored, so it turns false as soon as _Disconnect nulls
	/// _socket.
	/// </summary>
	public bool connected { get { return _socket != null && _socket.Connected; } }
	public bool isConnecting { get; private set; }
	public bool broken { get; private set; }

	/// <summary>
	/// Returns at once when already connected; otherwise stores the target and handler and leaves
	/// all blocking work to a new connector thread.
	/// </summary>
	public void Connect(string newDomain, int newPort, string newSsl, System.Action<bool> handler)
	{
		if (connected == true)
		{
			return;
		}
		
		broken = false;

		isConnecting = true;

		domain = newDomain;
		port = newPort;
		ssl = newSsl;
		_connectionHandler = handler;

		_connectorThread = new Thread(_ConnectionThread);
		_connectorThread.Start();
	}

	/// <summary>
	/// Makes up to four attempts, resolving domain each time and using only the first address. A
	/// pending BeginConnect and its socket are kept across attempts, so an attempt that only timed
	/// out goes on waiting for the same connection. A finished but failed attempt goes through
	/// _OnConnect, whose Disconnect closes and nulls _socket, so the next attempt builds a new
	/// socket.
	/// </summary>
	private void _ConnectionThread()
	{
		IAsyncResult connectionWait = null;

		for (int i=0; i<4; ++i)
		{
			try {
				IPAddress[] ips = Dns.GetHostAddresses(domain);
				if (ips == null || ips.Length == 0)
				{
					throw new Exception();
				}

				IPAddress ip = ips[0];
				IPEndPoint ep = new IPEndPoint(ip, port);

				if (_socket == null)
				{
					_socket = new Socket(ep.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				}

				if (connectionWait == null)
				{
					connectionWait = _socket.BeginConnect(ep, null, null);
				}
				
				// Waits up to 2500 ms; the returned flag is unused, and IsCompleted below decides
				// what happens.
				bool success = connectionWait.AsyncWaitHandle.WaitOne(2500);
				
				if (connectionWait.IsCompleted)
				{
					_OnConnect(connectionWait);
					connectionWait = null;
					
					if (connected)
					{
						break;
					}
					
					Thread.Sleep(2500);
				}
				else 
				{
					Debug.Log("waiting...");
					Thread.Sleep(2500);
				}
			}
			catch(System.Net.Sockets.SocketException)
			{
				Debug.Log("waiting...");
				Thread.Sleep(2500);
			}
			catch(Exception)
			{
				Debug.Log("waiting...");
				Thread.Sleep(2500);
			}
		}
		
		// A connect still pending after four attempts is finished here; EndConnect inside
		// _OnConnect blocks until it completes or fails.
		if (connectionWait != null)
		{
			_OnConnect(connectionWait);
			connectionWait = null;
		}

		_connectorThread = null;
		isConnecting = false;

		if (_connectionHandler != null)
		{
			// Copied to a local so the queued callback still has it after the field is cleared
			// below; connected is read when that callback runs, not here.
			System.Action<bool> handler = _connectionHandler;
			Loom.QueueOnMainThread(()=> { handler(connected); });
			_connectionHandler = null;
		}
	}

	/// <summary>
	/// Completes a connect attempt. On success it empties both queues so nothing from an earlier
	/// connection is sent or returned, runs the TLS handshake when ssl is non-empty, then switches
	/// the socket to non-blocking mode and starts the worker thread. Any failure, including a
	/// failed handshake, ends in Disconnect.
	/// </summary>
	private void _OnConnect(IAsyncResult ar)
	{
		bool result = false;
		try
		{
			if (_socket != null)
			{
				_socket.EndConnect(ar);

				result = _socket.Connected;
				if (result == true)
				{
					_waitingSends.Clear();
					_waitingReceived.Clear();

					if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
					{
						Loom.QueueOnMainThread(()=>{
							string consoleInfo = "chat server socket connection complete...";
							NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 0, consoleInfo);
						});
					}

					if(!string.IsNullOrEmpty(ssl))
					{
						_networkStream = new NetworkStream(_socket);
						_sslStream = new SslStream(
							_networkStream, false, 
							new RemoteCertificateValidationCallback(ValidateServerCertificate), 
							null);
	
						// The handshake runs while the socket is still in blocking mode; the
						// server certificate is judged by ValidateServerCertificate and matched
						// against domain.
						_sslStream.AuthenticateAsClient(domain, null, SslProtocols.None, false);
	
						_sslStream.ReadTimeout = 6*1000;
		        		_sslStream.WriteTimeout = 6*1000;
					}

					if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
					{
						Loom.QueueOnMainThread(()=>{
							string consoleInfo = "Success connecting chat server...";
							NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, 0, consoleInfo);
						});
					}

					_socket.NoDelay = true;
					// From here on, a socket call that cannot proceed throws SocketException with
					// WouldBlock, which _Send and _Receive treat as try again later.
					_socket.Blocking = false;
					_socket.SendTimeout = _socket.ReceiveTimeout = 6 * 1000;
				
					_workerThread = new Thread(WorkerThread);
					_workerThread.Start();
				}
				else
				{
					Disconnect();
				}
			}
		}
		catch(Exception e)
		{

			if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
			{
				Loom.QueueOnMainThread(()=>{
					string consoleInfo = string.Format("Failed to connect chat server...\n\nException:{0}", e.ToString());
					if (e.InnerException != null)
						consoleInfo += string.Format("\n\nInnerException:{0}", e.InnerException.ToString());
					NetworkManager.Log(DataManager.instance.UdUserInfo.sNo, -100, consoleInfo);
				});
			}

			result = false;
			Disconnect();
		}
	}

	/// <summary>
	/// Accepts the server certificate only when the platform reported no chain, name or
	/// availability error.
	/// </summary>
	public static bool ValidateServerCertificate(
					  object sender,
					  X509Certificate certificate,
					  X509Chain chain,
					  SslPolicyErrors sslPolicyErrors)
    {
		return sslPolicyErrors == SslPolicyErrors.None;
  	}

	/// <summary>
	/// Does nothing when neither connecting nor connected; otherwise tears down under _lock so it
	/// cannot interleave with a worker pass.
	/// </summary>
	public void Disconnect()
	{
		if (isConnecting == false && connected == false)
		{
			return;
		}

		lock(_lock)
		{
			_Disconnect();
		}
	}

	/// <summary>
	/// Runs with _lock held, either from Disconnect or from _Send and _Receive inside the worker's
	/// locked pass. Threads other than the caller are aborted. _workerThread is cleared before the
	/// final _Send, so if that flush fails, the _workerThread guards in _Send skip a second
	/// _Disconnect. The TLS stream, the network stream and the socket are then closed in that
	/// order.
	/// </summary>
	private void _Disconnect()
	{
		if (_connectorThread != null && _connectorThread != Thread.CurrentThread)
		{
			_connectorThread.Abort();
			_connectorThread = null;
		}

		if (_socket != null)
		{
			if (_workerThread != null)
			{
				if (_workerThread != Thread.CurrentThread)
				{
					_workerThread.Abort();
				}
				_workerThread = null;
			}

			if (_socket.Connected == true && broken == false)
			{
				//disconnect 될시 보낼 패킷이 있을 수도 있으므로.
				_Send();
			}

			if(_sslStream != null)
			{
				_sslStream.Close();
				_sslStream = null;
			}

			if(_networkStream != null)
			{
				_networkStream.Close();
				_networkStream = null;
			}

			// Shutdown or Disconnect may throw on a socket the peer already dropped; the socket is
			// closed either way.
			try {
				_socket.Shutdown(SocketShutdown.Both);
				_socket.Disconnect(false);
			}
			catch {}

			_socket.Close();
			_socket = null;
		}
	}

	/// <summary>
	/// Only queues the packet under _lock; null or empty arrays are ignored, and the worker writes
	/// the packet on a later pass.
	/// </summary>
	public void Send(byte[] bytes, System.Action<int> handler = null)
	{
		if (bytes != null && bytes.Length > 0)
		{
			lock(_lock)
			{
				_PacketInfo info = new _PacketInfo();
				info.bytes = bytes;
				info.handler = handler;
				_waitingSends.Enqueue(info);
			}
		}
	}

	/// <summary>
	/// Returns the next whole packet with its prefix included, or false when none is complete.
	/// Example: a buffer starting 0x96 0x01 gives packetLength 150 and byteLength 2, so a 152-byte
	/// array is returned once at least 152 bytes have arrived; with fewer, the buffer is left
	/// untouched.
	/// </summary>
	public bool Receive(out byte[] bytes)
	{
		bytes = null;

		lock(_lock)
		{
			if (_waitingReceived.Count > 0)
			{
				int byteLength = 0;
				int packetLength = GetBase128VariantLength(_waitingReceived, out byteLength);

				// The second clause lets a zero-length packet through: a single 0x00 prefix yields
				// packetLength 0 with byteLength 1. A prefix whose last byte still has 0x80 set is
				// incomplete and waits for more bytes.
				if (packetLength > 0 || (byteLength > 0 && (_waitingReceived[byteLength - 1] & 0x80) == 0))
				{
					if (_waitingReceived.Count >= (packetLength + byteLength))
					{
						bytes = new byte[packetLength + byteLength];
						
						for (int i=0; i<bytes.Length; ++i)
						{
							bytes[i] = _waitingReceived[i];
						}

						_waitingReceived.RemoveRange(0, bytes.Length);
					}
				}
			}
		}

		return bytes != null;
	}

	/// <summary>
	/// Reads a varint from the start of buffer. byteLength counts the bytes scanned, up to and
	/// including the first byte without 0x80, or the whole buffer if no byte ends the prefix; in
	/// that case the result is 0.
	/// </summary>
	public static int GetBase128VariantLength(List<byte> buffer, out int byteLength)
	{
		int result = 0;

		lock(_byteLength)
		{
			_byteLength.Clear();

			for (int i=0; i<buffer.Count; ++i)
			{
				byte b = buffer[i];
				_byteLength.Add(b);
				if ((b & 0x80) == 0)
				{
					result = _GetBase128VariantLength(_byteLength);
					break;
				}
			}

			byteLength = _byteLength.Count;
		}
		
		return result;
	}

	public static int GetBase128VariantLength(byte[] buffer, out int byteLength)
	{
		int result = 0;
		
		lock(_byteLength)
		{
			_byteLength.Clear();
			
			for (int i=0; i<buffer.Length; ++i)
			{
				byte b = buffer[i];
				_byteLength.Add(b);
				if ((b & 0x80) == 0)
				{
					result = _GetBase128VariantLength(_byteLength);
					break;
				}
			}
			
			byteLength = _byteLength.Count;
		}
		
		return result;
	}

	/// <summary>
	/// Joins the low seven bits of each byte, first byte lowest: 0x96 0x01 gives 0x16 | (0x01
	/// &lt;&lt; 7) = 22 + 128 = 150.
	/// </summary>
	private static int _GetBase128VariantLength(List<byte> byteLength)
	{
		int result = 0;
		for (int i=0, bitIndex=0; i < byteLength.Count; ++i)
		{
			byte b = byteLength[i];
			//0b 0111 1111 
			b &= 0x7f;
			
			result |= b << bitIndex;
			
			bitIndex += 7;
		}
		
		return result;
	}

	/// <summary>
	/// Runs until _socket is replaced or disconnected. Each pass sends, then receives, under _lock,
	/// and the 125 ms sleep happens outside the lock so Send and Receive callers can get in. An
	/// exception escaping a pass ends the thread without disconnecting.
	/// </summary>
	public void WorkerThread()
	{
		Socket current = _socket;

		while (true)
		{
			if (current != _socket || connected == false)
			{
				break;
			}
		
			try {
				lock(_lock)
				{
					if (connected == true)
					{
						_Send();
					}

					if (connected == true)
					{
						_Receive();
					}
				}
				
				if (connected == true)
				{
					Thread.Sleep(125);
				}
				else
				{
					break;
				}
			}
			catch(Exception e)
			{
				Debug.LogException(e);
				break;
			}
		}
	}

	/// <summary>
	/// Writes at most three packets per call. The head is only peeked. It is dequeued after a full
	/// write and replaced by its unsent tail after a partial one. On WouldBlock it stays in place,
	/// so a later iteration or pass sends it again. The error codes listed below mark the
	/// connection broken and tear it down.
	/// </summary>
	private void _Send()
	{
		int loop = Math.Min(_waitingSends.Count, 3);

		for (int i=0; i<loop; ++i)
		{
			_PacketInfo packetInfo = _waitingSends.Peek();
			if (packetInfo == null)
			{
				break;
			}

			byte[] bytes = packetInfo.bytes;

			int length = _byteSendBuffer.Length;
			// Doubles from the current size until the packet plus two bytes fits; a 500-byte
			// packet grows a 384-byte buffer to 768. The buffer never shrinks.
			while (length < bytes.Length + 0x02) // margin
			{
				length *= 2;
			}
			if (length != _byteSendBuffer.Length)
			{
				_byteSendBuffer = new byte[length];
			}

			Array.Copy(bytes, _byteSendBuffer, bytes.Length);

			try
			{
				int sent = bytes.Length;
				// SslStream.Write writes everything or throws, so on this path sent keeps the full
				// length.
				if (_sslStream != null)
				{
					_sslStream.Write(_byteSendBuffer, 0, bytes.Length);
				}
				else
				{
					sent = _socket.Send(_byteSendBuffer, 0, bytes.Length, SocketFlags.None);
				}

				Debug.Log("socket<-buffer("+sent+")");
				if (sent < bytes.Length)
				{
					// the rest is sent before the next packet
					packetInfo.bytes = new byte[bytes.Length - sent];
					Array.Copy(bytes, sent, packetInfo.bytes, 0, packetInfo.bytes.Length);
				}
				else if (_waitingSends.Count > 0)
				{
					_waitingSends.Dequeue();
				}
			}
			catch (IOException e)
			{
				Debug.LogException(e);
				if (_workerThread != null)
				{
					broken = true;
					_Disconnect();
				}
				break;
			}
			catch (SocketException se)
			{
				//10035 : SocketError.WouldBlock
				if (se.SocketErrorCode != SocketError.WouldBlock)
				{
					Debug.Log("send error raised : " + se.ErrorCode);

					if (packetInfo.handler != null)
					{
						Loom.QueueOnMainThread(()=>{ packetInfo.handler(se.ErrorCode); } );
					}
					
					if (se.SocketErrorCode == SocketError.ConnectionAborted
					    || se.SocketErrorCode == SocketError.ConnectionRefused
					    || se.SocketErrorCode == SocketError.ConnectionReset
					    || se.SocketErrorCode == SocketError.NotConnected
					    || se.SocketErrorCode == SocketError.NetworkDown
					    || se.SocketErrorCode == SocketError.NetworkReset
					    || se.SocketErrorCode == SocketError.NetworkUnreachable
					    || se.SocketErrorCode == SocketError.TimedOut)//NG_E_CONNECTION_BROKEN:10060
					{
						Debug.Log("connection broken or lost : " + se.SocketErrorCode);

						if (_workerThread != null)
						{
							broken = true;
							_Disconnect();
						}
						break;
					}
				}
			}
			catch(Exception e)
			{
				Debug.LogException(e);
			}
		}
	}

	/// <summary>
	/// Moves up to ten reads' worth of bytes into _waitingReceived, stopping at an empty read or at
	/// one that did not fill the buffer. A WouldBlock leaves size at 0, which also ends the loop.
	/// </summary>
	private void _Receive()
	{
		int loop = 10;
		for (int i=0; i<loop; ++i)
		{
			int size = 0;
			try
			{
				if (_sslStream != null) {
					if (_networkStream.DataAvailable == true) {
						size = _sslStream.Read(_byteRecvBuffer, 0, 256);
					}
					else {
						// a look only, for a closed or broken connection: the bytes are TLS records, read through _sslStream
						_socket.Receive(_byteRecvBuffer, 1, SocketFlags.Peek);
					}
				}
				else {
					size = _socket.Receive(_byteRecvBuffer, 256, SocketFlags.None);
				}
			}
			catch (IOException e)
			{
				Debug.LogException(e);
				if (_workerThread != null)
				{
					broken = true;
					_Disconnect();
				}
				break;
			}
			catch (SocketException se)
			{
				//10035 : SocketError.WouldBlock
				if (se.SocketErrorCode != SocketError.WouldBlock)
				{
					Debug.Log("recv error raised : " + se.ErrorCode);

					if (se.SocketErrorCode == SocketError.ConnectionAborted
					    || se.SocketErrorCode == SocketError.ConnectionRefused
					    || se.SocketErrorCode == SocketError.ConnectionReset
					    || se.SocketErrorCode == SocketError.NotConnected
					    || se.SocketErrorCode == SocketError.NetworkDown
					    || se.SocketErrorCode == SocketError.NetworkReset
					    || se.SocketErrorCode == SocketError.NetworkUnreachable
					    || se.SocketErrorCode == SocketError.TimedOut)//NG_E_CONNECTION_BROKEN:10060
					{
						Debug.Log("connection broken or lost : " + se.SocketErrorCode);

						if (_workerThread != null)
						{
							broken = true;
							_Disconnect();
						}
						break;
					}
				}
			}
			catch(Exception e)
			{
				Debug.LogException(e);
			}

			if (size == 0)
			{
				break;
			}
			else
			{
				Debug.Log("socket->buffer("+size+")");
				for (int j=0; j<size; ++j)
				{
					_waitingReceived.Add(_byteRecvBuffer[j]);
				}
				if (size != _byteRecvBuffer.Length)
				{
					break;
				}
			}
		}
	}
}
