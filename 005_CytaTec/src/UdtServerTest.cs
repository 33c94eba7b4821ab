/*
 * Runs a single-client UDT echo server on a worker thread started from Start. The thread binds a
 * stream socket to the inspector-set family, domain and port, listens, and makes the listening
 * socket non-blocking so accept can be polled. Each accepted client is served until it closes or
 * fails: every 250 ms the thread checks the client's state, reads up to 256 bytes and sends back
 * exactly the bytes read. OnDestroy clears alive, which ends the client loop at its next
 * would-block result and then the accept loop.
 */
using System;
using UdtUnity;
using System.Threading;
using UnityEngine;
public class UdtServerTest : MonoBehaviour
{
    System.Threading.Thread t;
    public UDTAddressFamily af = UDTAddressFamily.UDT_AF_INET6;
    public string domain = "fe80::748c:e89:ecb4:e5dc%15";
    public int  port = 5555;

    private bool alive= true;

    void Start ()
    {
        t = new System.Threading.Thread(ThreadMain);
        t.Start();
    }

    void OnDestroy()
    {
        alive = false;
    }

    void ThreadMain()
    {
        int buff_sz = 256;

        int server_sockfd, client_sockfd, chk;
        byte[] buff_1 = new byte[buff_sz];

        UDT.startup();
        if ((server_sockfd = UDT.socket(af, UDTSockType.UDT_STREAM, 0)) < 0)
        {
            Debug.LogError(string.Format("server socket error : {0} {1} \n", 
                UDT.getlasterror_code(), UDT.getlasterror_desc()));
            return;
        }
        UnityEngine.Debug.Log("server socket : " + server_sockfd);
        UDTSockAddr tmp_add;
        UDTSockAddr in_add = new UDTSockAddr();
        {
            in_add.af = af;
            in_add.domain = domain;
            // The cast is unchecked, so a port above 65535 wraps: 70000 becomes 4464.
            in_add.port = (ushort)port;
        }

        if ((chk = UDT.bind(server_sockfd, in_add)) < 0)
        {
            Debug.LogError(string.Format("server bind error : {0} {1} \n"
                , UDT.getlasterror_code(), UDT.getlasterror_desc()));
            UDT.close(server_sockfd);
            return;
        }
        UnityEngine.Debug.Log("server bind : " + chk);

        // The backlog allows 5 pending connections, but only one client is handled at a time, and
        // the others wait until the current one ends.
        if ((chk = UDT.listen(server_sockfd, 5)) < 0)
        {
            Debug.LogError(string.Format("server listen error : {0} {1} \n",
                UDT.getlasterror_code(), UDT.getlasterror_desc()));
            UDT.close(server_sockfd);
            return;
        }
        UnityEngine.Debug.Log("server listen : " + chk);

        // These options are set after listen, so accept returns -1 with EASYNCRCV when nothing is
        // pending instead of blocking the thread.
        UDT.setsockopt(server_sockfd, 0,
            SOCKOPT.UDT_RCVSYN,
            false);
        UDT.setsockopt(server_sockfd, 0,
            SOCKOPT.UDT_SNDSYN,
            false);
        while (alive)
        {
            Array.Clear(buff_1, 0, buff_1.Length);
            tmp_add = new UDTSockAddr();
            client_sockfd = UDT.accept(server_sockfd, ref tmp_add);
            if (-1 == client_sockfd)
            {
                // With no pending connection the loop retries at once, and the outer while
                // re-checks alive on each pass. Any other accept error ends the server.
                if (UDTErrorCode.EASYNCRCV == UDT.getlasterror_code())
                {
                    continue;
                }
                else
                {
                    break;
                }
            }

            UnityEngine.Debug.Log(string.Format("server accept : {0} ({1}:{2})",
                    client_sockfd, tmp_add.domain, tmp_add.port));


            while (true)
            {
                Thread.Sleep(250);
                UDTSTATUS client_state = UDT.getsockstate(client_sockfd);
                // A peer that closed, broke or no longer exists is closed here, and the thread
                // goes back to accept.
                if (UDTSTATUS.CLOSED  == client_state ||
                    UDTSTATUS.BROKEN  == client_state ||
                    UDTSTATUS.NONEXIST== client_state)
                {
                    UnityEngine.Debug.Log("server socket close : " + client_sockfd);
                    UDT.close(client_sockfd);
                    break;
                }
                if ((chk = UDT.recv(client_sockfd, buff_1, buff_sz, 0)) <= 0)
                {
                    // A would-block result on the client means no data yet, so the loop keeps
                    // polling unless shutdown was requested.
                    if(UDTErrorCode.EASYNCRCV == UDT.getlasterror_code())
                    {
                        if(!alive)
                        {
                            UnityEngine.Debug.Log("server socket close : " + client_sockfd);
                            UDT.close(client_sockfd);
                            break;
                        }
                        continue;
                    }
                    UnityEngine.Debug.Log(string.Format("server read error : {0} {1} \n", 
                        UDT.getlasterror_code(), UDT.getlasterror_desc()));
                    UDT.close(client_sockfd);
                    break;
                }
                UnityEngine.Debug.Log("server read : " + chk);
                // Only chk bytes, the count just read, are echoed, so a 10-byte message comes back
                // as 10 bytes.
                if ((chk = UDT.send(client_sockfd, buff_1, chk, 0)) <= 0)
                {
                    if (UDTErrorCode.EASYNCSND == UDT.getlasterror_code())
                    {
                        if (!alive)
                        {
                            UnityEngine.Debug.Log("server socket close : " + client_sockfd);
                            UDT.close(client_sockfd);
                            break;
                        }
                        continue;
                    }
                    UnityEngine.Debug.Log(string.Format("server write error : {0} {1} \n",
                        UDT.getlasterror_code(), UDT.getlasterror_desc()));
                    UDT.close(client_sockfd);
                    break;
                }
                UnityEngine.Debug.Log("server write : " + chk);
            }
            // A shutdown request ends the accept loop once the client loop has returned.
            if(!alive)
            {
                UnityEngine.Debug.Log("server socket close : " + client_sockfd);
                UDT.close(client_sockfd);
                break;
            }
        }
        UDT.close(server_sockfd);
        UnityEngine.Debug.Log("server close :");
        UDT.cleanup();
    }
}
