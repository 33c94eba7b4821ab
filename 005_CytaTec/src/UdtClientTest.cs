/*
 * Runs a blocking UDT echo client on a worker thread started from Start. The thread opens a stream
 * socket and connects to a local server on port 9988. Once a second it sends a fixed UTF-8 text in
 * a 256-byte buffer and logs the reply. OnDestroy clears alive, which the loop checks once per
 * round. A failed connect, send or receive also ends the thread after it closes the socket.
 */
using System;
using System.Text;
using UdtUnity;
using System.Threading;
using UnityEngine;
public class UdtClientTest : MonoBehaviour
{
    System.Threading.Thread t;

    private bool alive = true;

	void Start ()
    {
        t = new System.Threading.Thread(ThreadMain);
        t.Start();
	}
    void OnDestroy ()
    {
        alive = false;
    }

    void ThreadMain()
    {
        int buff_sz = 256;
        byte[] buff   = new byte[buff_sz];
        byte[] buff_1 = new byte[buff_sz];

        int server_soc;
        int chk;
		if ((server_soc = UDT.socket(UDTAddressFamily.UDT_AF_INET, UDTSockType.UDT_STREAM, 0)) < 0)
        {
            UnityEngine.Debug.LogError("error : ");
            return;
        }
        UDTSockAddr sinfo = new UDTSockAddr();
        sinfo.af       = UDTAddressFamily.UDT_AF_INET;
        sinfo.domain   = "127.0.0.1";
        sinfo.port     = 9988;
        if (UDT.connect(server_soc, sinfo) < 0)
        {
            UnityEngine.Debug.LogError("connect error : ");
            UDT.close(server_soc);
            return;
        }
        UnityEngine.Debug.Log("client connect : ");
        while (alive)
        {
            Array.Clear(buff, 0, buff_sz);
            byte[] write_chunk = System.Text.Encoding.UTF8.GetBytes("젤나가 맙소사 이거싀 UDT란 말잉가");
            Array.Copy(write_chunk, buff, write_chunk.Length);
            // The send length is the whole 256-byte buffer, not the text length, so the cleared
            // bytes after the text go out as zeros.
            if ((chk = UDT.send(server_soc, buff, buff_sz, 0)) <= 0)
            {
                UnityEngine.Debug.LogError("write error : ");
                break;
            }
            UnityEngine.Debug.Log("client send : " + chk);
            Array.Clear(buff_1, 0, buff_sz);
            if ((UDT.recv(server_soc, buff_1, buff_sz, 0)) <= 0)
            {
                UnityEngine.Debug.LogError("read error : ");
                break;
            }
            // The reply is decoded across all 256 bytes, including any zero padding after the
            // received text.
            UnityEngine.Debug.Log("client read : " + System.Text.Encoding.UTF8.GetString(buff_1));
            System.Threading.Thread.Sleep(1000);
        }
        UDT.close(server_soc);
        UnityEngine.Debug.Log("client close :");
    }
}
