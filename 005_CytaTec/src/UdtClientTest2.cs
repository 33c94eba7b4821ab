/*
 * Provides an IMGUI test client for UDT that connects on demand and exchanges text with a server
 * on a worker thread. OnGUI shows an address form while server_sockfd is 0, and the connect button
 * picks IPv4 or IPv6 and starts ThreadMain only while t is null. The thread creates a non-blocking
 * stream socket, polls until the connect settles, then loops sending any queued message and
 * reading replies. The GUI and the thread share _msgSend and the log in sb under objLock: the GUI
 * writes _msgSend, and the thread takes and clears it. After a failed connect the thread resets
 * server_sockfd and t so the form comes back.
 */
using System;
using System.Text;
using UdtUnity;
using System.Threading;
using UnityEngine;
public class UdtClientTest2 : MonoBehaviour
{
    System.Threading.Thread t;


    private string _msgSend;
    private int server_sockfd;
    private bool alive = true;
    private string _ipAddr = "fe80::748c:e89:ecb4:e5dc%15";
    private string _port = "5555";
    private UDTAddressFamily af = UDTAddressFamily.UDT_AF_INET6;
    /// <summary>
    /// _selectedAF indexes _afs: 0 is IPv4 and 1 is IPv6, so the default of 1 matches the initial
    /// af.
    /// </summary>
    private int _selectedAF = 1;
    private GUIContent[] _afs = { new GUIContent("IPv4"), new GUIContent("IPv6") };
    private string _msg = string.Empty;
    object objLock = new object ();
    StringBuilder sb = new StringBuilder ();
    void Start ()
    {
        Screen.SetResolution (640, 360, true);
    }
    void OnDestroy ()
    {
        alive = false;
    }
    private void OnGUI ()
    {
        // Once ThreadMain stores a nonzero socket handle, this view switches to the message field
        // and log, even while the connect is still pending.
        if(0 == server_sockfd)
        {
            GUILayout.BeginVertical(GUILayout.Width(640f));
            GUILayout.BeginHorizontal();
            {
                GUILayout.Label("IP");
                _ipAddr = GUILayout.TextField(_ipAddr);
                _selectedAF = GUILayout.SelectionGrid(_selectedAF, _afs, _afs.Length);
            }
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            {
                GUILayout.Label("Port");
                _port = GUILayout.TextField(_port);
            }
            GUILayout.EndHorizontal();

            if (GUILayout.Button("연결!"))
            {
                if(0 == _selectedAF)
                {
                    af = UDTAddressFamily.UDT_AF_INET;
                }
                else
                {
                    af = UDTAddressFamily.UDT_AF_INET6;
                }
                if(null == t)
                {
                    t = new System.Threading.Thread(ThreadMain);
                    t.Start();
                }
            }
            GUILayout.EndVertical();
        }
        else
        {
            GUILayout.BeginVertical(GUILayout.Width(640f));
            _msg = GUILayout.TextField (_msg);
            if(GUILayout.Button("전송"))
            {
                // Only the latest unsent text is kept: a second press before the thread picks up
                // _msgSend replaces it.
                lock(objLock)
                {
                    _msgSend = _msg;
                }
                _msg = string.Empty;
            }
            string log;
            lock(objLock)
            {
                log = sb.ToString();
            }
            GUILayout.TextArea (log);
            GUILayout.EndVertical();
        }
    }

    void ThreadMain()
    {
        int buff_sz = 256;
        byte[] write_chunk = new byte[buff_sz];
        byte[] read_chunk = new byte[buff_sz];

        int chk;

        UDT.startup ();
        if ((server_sockfd = UDT.socket(af, UDTSockType.UDT_STREAM, 0)) < 0)
        {
            Debug.LogError(string.Format("socket error : {0} {1} \n",
                UDT.getlasterror_code(), UDT.getlasterror_desc()));
            return;
        }
        UDTSockAddr sinfo = new UDTSockAddr();
        sinfo.af       = af;
        sinfo.domain   = _ipAddr;
        // Convert.ToUInt16 throws on text that is not a whole number from 0 to 65535; for example,
        // "70000" raises an OverflowException.
        sinfo.port     = Convert.ToUInt16(_port);
        // With both sync options off, connect, send and recv return at once, and a would-block
        // result is reported as EASYNCSND or EASYNCRCV instead of waiting.
        UDT.setsockopt(server_sockfd, 0,
            SOCKOPT.UDT_RCVSYN,
            false);
        UDT.setsockopt(server_sockfd, 0,
            SOCKOPT.UDT_SNDSYN,
            false);

        if ((chk = UDT.connect(server_sockfd, sinfo)) < 0)
        {
            Debug.LogError(string.Format("connect error : {0} {1} \n",
                UDT.getlasterror_code(), UDT.getlasterror_desc()));
            UDT.close (server_sockfd); server_sockfd = 0;
            t = null;
            return;
        }
        UnityEngine.Debug.Log("client connecting : " + chk);
        // A non-blocking connect only starts the handshake, so the state is polled every 100 ms.
        // Any state other than CONNECTED afterwards counts as a failure.
        while(UDTSTATUS.CONNECTING == UDT.getsockstate(server_sockfd))
        {
            Thread.Sleep (100);
        }

        if(UDTSTATUS.CONNECTED != UDT.getsockstate(server_sockfd))
        {
            UnityEngine.Debug.LogError("connect state : " + UDT.getsockstate(server_sockfd));
            UDT.close (server_sockfd); server_sockfd = 0;
            t = null;
            return;
        }

        UnityEngine.Debug.Log("client connected : ");
        while (alive)
        {
            Array.Clear(write_chunk, 0, buff_sz);
            int send_sz = 0;
            lock(objLock)
            {
                if(null != _msgSend)
                {
                    byte[] chunk = System.Text.Encoding.UTF8.GetBytes(_msgSend);
                    // Longer messages are cut: a 300-byte UTF-8 message sends only its first 256
                    // bytes.
                    send_sz = Math.Min(chunk.Length, buff_sz);
                    Array.Copy(chunk, write_chunk, send_sz);
                    _msgSend = null;
                }
            }
            if(send_sz > 0)
            {
                if ((chk = UDT.send(server_sockfd, write_chunk, send_sz, 0)) <= 0)
                {
                    // EASYNCSND means the send would block, and continue restarts the loop without
                    // the 500 ms sleep.
                    if(UDTErrorCode.EASYNCSND == UDT.getlasterror_code())
                    {
                        continue;
                    }
                    lock(objLock)
                    {
                        sb.AppendFormat ("write error : {0} {1} \n", 
                            UDT.getlasterror_code (), UDT.getlasterror_desc ());
                    }
                    if(!alive)
                    {
                        break;
                    }
                }
                // After a successful send, read_chunk is cleared so the next reply is not shown
                // mixed with bytes of an older one.
                if (chk > 0)
                {
                    UnityEngine.Debug.Log("client send : " + chk);
                    Array.Clear(read_chunk, 0, buff_sz);
                    chk = 0;
                }
                
            }
            
            if ((chk = UDT.recv(server_sockfd, read_chunk, buff_sz, 0)) <= 0)
            {
                // EASYNCRCV means no data has arrived yet, and continue retries at once, skipping
                // the sleep.
                if(UDTErrorCode.EASYNCRCV == UDT.getlasterror_code())
                {
                    continue;
                }
                lock(objLock)
                {
                    sb.AppendFormat("read error : {0} {1} \n", 
                        UDT.getlasterror_code(), UDT.getlasterror_desc());
                }
                break;
            }
            if (chk > 0)
            {
                lock(objLock)
                {
                    // This decodes the whole buffer rather than only the chk bytes received.
                    sb.AppendFormat("recv : {0}\n", System.Text.Encoding.UTF8.GetString(read_chunk));
                }
                chk = 0;
            }
            if(!alive)
            {
                break;
            }
            Thread.Sleep(500);
        }
        UDT.close(server_sockfd);
        UDT.cleanup ();
        UnityEngine.Debug.Log("client close :");
    }
}
