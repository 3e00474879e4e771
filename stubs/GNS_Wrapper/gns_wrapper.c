/* Stand-in for the native GNS_Wrapper library (GameNetworkingSockets, which can't be had here): the
 * same C calls over plain TCP on this machine. Connections get handles; a background thread accepts,
 * finishes connects, reads, and queues the events (1 connected, 2 closed) and the received data that
 * GNS_ConnectionEvents and GNS_Recieve hand out. Build: make (gives libGNS_Wrapper.so). */
#include <arpa/inet.h>
#include <errno.h>
#include <fcntl.h>
#include <netinet/in.h>
#include <netinet/tcp.h>
#include <poll.h>
#include <pthread.h>
#include <stdbool.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define MAX_SOCKETS 256
#define MAX_EVENTS 1024
#define CHUNK 65536

typedef struct { int fd; bool listening, connecting, open; struct sockaddr_in peer; } Sock;
typedef struct Data { unsigned handle; int size; struct Data *next; unsigned char bytes[]; } Data;

static Sock socks[MAX_SOCKETS];
static unsigned events[MAX_EVENTS][2];
static int event_count;
static Data *data_head, *data_tail;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_t worker;
static volatile bool running;

void GNS_CloseSocket(unsigned socket);

static void push_event(unsigned type, unsigned handle) {
    if (event_count < MAX_EVENTS) { events[event_count][0] = type; events[event_count][1] = handle; event_count++; }
}

static unsigned add_socket(int fd, bool listening, bool connecting) {
    for (unsigned h = 1; h < MAX_SOCKETS; h++)
        if (!socks[h].open) {
            socks[h] = (Sock){ .fd = fd, .listening = listening, .connecting = connecting, .open = true };
            return h;
        }
    close(fd);
    return 0;
}

static void drop(unsigned h) {
    if (!socks[h].open) return;
    close(socks[h].fd);
    socks[h].open = false;
    push_event(2, h);
}

static void *pump(void *unused) {
    unsigned char buffer[CHUNK];
    while (running) {
        struct pollfd fds[MAX_SOCKETS];
        unsigned handles[MAX_SOCKETS];
        int n = 0;
        pthread_mutex_lock(&lock);
        for (unsigned h = 1; h < MAX_SOCKETS; h++)
            if (socks[h].open) {
                fds[n] = (struct pollfd){ .fd = socks[h].fd, .events = socks[h].connecting ? POLLOUT : POLLIN };
                handles[n++] = h;
            }
        pthread_mutex_unlock(&lock);
        if (poll(fds, n, 20) <= 0) continue;
        pthread_mutex_lock(&lock);
        for (int i = 0; i < n; i++) {
            unsigned h = handles[i];
            if (!fds[i].revents || !socks[h].open || socks[h].fd != fds[i].fd) continue;
            if (socks[h].listening) {
                struct sockaddr_in peer; socklen_t len = sizeof peer;
                int fd = accept(socks[h].fd, (struct sockaddr *)&peer, &len);
                if (fd < 0) continue;
                unsigned c = add_socket(fd, false, false);
                if (c) { socks[c].peer = peer; push_event(1, c); }
            } else if (socks[h].connecting) {
                int error = 0; socklen_t len = sizeof error;
                getsockopt(socks[h].fd, SOL_SOCKET, SO_ERROR, &error, &len);
                if (error) { drop(h); continue; }
                socks[h].connecting = false;
                fcntl(socks[h].fd, F_SETFL, fcntl(socks[h].fd, F_GETFL) & ~O_NONBLOCK);
                push_event(1, h);
            } else {
                ssize_t got = recv(socks[h].fd, buffer, sizeof buffer, 0);
                if (got <= 0) { drop(h); continue; }
                Data *d = malloc(sizeof(Data) + got);
                d->handle = h; d->size = (int)got; d->next = NULL;
                memcpy(d->bytes, buffer, got);
                if (data_tail) data_tail->next = d; else data_head = d;
                data_tail = d;
            }
        }
        pthread_mutex_unlock(&lock);
    }
    return NULL;
}

void GNS_Startup(void) {
    if (running) return;
    running = true;
    pthread_create(&worker, NULL, pump, NULL);
}

void GNS_Shutdown(void) {
    if (!running) return;
    running = false;
    pthread_join(worker, NULL);
    pthread_mutex_lock(&lock);
    for (unsigned h = 1; h < MAX_SOCKETS; h++) if (socks[h].open) { close(socks[h].fd); socks[h].open = false; }
    while (data_head) { Data *next = data_head->next; free(data_head); data_head = next; }
    data_tail = NULL;
    event_count = 0;
    pthread_mutex_unlock(&lock);
}

/* The oldest received data (at most maxTransportSize bytes of it) and its connection; 0 when none. */
unsigned GNS_Recieve(unsigned char *transportBuffer, int *resultSize, int maxTransportSize) {
    pthread_mutex_lock(&lock);
    Data *d = data_head;
    unsigned handle = 0;
    *resultSize = 0;
    if (d) {
        int size = d->size < maxTransportSize ? d->size : maxTransportSize;
        memcpy(transportBuffer, d->bytes, size);
        *resultSize = size;
        handle = d->handle;
        if (size < d->size) { memmove(d->bytes, d->bytes + size, d->size - size); d->size -= size; }
        else { data_head = d->next; if (!data_head) data_tail = NULL; free(d); }
    }
    pthread_mutex_unlock(&lock);
    return handle;
}

/* The events since the last call, as (type, handle) pairs. */
int GNS_ConnectionEvents(unsigned *eventBuffer, int maxEventSize) {
    pthread_mutex_lock(&lock);
    int count = event_count < maxEventSize ? event_count : maxEventSize;
    memcpy(eventBuffer, events, count * 2 * sizeof(unsigned));
    memmove(events, events[count], (event_count - count) * 2 * sizeof(unsigned));
    event_count -= count;
    pthread_mutex_unlock(&lock);
    return count;
}

unsigned GNS_Listen(int port) {
    int fd = socket(AF_INET, SOCK_STREAM, 0), yes = 1;
    setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &yes, sizeof yes);
    struct sockaddr_in at = { .sin_family = AF_INET, .sin_port = htons(port), .sin_addr.s_addr = htonl(INADDR_LOOPBACK) };
    if (bind(fd, (struct sockaddr *)&at, sizeof at) || listen(fd, 16)) { close(fd); return 0; }
    pthread_mutex_lock(&lock);
    unsigned h = add_socket(fd, true, false);
    pthread_mutex_unlock(&lock);
    return h;
}

void GNS_CloseListen(unsigned socket) { GNS_CloseSocket(socket); }

/* "ip:port": the connection is finished in the background (event 1), or fails (event 2). */
unsigned GNS_ConnectString(const char *addr) {
    char host[64];
    const char *colon = strrchr(addr, ':');
    if (!colon || colon - addr >= (int)sizeof host) return 0;
    memcpy(host, addr, colon - addr);
    host[colon - addr] = 0;
    struct sockaddr_in to = { .sin_family = AF_INET, .sin_port = htons(atoi(colon + 1)) };
    if (inet_pton(AF_INET, host, &to.sin_addr) != 1) return 0;
    int fd = socket(AF_INET, SOCK_STREAM, 0), yes = 1;
    setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &yes, sizeof yes);
    fcntl(fd, F_SETFL, fcntl(fd, F_GETFL) | O_NONBLOCK);
    if (connect(fd, (struct sockaddr *)&to, sizeof to) && errno != EINPROGRESS) { close(fd); return 0; }
    pthread_mutex_lock(&lock);
    unsigned h = add_socket(fd, false, true);
    if (h) socks[h].peer = to;
    pthread_mutex_unlock(&lock);
    return h;
}

void GNS_CloseSocket(unsigned socket) {
    if (socket == 0 || socket >= MAX_SOCKETS) return;
    pthread_mutex_lock(&lock);
    if (socks[socket].open) { close(socks[socket].fd); socks[socket].open = false; }
    pthread_mutex_unlock(&lock);
}

void GNS_SocketSend(unsigned socket, const unsigned char *sendBuffer, int sendAmount) {
    if (socket == 0 || socket >= MAX_SOCKETS) return;
    pthread_mutex_lock(&lock);
    int fd = socks[socket].open && !socks[socket].connecting ? socks[socket].fd : -1;
    pthread_mutex_unlock(&lock);
    for (int sent = 0; fd >= 0 && sent < sendAmount;) {
        ssize_t n = send(fd, sendBuffer + sent, sendAmount - sent, MSG_NOSIGNAL);
        if (n <= 0) break;
        sent += (int)n;
    }
}

/* The remote address of a connection, as "ip:port" (1), or 0 for an unknown one. */
int GNS_GetSocketAddress(unsigned socket, char *addressBuffer, int addressBufferSize) {
    if (socket == 0 || socket >= MAX_SOCKETS) return 0;
    pthread_mutex_lock(&lock);
    bool ok = socks[socket].open;
    if (ok) {
        char ip[INET_ADDRSTRLEN];
        inet_ntop(AF_INET, &socks[socket].peer.sin_addr, ip, sizeof ip);
        snprintf(addressBuffer, addressBufferSize, "%s:%d", ip, ntohs(socks[socket].peer.sin_port));
    }
    pthread_mutex_unlock(&lock);
    return ok ? 1 : 0;
}
