using System.Runtime.InteropServices;

namespace UdtUnity
{
    // The managed side of the native udt library's calls (see NetworkUDT.cs): only the members the
    // wrapper, EvriViaChatClientUDT and the Udt*Test scenes name. The numbers must be the native
    // library's own; that library is not in the project, so nothing here has been checked against it.

    public enum UDTAddressFamily
    {
        UDT_AF_UNSPEC,
        UDT_AF_INET,
        UDT_AF_INET6,
    }

    public enum UDTSockType
    {
        UDT_STREAM,
    }

    public enum SOCKOPT
    {
        UDT_SNDSYN,
        UDT_RCVSYN,
        UDT_CC,
        UDT_LINGER,
        UDT_RENDEZVOUS,
        UDT_SNDTIMEO,
        UDT_RCVTIMEO,
        UDT_REUSEADDR,
        UDT_MAXBW,
    }

    public enum UDTErrorCode
    {
        SUCCESS = 0,
        ECONNREJ,
        ECONNLOST,
        EINVSOCK,
        EASYNCSND,
        EASYNCRCV,
    }

    public enum UDTSTATUS
    {
        CONNECTING,
        CONNECTED,
        BROKEN,
        CLOSED,
        NONEXIST,
    }

    /// <summary>
    /// An address as udt_bind and udt_connect take it by value: the same fields, in the same
    /// order, as _UDTSockAddrRef (the form udt_accept fills in), with the domain as a C string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct UDTSockAddr
    {
        public UDTAddressFamily af;
        [MarshalAs(UnmanagedType.LPStr)]
        public string domain;
        public ushort port;
        ushort reserved;
    }

    /// <summary>
    /// The performance record udt_perfmon fills in; no caller reads a field of it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TRACEINFO
    {
    }
}
