/* Serial-line shim, preloaded into mono (LD_PRELOAD): a pseudo-terminal has no modem lines,
   so the TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC calls that SerialPort makes fail on it and
   its Open throws. Such a call that fails returns 0 instead (TIOCMGET: no line set); every
   other ioctl is passed on as it is.
   Build: gcc -shared -fPIC -o ptyline.so ptyline.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int result;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
