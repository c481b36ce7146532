/* Stand-in for rs232.dll, the native serial-port library that Rs232_Dll calls, over POSIX
 * termios: only the functions that Interf_Serial uses. Built as librs232.so, where Mono looks
 * for DllImport("rs232.dll"). Returns are non-zero on success, ReadPort's the bytes read. */
#include <fcntl.h>
#include <poll.h>
#include <stdint.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

int OpenPortByName(uint32_t *handle, const char *portName)
{
	int fd = open(portName, O_RDWR | O_NOCTTY);

	if (fd < 0)
		return 0;
	*handle = fd;
	return 1;
}

int ConfigPort(uint32_t handle, int baudRate, int dataBits, int stopBits, char parity, int timeOut)
{
	struct termios line;

	if (tcgetattr(handle, &line))
		return 0;
	cfmakeraw(&line);
	line.c_cflag &= ~(CSIZE | CSTOPB | PARENB | PARODD);
	line.c_cflag |= CLOCAL | CREAD | (dataBits == 7 ? CS7 : dataBits == 6 ? CS6 : dataBits == 5 ? CS5 : CS8);
	if (stopBits == 2)
		line.c_cflag |= CSTOPB;
	if (parity == 'E' || parity == 'O')
		line.c_cflag |= PARENB | (parity == 'O' ? PARODD : 0);
	return tcsetattr(handle, TCSANOW, &line) == 0;
}

int WritePort(uint32_t handle, const unsigned char *data, int size)
{
	return write(handle, data, size) == size;
}

int ReadPort(uint32_t handle, unsigned char *data, int size, int timeOut)
{
	struct timespec now, end;
	struct pollfd pfd = { (int)handle, POLLIN, 0 };
	int count = 0, n, left;

	clock_gettime(CLOCK_MONOTONIC, &end);
	end.tv_sec += timeOut / 1000;
	end.tv_nsec += timeOut % 1000 * 1000000L;
	while (count < size) {
		clock_gettime(CLOCK_MONOTONIC, &now);
		left = (end.tv_sec - now.tv_sec) * 1000 + (end.tv_nsec - now.tv_nsec) / 1000000;
		if (left <= 0 || poll(&pfd, 1, left) <= 0 || (n = read(handle, data + count, size - count)) <= 0)
			break;
		count += n;
	}
	return count;
}

int FlushPort(uint32_t handle)
{
	return tcdrain(handle) == 0;
}

int PurgePort(uint32_t handle)
{
	return tcflush(handle, TCIOFLUSH) == 0;
}

int ClosePort(uint32_t *handle)
{
	int result = close(*handle) == 0;

	*handle = 0;
	return result;
}
