/* A stand-in for a serial line's modem-control lines, loaded with LD_PRELOAD.
   A pseudo-terminal has no DTR or RTS lines and answers their ioctls with ENOTTY, which stops
   Mono's SerialPort from opening it; here those calls answer 0, and every other call is the
   real ioctl's.  Build: gcc -shared -fPIC -o modemlines.so modemlines.c -ldl */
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
	if (result == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET
		|| request == TIOCMBIS || request == TIOCMBIC))
		return 0;
	return result;
}
