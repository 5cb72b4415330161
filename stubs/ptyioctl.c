/*
 * Stand-in for a serial line's modem-control lines (RTS, DTR and the rest) on a pseudo-terminal.
 * Mono's SerialPort sets RTS and DTR with ioctls that a pseudo-terminal refuses ("Inappropriate
 * ioctl for device"); loaded with LD_PRELOAD, this library answers those ioctls on such a line,
 * keeping the lines' state per descriptor, so the real SerialPort opens a socat pseudo-terminal.
 *
 *   gcc -shared -fPIC -o stubs/ptyioctl.so stubs/ptyioctl.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int modem_lines[1024];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    va_start(args, request);
    void *argument = va_arg(args, void *);
    va_end(args);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    int result = real_ioctl(fd, request, argument);
    if (result != -1 || errno != ENOTTY || fd < 0 || fd >= 1024)
        return result;

    switch (request)
    {
    case TIOCMGET:
        *(int *)argument = modem_lines[fd];
        return 0;
    case TIOCMSET:
        modem_lines[fd] = *(int *)argument;
        return 0;
    case TIOCMBIS:
        modem_lines[fd] |= *(int *)argument;
        return 0;
    case TIOCMBIC:
        modem_lines[fd] &= ~*(int *)argument;
        return 0;
    default:
        return result;
    }
}
