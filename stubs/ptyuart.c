/* Stand-in for a serial port's UART driver: loaded with LD_PRELOAD, it answers the modem-line
 * and serial-info requests that a pseudo-terminal refuses (ENOTTY) as a UART would, with DTR
 * and RTS up and zeroed info, so that Mono's SerialPort opens a pseudo-terminal unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <linux/serial.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real)(int, unsigned long, void *);
	va_list args;
	void *arg;
	int result;

	va_start(args, request);
	arg = va_arg(args, void *);
	va_end(args);
	if (!real)
		real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	result = real(fd, request, arg);
	if (result == -1 && errno == ENOTTY) {
		if (request == TIOCMGET)
			*(int *)arg = TIOCM_DTR | TIOCM_RTS;
		else if (request == TIOCGSERIAL)
			memset(arg, 0, sizeof(struct serial_struct));
		else if (request != TIOCMSET && request != TIOCSSERIAL)
			return result;
		return 0;
	}
	return result;
}
