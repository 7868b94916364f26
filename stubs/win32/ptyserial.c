/*
 * ptyserial.c - a plain stand-in of a serial port's modem lines for running
 * the scripts under Mono on Linux, where the serial device is a
 * pseudo-terminal (socat). Loaded with LD_PRELOAD into the mono process, like
 * winpath.c.
 *
 * Why: Mono 6.8's SerialPort.Open always sets the RTS line (and DTR when
 * DtrEnable), reading the lines first with ioctl(TIOCMGET). A pty has no
 * modem lines, so the kernel answers ENOTTY and Open throws
 * "IOException: Inappropriate ioctl for device". Here the modem-line
 * requests (TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC) that fail that way on a
 * terminal succeed instead, reporting no lines set; every other call is
 * passed through untouched.
 *
 * Also: Mono's serial read waits with poll() and, when a signal interrupts it
 * (EINTR), waits again for the whole ReadTimeout. The runtime's own signals
 * (a garbage collection stops every thread with one) come more often than a
 * 2 s timeout in a busy program, so the read would never time out. On a
 * terminal, poll() here goes on waiting for what is left of the timeout.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <poll.h>
#include <stdarg.h>
#include <time.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

static int is_modem_request(unsigned long req)
{
    return req == TIOCMGET || req == TIOCMSET || req == TIOCMBIS || req == TIOCMBIC;
}

EXPORT int ioctl(int fd, unsigned long req, ...)
{
    static int (*next_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, req);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (next_ioctl == NULL)
        next_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int r = next_ioctl(fd, req, arg);
    if (r == -1 && is_modem_request(req) && (errno == ENOTTY || errno == EINVAL)) {
        int saved = errno;
        if (isatty(fd)) {
            if (req == TIOCMGET && arg != NULL)
                *(int *)arg = 0;
            errno = saved;
            return 0;
        }
        errno = saved;
    }
    return r;
}

EXPORT int poll(struct pollfd *fds, nfds_t nfds, int timeout)
{
    static int (*next_poll)(struct pollfd *, nfds_t, int);
    if (next_poll == NULL)
        next_poll = (int (*)(struct pollfd *, nfds_t, int))dlsym(RTLD_NEXT, "poll");
    if (nfds != 1 || timeout <= 0 || !isatty(fds[0].fd))
        return next_poll(fds, nfds, timeout);

    struct timespec start, now;
    clock_gettime(CLOCK_MONOTONIC, &start);
    int left = timeout;
    for (;;) {
        int r = next_poll(fds, nfds, left);
        if (r != -1 || errno != EINTR)
            return r;
        clock_gettime(CLOCK_MONOTONIC, &now);
        left = timeout - (int)((now.tv_sec - start.tv_sec) * 1000 + (now.tv_nsec - start.tv_nsec) / 1000000);
        if (left <= 0) {
            fds[0].revents = 0;
            return 0;
        }
    }
}
