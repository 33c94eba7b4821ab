/*
 * Binds the native udt library through P/Invoke and wraps each private extern in a public static
 * method of the same name without the udt_ prefix. Sockets and epoll sets are plain int handles
 * that callers pass from one wrapper to the next, and most wrappers hand arguments straight
 * through and return the native int or long unchanged. The getsockopt and setsockopt overloads
 * route each option to the native bool, int or long variant, converting the value where the
 * caller's type differs. accept receives the peer address in the internal _UDTSockAddrRef,
 * converts it to the public UDTSockAddr, then releases the native domain string. getlasterror_code
 * and getlasterror_desc expose the library's error state.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace UdtUnity
{
    public static class UDT
    {
        /// <summary>
        /// Library name shared by every DllImport below, so all entry points resolve from the same
        /// native module.
        /// </summary>
        public const string UDT_DLL = "udt";
        /// <summary>
        /// Both constants are -1, the value against which the int handles and results of these
        /// wrappers can be compared.
        /// </summary>
        public const int INVALID_SOCK = -1;
        public const int ERROR = -1;

        /// <summary>
        /// Externs are private; callers reach them only through the public wrappers, which add
        /// option routing, pointer cleanup and nullable handling where the native signature needs
        /// it.
        /// </summary>
        [DllImport(UDT_DLL)]
        static extern int udt_startup();
        [DllImport(UDT_DLL)]
        static extern int udt_cleanup();
        [DllImport(UDT_DLL)]
        static extern int udt_socket(UDTAddressFamily af, UDTSockType type, int protocol);
        [DllImport(UDT_DLL)]
        static extern int udt_bind(int u, UDTSockAddr addr);
        [DllImport(UDT_DLL)]
        static extern int udt_listen(int u, int backlog);
        /// <summary>
        /// Takes the address as _UDTSockAddrRef so the domain arrives as a raw pointer that accept
        /// can free after copying it.
        /// </summary>
        [DllImport(UDT_DLL)]
        static extern int udt_accept(int u, ref _UDTSockAddrRef addr);
        [DllImport(UDT_DLL)]
        static extern int udt_connect(int u, UDTSockAddr addr);
        [DllImport(UDT_DLL)]
        static extern int udt_close(int u);
        /// <summary>
        /// Typed variants of the same native option call; the overloads further down choose one per
        /// option name.
        /// </summary>
        [DllImport(UDT_DLL)]
        static extern int udt_getsockopt_int(int u, int level, SOCKOPT optname, ref int optval);
        [DllImport(UDT_DLL)]
        static extern int udt_getsockopt_bool(int u, int level, SOCKOPT optname, ref bool optval);
        [DllImport(UDT_DLL)]
        static extern int udt_getsockopt_long(int u, int level, SOCKOPT optname, ref long optval);
        [DllImport(UDT_DLL)]
        static extern int udt_setsockopt_int(int u, int level, SOCKOPT optname, int optval);
        [DllImport(UDT_DLL)]
        static extern int udt_setsockopt_bool(int u, int level, SOCKOPT optname, bool optval);
        [DllImport(UDT_DLL)]
        static extern int udt_setsockopt_long(int u, int level, SOCKOPT optname, long optval);
        [DllImport(UDT_DLL)]
        static extern int udt_send(int u, byte[] buf, int len, int flags);
        [DllImport(UDT_DLL)]
        static extern int udt_recv(int u, byte[] buf, int len, int flags);
        /// <summary>
        /// inorder is marshalled as a single byte rather than the default four-byte bool.
        /// </summary>
        [DllImport(UDT_DLL)]
        static extern int udt_sendmsg(int u, byte[] buf, int len, int ttl, [MarshalAs(UnmanagedType.I1)] bool inorder);
        [DllImport(UDT_DLL)]
        static extern int udt_recvmsg(int u, byte[] buf, int len);
        [DllImport(UDT_DLL)]
        static extern long udt_sendfile(int u, String path, ref long offset, long size, int block);
        [DllImport(UDT_DLL)]
        static extern long udt_recvfile(int u, String path, ref long offset, long size, int block);
        [DllImport(UDT_DLL)]
        static extern int udt_epoll_create();
        /// <summary>
        /// Two overloads of one entry point: the ref form passes a pointer to a caller's event
        /// mask, the IntPtr form lets the wrappers pass IntPtr.Zero when no mask is given.
        /// </summary>
        [DllImport(UDT_DLL)]
        static extern int udt_epoll_add_usock(int eid, int u, ref int events);
        [DllImport(UDT_DLL)]
        static extern int udt_epoll_add_usock(int eid, int u, IntPtr events);
        [DllImport(UDT_DLL)]
        static extern int udt_epoll_remove_usock(int eid, int u);
        /// <summary>
        /// SizeParamIndex 2 and 4 tell the marshaller to take the number of elements copied back
        /// into readfds and writefds from rnum and wnum, so those counts must not exceed the
        /// arrays' lengths.
        /// </summary>
        [DllImport(UDT_DLL)]
        static extern int udt_epoll_wait(int eid, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2), Out] int[] readfds, ref int rnum, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4), Out] int[] writefds, ref int wnum, long msTimeOut);
        [DllImport(UDT_DLL)]
        static extern int udt_epoll_release(int eid);
        [DllImport(UDT_DLL)]
        static extern UDTErrorCode udt_getlasterror_code();
        [DllImport(UDT_DLL)]
        static extern IntPtr udt_getlasterror_desc();
        [DllImport(UDT_DLL)]
        static extern int udt_perfmon(int u, ref TRACEINFO perf, bool clear);
        [DllImport(UDT_DLL)]
        static extern UDTSTATUS udt_getsockstate(int u);

        /// <summary>
        /// Called only from accept, to release the domain string the native side allocated for the
        /// peer address.
        /// </summary>
        [DllImport(UDT_DLL)]
        static extern void _udt_free_memory(IntPtr ptr);

        public static int startup()
        {
            return udt_startup();
        }

        public static int cleanup()
        {
            return udt_cleanup();
        }

        public static int socket(UDTAddressFamily af, UDTSockType type , int protocol)
        {
            return udt_socket(af, type, protocol);
        }

        public static int bind(int u, UDTSockAddr addr)
        {
            return udt_bind(u, addr);
        }

        public static int listen(int u, int backlog)
        {
            return udt_listen(u, backlog);
        }

        /// <summary>
        /// Converts the native address into the caller's UDTSockAddr before freeing the native
        /// domain buffer, and returns the native result unchanged.
        /// </summary>
        public static int accept(int u, ref UDTSockAddr addr)
        {
            _UDTSockAddrRef _addr = new _UDTSockAddrRef();
            int result = udt_accept (u, ref _addr);
            // The implicit conversion reads the domain text here, so it must run before the free
            // below or it would read released memory.
            addr = _addr;

            // A null domain pointer means nothing was allocated and nothing needs freeing.
            if (_addr.domain != IntPtr.Zero)
            {
                _udt_free_memory(_addr.domain);
            }
            return result;
        }

        public static int connect(int u, UDTSockAddr addr)
        {
            return udt_connect(u, addr);
        }

        public static int close(int u)
        {
            return udt_close(u);
        }

        /// <summary>
        /// The four options below are read through the bool entry point and reported as 1 or 0,
        /// e.g. a true UDT_RCVSYN gives optval 1.
        /// </summary>
        public static int getsockopt(int u, int level, SOCKOPT optname, ref int optval)
        {
            int errorCode = 0;
            switch (optname)
            {
                case SOCKOPT.UDT_SNDSYN:
                case SOCKOPT.UDT_RCVSYN:
                case SOCKOPT.UDT_RENDEZVOUS:
                case SOCKOPT.UDT_REUSEADDR:
                    {
                        bool tmpOptval = false;
                        errorCode = udt_getsockopt_bool(u, level, optname, ref tmpOptval);
                        optval = (tmpOptval) ? 1 : 0;
                    }
                    break;
                // UDT_CC and UDT_LINGER are rejected by every getsockopt and setsockopt overload
                // in this class.
                case SOCKOPT.UDT_CC:
                case SOCKOPT.UDT_LINGER:
                    throw new ArgumentException("unsupported optname.");

                // UDT_MAXBW is read only through the long overload, so asking for it as an int
                // throws.
                case SOCKOPT.UDT_MAXBW:
                    throw new ArgumentException("invalid optval for optname.");
                default:
                    // Any other option name is passed to the native int getter unchanged.
                    errorCode = udt_getsockopt_int(u, level, optname, ref optval);
                    break;
            }
            return errorCode;
        }

        /// <summary>
        /// Only the four boolean options are accepted here; any other name, including UDT_MAXBW,
        /// throws.
        /// </summary>
        public static int getsockopt(int u, int level, SOCKOPT optname, ref bool optval)
        {
            int errorCode = 0;
            switch (optname)
            {
                case SOCKOPT.UDT_SNDSYN:
                case SOCKOPT.UDT_RCVSYN:
                case SOCKOPT.UDT_RENDEZVOUS:
                case SOCKOPT.UDT_REUSEADDR:
                    errorCode = udt_getsockopt_bool(u, level, optname, ref optval);
                    break;
                case SOCKOPT.UDT_CC:
                case SOCKOPT.UDT_LINGER:
                    throw new ArgumentException("unsupported optname.");

                default:
                    throw new ArgumentException("invalid optval for optname.");
            }
            return errorCode;
        }

        /// <summary>
        /// Only UDT_MAXBW may be read as a long; any other name throws.
        /// </summary>
        public static int getsockopt(int u, int level, SOCKOPT optname, ref long optval)
        {
            int errorCode = 0;
            switch (optname)
            {
                case SOCKOPT.UDT_MAXBW:
                    errorCode = udt_getsockopt_long(u, level, optname, ref optval);
                    break;

                case SOCKOPT.UDT_CC:
                case SOCKOPT.UDT_LINGER:
                    throw new ArgumentException("unsupported optname.");

                default:
                    throw new ArgumentException("invalid optval for optname.");
            }
            return errorCode;
        }

        public static int setsockopt(int u, int level, SOCKOPT optname, int optval)
        {
            int errorCode = 0;
            switch (optname)
            {
                case SOCKOPT.UDT_SNDSYN:
                case SOCKOPT.UDT_RCVSYN:
                case SOCKOPT.UDT_RENDEZVOUS:
                case SOCKOPT.UDT_REUSEADDR:
                    // Any non-zero value counts as true, so 5 and -1 both set the option and only
                    // 0 clears it.
                    bool isTrue = (optval == 0) ? false : true;
                    errorCode = udt_setsockopt_bool(u, level, optname, isTrue);
                    break;
                case SOCKOPT.UDT_CC:
                case SOCKOPT.UDT_LINGER:
                    throw new ArgumentException("unsupported optname.");

                case SOCKOPT.UDT_MAXBW:
                    {
                        // The int is widened to long so UDT_MAXBW always reaches the native long
                        // setter.
                        long tmpOptval = optval;
                        errorCode = udt_setsockopt_long(u, level, optname, tmpOptval);
                    }
                    break;
                default:
                    errorCode = udt_setsockopt_int(u, level, optname, optval);
                    break;
            }
            return errorCode;
        }

        /// <summary>
        /// Accepts only the four boolean options; unlike the int and long overloads, it throws for
        /// UDT_MAXBW and every other name.
        /// </summary>
        public static int setsockopt(int u, int level, SOCKOPT optname, bool optval)
        {
            int errorCode = 0;

            switch (optname)
            {
                case SOCKOPT.UDT_SNDSYN:
                case SOCKOPT.UDT_RCVSYN:
                case SOCKOPT.UDT_RENDEZVOUS:
                case SOCKOPT.UDT_REUSEADDR:
                    errorCode = udt_setsockopt_bool(u, level, optname, optval);
                    break;
                case SOCKOPT.UDT_CC:
                case SOCKOPT.UDT_LINGER:
                    throw new ArgumentException("unsupported optname.");

                default:
                    throw new ArgumentException("invalid optval for optname.");
            }
            return errorCode;
        }

        public static int setsockopt(int u, int level, SOCKOPT optname, long optval)
        {
            int errorCode = 0;
            switch (optname)
            {
                case SOCKOPT.UDT_SNDSYN:
                case SOCKOPT.UDT_RCVSYN:
                case SOCKOPT.UDT_RENDEZVOUS:
                case SOCKOPT.UDT_REUSEADDR:
                    // Same non-zero rule as the int overload: 0L clears the option, any other
                    // value sets it.
                    bool isTrue = (optval == 0L) ? false : true;
                    errorCode = udt_setsockopt_bool(u, level, optname, isTrue);
                    break;
                case SOCKOPT.UDT_CC:
                case SOCKOPT.UDT_LINGER:
                    throw new ArgumentException("unsupported optname.");

                case SOCKOPT.UDT_MAXBW:
                    errorCode = udt_setsockopt_long(u, level, optname, optval);
                    break;
                default:
                    // The cast keeps only the low 32 bits in an unchecked context, so 4294967297L
                    // would arrive as 1.
                    int tmpOptval = (int)optval;
                    errorCode = udt_setsockopt_int(u, level, optname, tmpOptval);
                    break;
            }

            return errorCode;
        }

        public static int send(int u, byte[] buf, int len, int flags)
        {
            return udt_send(u, buf, len, flags);
        }

        public static int recv(int u, byte[] buf, int len, int flags)
        {
            return udt_recv(u, buf, len, flags);
        }

        /// <summary>
        /// By default ttl is -1 and inorder is false; both go to the native call unchanged.
        /// </summary>
        public static int sendmsg(int u, byte[] buf, int len, int ttl = -1, bool inorder = false)
        {
            return udt_sendmsg(u, buf, len, ttl, inorder);
        }

        public static int recvmsg(int u, byte[] buf, int len)
        {
            return udt_recvmsg(u, buf, len);
        }

        /// <summary>
        /// offset is passed by ref so the native call can write a new position back to the caller;
        /// block defaults to 364000 here but to 7280000 for recvfile.
        /// </summary>
        public static long sendfile(int u, String path, ref long offset, long size, int block = 364000)
        {
            return udt_sendfile(u, path, ref offset, size, block);
        }

        public static long recvfile(int u, String path, ref long offset, long size, int block = 7280000)
        {
            return udt_recvfile(u, path , ref offset, size, block);
        }

        public static int epoll_create()
        {
            return udt_epoll_create();
        }

        /// <summary>
        /// Registers the socket with a null event pointer, the same call epoll_add_usock makes when
        /// its nullable events has no value.
        /// </summary>
        public static int epoll_add_usock(int eid, int u)
        {
            return udt_epoll_add_usock(eid, u, IntPtr.Zero);
        }

        /// <summary>
        /// With a value, the mask is copied into a local, passed by reference, and whatever the
        /// native call leaves there is written back into events.
        /// </summary>
        public static int epoll_add_usock(int eid, int u, ref Nullable<int> events)
        {
            if (events.HasValue)
            {
                int tmpEvents = events.Value;
                int result = udt_epoll_add_usock(eid, u, ref tmpEvents);
                events = tmpEvents;
                return result;
            }
            return udt_epoll_add_usock(eid, u, IntPtr.Zero);
        }

        public static int epoll_remove_usock(int eid, int u)
        {
            return udt_epoll_remove_usock(eid, u);
        }

        /// <summary>
        /// Set rnum and wnum to the capacities of readfds and writefds before calling, because the
        /// marshaller uses them to size the copy-back.
        /// </summary>
        public static int epoll_wait(int eid, int[] readfds, ref int rnum, int[] writefds, ref int wnum, long msTimeOut)
        {
            return udt_epoll_wait(eid, readfds, ref rnum, writefds, ref wnum, msTimeOut);
        }

        public static int epoll_release(int eid)
        {
            return udt_epoll_release(eid);
        }

        public static UDTErrorCode getlasterror_code()
        {
            return udt_getlasterror_code();
        }

        /// <summary>
        /// Reads the native ANSI text into a managed string; the returned pointer itself is not
        /// passed to _udt_free_memory.
        /// </summary>
        public static String getlasterror_desc()
        {
            IntPtr result = udt_getlasterror_desc();
            String desc = Marshal.PtrToStringAnsi(result);
            return desc;
        }

        /// <summary>
        /// perf is filled through the reference, and clear is forwarded to the native call
        /// unchanged.
        /// </summary>
        public static int perfmon(int u, ref TRACEINFO perf, bool clear)
        {
            return udt_perfmon(u, ref perf, clear);
        }

        public static UDTSTATUS getsockstate(int u)
        {
            return udt_getsockstate(u);
        }

    }

    /// <summary>
    /// Same fields as UDTSockAddr except that domain is a raw pointer, letting accept copy the text
    /// and then free the native buffer itself.
    /// </summary>
    internal struct _UDTSockAddrRef
    {
        public UDTAddressFamily af;
        public System.IntPtr domain;
        public ushort port;
        /// <summary>
        /// Never read by C# code, but it is part of the marshalled layout, so removing it would
        /// change the struct's size.
        /// </summary>
        ushort reserved;

        /// <summary>
        /// Copies af and port, and turns the domain pointer into a managed string.
        /// </summary>
        public static implicit operator UDTSockAddr(_UDTSockAddrRef addr)
        {
            UDTSockAddr result = new UDTSockAddr();
            result.af = addr.af;
            // Starts as empty so a null native pointer yields an empty domain rather than a failed
            // read.
            result.domain = string.Empty;

            if (addr.domain != IntPtr.Zero)
            {
                result.domain = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(addr.domain);
            }
            result.port = addr.port;
            return result;
        }

    }
}
