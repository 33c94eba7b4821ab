/*
 * Keeps a chat connection over the UdtUnity UDT library in stream mode, framing incoming bytes
 * with the same base-128 varint length prefix as the TCP client. Connect creates a non-blocking
 * UDT socket. A separate thread then waits up to ten seconds for the connection, sets connected,
 * reports through the handler and starts the worker. Every 125 ms the worker sends up to three
 * queued packets and receives available bytes. Unlike the TCP client, connected is a stored flag
 * and _lock is held only around queue access, not around UDT calls.
 */
using System;
using System.Collections.Generic;

using System.Net;
using System.Net.Sockets;

using System.Threading;
using System.Security.Cryptography;

using System.IO.Compression;
using UnityEngine;

using UdtUnity;

public class EvriViaChatClientUDT
{
	public const int BUFFER_LENGTH = 384;

	private class _PacketInfo
	{
		public byte[] bytes; public System.Action<int> handler;
	}

	/// <summary>
	/// UDT socket handle; 0 is used throughout to mean no socket.
	/// </summary>
	private int _socket;

	private Queue<_PacketInfo> _waitingSends = new Queue<_PacketInfo>();

	private byte[] _byteRecvBuffer = new byte[BUFFER_LENGTH];
	private byte[] _byteSendBuffer = new byte[BUFFER_LENGTH];

	private List<byte> _waitingReceived = new List<byte>();

	private object _lock = new object();

	private static List<byte> _byteLength = new List<byte>();

	private Thread _workerThread;

	/// <summary>
	/// Set only by the wait thread after a confirmed connection and cleared by Disconnect; the
	/// worker loop stops once it reads false.
	/// </summary>
	public bool connected { get; private set; }
	public bool isConnecting { get; private set; }
	public bool broken { get; private set; }

	/// <summary>
	/// Resolves domain, takes the first address and maps its family to a UDT one; other families
	/// stay UDT_AF_UNSPEC. Sends and receives are set non-blocking before connecting, so UDT.send
	/// and UDT.recv later return at once with EASYNCSND or EASYNCRCV when they cannot proceed. Any
	/// exception here closes the socket and reports false to the handler. The connection itself is
	/// awaited on another thread.
	/// </summary>
	public void Connect(string domain, int port, System.Action<bool> handler)
	{
		if (connected == true)
		{
			return;
		}

		try
		{
			broken = false;

			isConnecting = true;

			UDT.startup();
		
			IPAddress[] ips = Dns.GetHostAddresses(domain);
			if (ips == null || ips.Length == 0)
			{
				throw new Exception();
			}
			
			IPAddress ip = ips[0];
			IPEndPoint ep = new IPEndPoint(ip, port);

			UDTAddressFamily af = UDTAddressFamily.UDT_AF_UNSPEC;
			UDTSockType stype = UDTSockType.UDT_STREAM;
			switch(ep.AddressFamily)
			{
			case AddressFamily.InterNetwork:
				af = UDTAddressFamily.UDT_AF_INET;
				break;
			case AddressFamily.InterNetworkV6:
				af = UDTAddressFamily.UDT_AF_INET6;
				break;
			}

			_socket = UDT.socket(af, stype, 0);
			UDT.setsockopt(_socket, 0, SOCKOPT.UDT_RCVSYN, false);
			UDT.setsockopt(_socket, 0, SOCKOPT.UDT_SNDSYN, false);
			UDT.setsockopt(_socket, 0, SOCKOPT.UDT_RCVTIMEO, 6*1000);
			UDT.setsockopt(_socket, 0, SOCKOPT.UDT_SNDTIMEO, 6*1000);
			
			_WaitConnection(ep, af, handler);
		}
		catch
		{
			if (_socket != 0)
			{
				UDT.close(_socket);
				_socket = 0;
			}

			_workerThread = null;
			isConnecting = false;

			if (handler != null)
			{
				Loom.QueueOnMainThread(()=>{ handler(false); });
			}
		}
	}

	/// <summary>
	/// Each failure path closes the socket, zeroes _socket, clears isConnecting and queues
	/// handler(false) before returning, so the caller hears back once per path.
	/// </summary>
	private void _WaitConnection(IPEndPoint ipEndPoint, UDTAddressFamily af, System.Action<bool> handler)
	{
		Thread waitThread = new Thread(()=> {
			                               UDTSockAddr udtSockAddr = new UDTSockAddr();
			                               udtSockAddr.domain = ipEndPoint.Address.ToString();
			                               udtSockAddr.port = (ushort)ipEndPoint.Port;
			                               udtSockAddr.af = af;
			                               
			                               int ret = UDT.connect(_socket, udtSockAddr);
			                               if (ret < 0)
			                               {
			                               	Debug.LogError(string.Format("connect error : {0} {1} \n", UDT.getlasterror_code(), UDT.getlasterror_desc()));
											
			                               	UDT.close(_socket);
			                               	_socket = 0;
			                               	isConnecting = false;

											if (handler != null)
											{
												Loom.QueueOnMainThread(()=>{ handler(false); });
											}
											return;
			                               }	
			                               
			                               float sum = 0f;
			                               // Polls every 100 ms; sum reaches 10 after about 100
			                               // polls, roughly ten seconds, which ends the wait as a
			                               // timeout.
			                               while (UDT.getsockstate(_socket) == UDTSTATUS.CONNECTING)
			                               {
			                               	Thread.Sleep(100);
			                               	sum += 0.1f;
			                               	if (sum >= 10f)
			                               	{
			                               		Debug.LogError("connection timeout : ");
			                               		UDT.close(_socket);
			                               		_socket = 0;
				                               	isConnecting = false;

				                               	if (handler != null)
				                               	{
			                               			Loom.QueueOnMainThread(()=>{ handler(false); });
				                               	}
			                               		return;
			                               	}
			                               }
			                               
			                               if (UDT.getsockstate(_socket) != UDTSTATUS.CONNECTED)
			                               {
			                               	Debug.LogError("connect state : " + UDT.getsockstate(_socket));
			                               	UDT.close(_socket);
			                               	_socket = 0;
				                               isConnecting = false;

				                               if (handler != null)
				                               {
				                               	Loom.QueueOnMainThread(()=>{ handler(false); });
				                               }
			                               	return;
			                               }	
			                               
			                               Debug.Log("client connected : ");
			                               
			                               isConnecting = false;
			                               // Set before the worker starts, since WorkerThread
			                               // exits at once when it reads false.
			                               connected = true;

										   if (handler != null)
										   {
			                               	Loom.QueueOnMainThread(()=>{ handler(true); });
										   }
			                               
			                               _workerThread = new Thread(WorkerThread);
			                               _workerThread.Start();
			                               return;
		                               });
		waitThread.Start();
	}

	/// <summary>
	/// Clears _workerThread and connected under the lock so the worker leaves its loop at its next
	/// check. It then joins the worker unless Disconnect runs on the worker itself, as it does from
	/// _Send or _Receive on a broken connection. Only after that does it flush up to three pending
	/// packets when not broken, close the socket and call UDT.cleanup.
	/// </summary>
	public void Disconnect()
	{
		if (connected == false)
		{
			return;
		}

		Thread worker;
		lock(_lock)
		{
			worker = _workerThread;
			_workerThread = null;
			connected = false;
		}

		if (worker != null && worker != Thread.CurrentThread)
		{
			worker.Join();
		}

		if (broken == false)
		{
			_Send();
		}

		UDT.close(_socket);
		_socket = 0;
		connected = false;
		UDT.cleanup();
	}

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
	/// Same framing as the TCP client: a 0x05 prefix followed by five payload bytes comes back as a
	/// 6-byte array once all six are buffered, and partial packets stay where they are.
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

				// A lone 0x00 prefix passes the second clause and is returned as a one-byte
				// packet.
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
	/// Uses the static _byteLength scratch list, locked, which it shares with the byte[] overload
	/// and with every instance of this class.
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
	/// Three-byte example: 0x80 0x80 0x01 gives 0 | (0 &lt;&lt; 7) | (1 &lt;&lt; 14) = 16384.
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
	/// No lock is held for the whole pass; _Send and _Receive lock only around the shared queues,
	/// so Send and Receive callers wait at most for one queue operation.
	/// </summary>
	public void WorkerThread()
	{
		while (true)
		{
			if (connected == false)
			{
				break;
			}
		
			if (connected == true)
			{
				_Send();
			}

			if (connected == true)
			{
				_Receive();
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
	}

	/// <summary>
	/// Sends at most as many packets as were queued when it started, capped at three. The UDT call
	/// runs outside _lock, so Send can enqueue meanwhile. On EASYNCSND nothing is dequeued and the
	/// same head is tried on the next iteration or pass; a partial send leaves its unsent tail at
	/// the head.
	/// </summary>
	private void _Send()
	{
		int loop;
		lock(_lock)
		{
			loop = Math.Min(_waitingSends.Count, 3);
		}

		for (int i=0; i<loop; ++i)
		{
			_PacketInfo packetInfo;
			lock(_lock)
			{
				packetInfo = _waitingSends.Peek();
			}

			byte[] bytes = packetInfo.bytes;

			int length = _byteSendBuffer.Length;
			// Grows by doubling until the packet plus two bytes fits; an 800-byte packet takes 384
			// to 768 to 1536.
			while (length < bytes.Length + 0x02) // margin
			{
				length *= 2;
			}
			if (length != _byteSendBuffer.Length)
			{
				_byteSendBuffer = new byte[length];
			}

			Array.Copy(bytes, _byteSendBuffer, bytes.Length);
		
			int result = UDT.send(_socket, _byteSendBuffer, bytes.Length, 0);
			UDTErrorCode udtCode = UDTErrorCode.SUCCESS;
			if (result < 0)
			{
				udtCode = UDT.getlasterror_code();
				if (udtCode != UDTErrorCode.EASYNCSND) {
					Debug.Log("send error raised : " + udtCode);
					
					if (packetInfo.handler != null)
					{
						Loom.QueueOnMainThread(()=>{ packetInfo.handler((int)udtCode); } );
					}
					
					// Only these three codes count as a lost connection. Setting broken skips the
					// final flush in Disconnect, which runs here on the worker thread and so does
					// not join itself.
					if ((udtCode == UDTErrorCode.ECONNREJ || udtCode == UDTErrorCode.ECONNLOST || udtCode == UDTErrorCode.EINVSOCK))
					{
						Debug.Log("connection broken or lost : ");
						broken = true;
						Disconnect();
						break;
					}
				}
			}
			else if (result < bytes.Length)
			{
				// the rest is sent before the next packet
				packetInfo.bytes = new byte[bytes.Length - result];
				Array.Copy(bytes, result, packetInfo.bytes, 0, packetInfo.bytes.Length);
			}
			else
			{
				lock(_lock)
				{
					Debug.Log("socket<-buffer("+bytes.Length+")");
					_waitingSends.Dequeue();
				
					// The handler also hears of success, with udtCode still UDTErrorCode.SUCCESS.
					if (packetInfo.handler != null)
					{
						Loom.QueueOnMainThread(()=>{ packetInfo.handler((int)udtCode); } );
					}
				}
			}
		}
	}

	/// <summary>
	/// Tries up to ten reads of a full buffer. EASYNCRCV, meaning nothing to read yet, does not end
	/// the loop, so an idle connection still makes ten calls per pass. A zero-length or short read
	/// ends it, and bytes are appended to _waitingReceived under _lock.
	/// </summary>
	private void _Receive()
	{
		int loop = 10;
		for (int i=0; i<loop; ++i)
		{
			int size = 0;
			int n = UDT.recv(_socket, _byteRecvBuffer, _byteRecvBuffer.Length, 0);
			if (n < 0)
			{
				UDTErrorCode udtCode = UDT.getlasterror_code();
				if (udtCode != UDTErrorCode.EASYNCRCV) {
					Debug.Log("recv error raised : " + udtCode);
					if ((udtCode == UDTErrorCode.ECONNREJ|| udtCode == UDTErrorCode.ECONNLOST || udtCode == UDTErrorCode.EINVSOCK))
					{
						Debug.Log("connection broken or lost : ");
						broken = true;
						Disconnect();
						break;
					}
				}
			}
			else
			{
				size = n;

				if (size == 0)
				{
					break;
				}
				else
				{
					lock(_lock)
					{
						Debug.Log("socket->buffer("+size+")");
						for (int j=0; j<size; ++j)
						{
							_waitingReceived.Add(_byteRecvBuffer[j]);
						}
					}
				}
				
				if (size != _byteRecvBuffer.Length)
				{
					break;
				}
			}
		}
	}
}
