/* Stand-in for a serial port's modem-control lines on a pseudo-terminal (the library's end of a socat pty pair).
 * Loaded with LD_PRELOAD, it answers TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC, which a pty refuses (ENOTTY) and Mono's
 * SerialPort.Open() issues, as a serial port's lines would: DTR and RTS keep what was set (both raised when the line is
 * first used, as Linux raises them on open); CD, DSR and CTS are raised, a peer at the other end of the line.
 * Every other ioctl, and these on anything but a pty, go to the C library as they are.
 * Build: gcc -shared -fPIC -o serial-line.so serial-line.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

#define LINES_MAX 1024
#define PEER_LINES (TIOCM_CAR | TIOCM_DSR | TIOCM_CTS)

/* Output lines (DTR, RTS) per descriptor, with the pty they belong to so a reused descriptor starts afresh. */
static struct { dev_t pty; int out; } lines[LINES_MAX];

static int is_pty(int fd, dev_t *rdev)
{
    struct stat st;
    if (fstat(fd, &st) != 0 || !S_ISCHR(st.st_mode)) return 0;
    *rdev = st.st_rdev;
    return major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143; /* Unix98 pty slaves */
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl) real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    dev_t rdev;
    if ((request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC)
        || fd < 0 || fd >= LINES_MAX || !is_pty(fd, &rdev))
        return real_ioctl(fd, request, arg);

    int *bits = arg;
    if (lines[fd].pty != rdev) {
        lines[fd].pty = rdev;
        lines[fd].out = TIOCM_DTR | TIOCM_RTS;
    }
    switch (request) {
    case TIOCMGET: *bits = lines[fd].out | PEER_LINES; break;
    case TIOCMSET: lines[fd].out = *bits & (TIOCM_DTR | TIOCM_RTS); break;
    case TIOCMBIS: lines[fd].out |= *bits & (TIOCM_DTR | TIOCM_RTS); break;
    case TIOCMBIC: lines[fd].out &= ~*bits; break;
    }
    return 0;
}
