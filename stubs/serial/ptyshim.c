/* Stand-in for the modem-control lines of a real serial port (RS-232 DTR/RTS/CTS/DSR/CD).
 * Mono's SerialPort (libMonoPosixHelper) reads and sets them with ioctl TIOCMGET/TIOCMSET/TIOCMBIS/
 * TIOCMBIC, which a pty refuses with ENOTTY ("Inappropriate ioctl for device").
 * Loaded with LD_PRELOAD, this answers those four ioctls on a terminal that refuses them, keeping a
 * fake line state per file descriptor (the other end shows CTS, DSR and CD up). Every other call
 * goes to the real ioctl. Build: stubs/serial/build.sh */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

#define MAXFD 4096
static int lines[MAXFD];
static unsigned char known[MAXFD];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int saved = errno;
    int r = real_ioctl(fd, request, arg);
    if (r == 0 || errno != ENOTTY || fd < 0 || fd >= MAXFD || !isatty(fd))
        return r;
    if (request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC)
        return r;
    if (!known[fd]) { lines[fd] = TIOCM_CTS | TIOCM_DSR | TIOCM_CD; known[fd] = 1; }
    int *bits = (int *)arg;
    if (request == TIOCMGET) *bits = lines[fd];
    else if (request == TIOCMSET) lines[fd] = *bits;
    else if (request == TIOCMBIS) lines[fd] |= *bits;
    else lines[fd] &= ~*bits;
    errno = saved;
    return 0;
}
