/*
 * Stand-in for the modem lines of the scale's serial cable, loaded with LD_PRELOAD. A
 * pseudo-terminal stands in for the cable, but it refuses the ioctls TIOCMGET and TIOCMSET that
 * Mono's SerialPort.Open uses to set DTR and RTS. For a terminal that refuses them, this answers
 * as a cable would: TIOCMSET succeeds and TIOCMGET gives no lines set. Every other call goes
 * through untouched.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET) && isatty(fd)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
