/*
 * Stand-in for the native udt plug-in (the C API that 005_CytaTec/src/UdtUnity/NetworkUDT.cs declares), with only the
 * entry points the game's callers reach. The UDT protocol itself is not rebuilt: a UDT_STREAM socket is one of the
 * system's TCP sockets, so bytes really go between the two ends. The numbers (address family, options, error codes,
 * states) and the address layout are the managed side's, in UDTTypes.cs. Game.csproj compiles it with gcc into
 * libudt.so beside the assemblies, where Mono's DllImport("udt") finds it.
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <errno.h>
#include <fcntl.h>
#include <netdb.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

enum { UDT_AF_UNSPEC, UDT_AF_INET, UDT_AF_INET6 };
enum { UDT_SNDSYN, UDT_RCVSYN, UDT_CC, UDT_LINGER, UDT_RENDEZVOUS, UDT_SNDTIMEO, UDT_RCVTIMEO, UDT_REUSEADDR, UDT_MAXBW };
enum { SUCCESS, ECONNREJ, ECONNLOST, EINVSOCK, EASYNCSND, EASYNCRCV };
enum { CONNECTING, CONNECTED, BROKEN, CLOSED, NONEXIST };

/* UDTSockAddr / _UDTSockAddrRef: the domain as a C string. */
typedef struct { int af; char *domain; unsigned short port; unsigned short reserved; } udt_addr;

/* A socket's id is its descriptor. opt holds the options by their number; calls block by default, with no timeout. */
typedef struct { int open, listening, broken; int opt[UDT_MAXBW]; } udt_sock;
static const int default_opt[UDT_MAXBW] = { 1, 1, 0, 0, 0, -1, -1, 1 };
#define MAX_SOCK 16384
static udt_sock socks[MAX_SOCK];

static __thread int last_code;
static __thread char last_desc[256];

static int fail(int code, const char *what, const char *why)
{
    last_code = code;
    snprintf(last_desc, sizeof last_desc, why ? "%s: %s" : "%s", what, why);
    return -1;
}

static udt_sock *get(int u)
{
    return u >= 0 && u < MAX_SOCK && socks[u].open ? &socks[u] : NULL;
}

static int add(int fd, const udt_sock *from)
{
    if (fd >= MAX_SOCK) { close(fd); return fail(EINVSOCK, "Operation not supported", "too many sockets"); }
    socks[fd] = (udt_sock){ .open = 1 };
    memcpy(socks[fd].opt, from ? from->opt : default_opt, sizeof default_opt);
    return fd;
}

/* Waits until fd is ready for events: ms 0 only looks, -1 waits for ever. */
static int ready(int fd, short events, int ms)
{
    struct pollfd p = { fd, events, 0 };
    int n;
    while ((n = poll(&p, 1, ms)) < 0 && errno == EINTR) {}
    return n > 0;
}

/* How long a call of a socket waits: not at all once its SYN option is off, else its timeout. */
static int wait_ms(const udt_sock *s, int syn, int timeo)
{
    return !s->opt[syn] ? 0 : s->opt[timeo] > 0 ? s->opt[timeo] : -1;
}

static int resolve(const udt_addr *a, struct sockaddr_storage *ss, socklen_t *len)
{
    struct addrinfo hints = { 0 }, *res;
    char port[8];
    int err;
    hints.ai_family = a->af == UDT_AF_INET6 ? AF_INET6 : a->af == UDT_AF_INET ? AF_INET : AF_UNSPEC;
    hints.ai_socktype = SOCK_STREAM;
    hints.ai_flags = AI_PASSIVE;
    snprintf(port, sizeof port, "%u", a->port);
    if ((err = getaddrinfo(a->domain && *a->domain ? a->domain : NULL, port, &hints, &res)) != 0)
        return fail(EINVSOCK, "Invalid address", gai_strerror(err));
    memcpy(ss, res->ai_addr, res->ai_addrlen);
    *len = res->ai_addrlen;
    freeaddrinfo(res);
    return 0;
}

int udt_startup(void) { return 0; }
int udt_cleanup(void) { return 0; }

int udt_socket(int af, int type, int protocol)
{
    int fd = socket(af == UDT_AF_INET6 ? AF_INET6 : AF_INET, SOCK_STREAM, 0), on = 1;
    if (fd < 0) return fail(EINVSOCK, "Operation not supported", strerror(errno));
    setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &on, sizeof on);
    return add(fd, NULL);
}

int udt_bind(int u, udt_addr addr)
{
    struct sockaddr_storage ss;
    socklen_t len;
    if (!get(u)) return fail(EINVSOCK, "Invalid socket ID", NULL);
    if (resolve(&addr, &ss, &len) < 0) return -1;
    if (bind(u, (struct sockaddr *)&ss, len) < 0) return fail(EINVSOCK, "Cannot bind", strerror(errno));
    return 0;
}

int udt_listen(int u, int backlog)
{
    udt_sock *s = get(u);
    if (!s) return fail(EINVSOCK, "Invalid socket ID", NULL);
    if (listen(u, backlog) < 0) return fail(EINVSOCK, "Cannot listen", strerror(errno));
    s->listening = 1;
    return 0;
}

/* The accepted socket takes the listener's options; addr's domain is allocated here and freed by _udt_free_memory. */
int udt_accept(int u, udt_addr *addr)
{
    udt_sock *s = get(u);
    struct sockaddr_storage ss;
    socklen_t len = sizeof ss;
    int fd;
    if (!s) return fail(EINVSOCK, "Invalid socket ID", NULL);
    if (!ready(u, POLLIN, wait_ms(s, UDT_RCVSYN, UDT_RCVTIMEO)))
        return fail(EASYNCRCV, "Non-blocking call failure", "no connection available");
    while ((fd = accept(u, (struct sockaddr *)&ss, &len)) < 0 && errno == EINTR) {}
    if (fd < 0) return fail(EINVSOCK, "Cannot accept", strerror(errno));
    addr->af = ss.ss_family == AF_INET6 ? UDT_AF_INET6 : UDT_AF_INET;
    addr->domain = malloc(INET6_ADDRSTRLEN);
    inet_ntop(ss.ss_family, ss.ss_family == AF_INET6 ? (void *)&((struct sockaddr_in6 *)&ss)->sin6_addr
                                                     : (void *)&((struct sockaddr_in *)&ss)->sin_addr,
              addr->domain, INET6_ADDRSTRLEN);
    addr->port = ntohs(((struct sockaddr_in *)&ss)->sin_port);
    return add(fd, s);
}

int udt_connect(int u, udt_addr addr)
{
    struct sockaddr_storage ss;
    socklen_t len;
    int err = 0, flags = fcntl(u, F_GETFL);
    if (!get(u)) return fail(EINVSOCK, "Invalid socket ID", NULL);
    if (resolve(&addr, &ss, &len) < 0) return -1;
    /* through a non-blocking connect, so a signal to the thread does not cut the handshake short */
    fcntl(u, F_SETFL, flags | O_NONBLOCK);
    if (connect(u, (struct sockaddr *)&ss, len) < 0) err = errno;
    if (err == EINPROGRESS || err == EINTR)
    {
        len = sizeof err;
        ready(u, POLLOUT, -1);
        getsockopt(u, SOL_SOCKET, SO_ERROR, &err, &len);
    }
    fcntl(u, F_SETFL, flags);
    return err ? fail(ECONNREJ, "Connection setup failure", strerror(err)) : 0;
}

int udt_close(int u)
{
    if (!get(u)) return fail(EINVSOCK, "Invalid socket ID", NULL);
    socks[u].open = 0;
    close(u);
    return 0;
}

int udt_setsockopt_int(int u, int level, int optname, int optval)
{
    udt_sock *s = get(u);
    if (!s) return fail(EINVSOCK, "Invalid socket ID", NULL);
    if (optname >= 0 && optname < UDT_MAXBW) s->opt[optname] = optval;
    return 0;
}

/* A C# bool is marshalled as a 4-byte BOOL. */
int udt_setsockopt_bool(int u, int level, int optname, int optval)
{
    return udt_setsockopt_int(u, level, optname, optval != 0);
}

int udt_send(int u, const char *buf, int len, int flags)
{
    udt_sock *s = get(u);
    int n;
    if (!s) return fail(EINVSOCK, "Invalid socket ID", NULL);
    if (s->broken) return fail(ECONNLOST, "Connection was broken", NULL);
    if (!ready(u, POLLOUT, wait_ms(s, UDT_SNDSYN, UDT_SNDTIMEO)))
        return fail(EASYNCSND, "Non-blocking call failure", "no buffer available for sending");
    while ((n = send(u, buf, len, MSG_NOSIGNAL | MSG_DONTWAIT)) < 0 && errno == EINTR) {}
    if (n >= 0) return n;
    if (errno == EAGAIN) return fail(EASYNCSND, "Non-blocking call failure", "no buffer available for sending");
    s->broken = 1;
    return fail(ECONNLOST, "Connection was broken", strerror(errno));
}

int udt_recv(int u, char *buf, int len, int flags)
{
    udt_sock *s = get(u);
    int n;
    if (!s) return fail(EINVSOCK, "Invalid socket ID", NULL);
    if (s->broken) return fail(ECONNLOST, "Connection was broken", NULL);
    if (!ready(u, POLLIN, wait_ms(s, UDT_RCVSYN, UDT_RCVTIMEO)))
        return fail(EASYNCRCV, "Non-blocking call failure", "no data available for reading");
    while ((n = recv(u, buf, len, MSG_DONTWAIT)) < 0 && errno == EINTR) {}
    if (n > 0) return n;
    if (n < 0 && errno == EAGAIN) return fail(EASYNCRCV, "Non-blocking call failure", "no data available for reading");
    s->broken = 1;
    return fail(ECONNLOST, "Connection was broken", n == 0 ? "the peer closed it" : strerror(errno));
}

/* An open socket whose peer has closed, or that failed, is BROKEN; an id that is not open does not exist. */
int udt_getsockstate(int u)
{
    udt_sock *s = get(u);
    if (!s) return NONEXIST;
    if (!s->listening && ready(u, POLLRDHUP, 0)) s->broken = 1;
    return s->broken ? BROKEN : CONNECTED;
}

int udt_getlasterror_code(void) { return last_code; }
const char *udt_getlasterror_desc(void) { return last_desc; }
void _udt_free_memory(void *ptr) { free(ptr); }
