/*
 * Stand-in serial line for the stand-in scale (stubs/scale.py): an LD_PRELOAD library, not part
 * of VALTARA. A pseudo-terminal refuses the modem-control ioctls that Mono's SerialPort sends for
 * DtrEnable/RtsEnable; on such a refusal this answers them as a line with DSR, CTS and CD up.
 * Build: gcc -shared -fPIC -o stubs/serial_shim.so stubs/serial_shim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
        return 0;
    }
    return result;
}
