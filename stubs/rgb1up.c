/* Stand-in for the RGB1UP lighting controller (a device): rgb1up PORT [MODEL] links a
 * pseudo-terminal as COM<PORT> in the working folder, prints that name, and answers the
 * controller's six-byte requests from a 64 KiB memory whose model code at 0x009A is MODEL
 * (default 0x08). A read is answered by START and the bytes asked for, a write by storing the
 * byte and answering START; a request with a wrong checksum gets no answer. The controller
 * frames its bytes with one stop bit: a port set to two takes its back-to-back reply as
 * framing errors, so while the port is set so, its replies are lost. */
#define _GNU_SOURCE
#include <fcntl.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <termios.h>
#include <unistd.h>

#define START 0xAA
#define WR_REQ 0x01
#define RD_REQ 0x04

static unsigned char memory[65536];
static char name[32];

/* Removes the link on the way out, so that no later pseudo-terminal is reached through it. */
static void quit(int number)
{
	unlink(name);
	_exit(0);
}

int main(int argc, char **argv)
{
	unsigned char req[6];
	struct termios raw, line;
	int n = 0, master = posix_openpt(O_RDWR | O_NOCTTY), slave;

	if (argc < 2 || master < 0 || grantpt(master) || unlockpt(master))
		return 1;
	/* Keeping a slave open stops the terminal hanging up between the program's calls. */
	slave = open(ptsname(master), O_RDWR | O_NOCTTY);
	tcgetattr(slave, &raw);
	cfmakeraw(&raw);
	tcsetattr(slave, TCSANOW, &raw);
	snprintf(name, sizeof name, "COM%s", argv[1]);
	unlink(name);
	if (symlink(ptsname(master), name))
		return 1;
	memory[0x009A] = argc > 2 ? strtol(argv[2], NULL, 0) : 0x08;
	signal(SIGINT, quit);
	signal(SIGTERM, quit);
	signal(SIGHUP, quit);
	printf("%s\n", name);
	fflush(stdout);

	while (read(master, &req[n], 1) == 1) {
		if (n == 0 && req[0] != START)
			continue;
		if (++n < 6)
			continue;
		n = 0;
		if (((req[2] + req[3] + req[4]) & 0xFF) != req[5])
			continue;
		unsigned addr = req[2] << 8 | req[3];
		unsigned char reply[257] = { START };
		int size = 0;
		if (req[1] == RD_REQ) {
			for (int i = 0; i < req[4]; i++)
				reply[1 + i] = memory[(addr + i) & 0xFFFF];
			size = 1 + req[4];
		} else if (req[1] == WR_REQ) {
			memory[addr] = req[4];
			size = 1;
		}
		tcgetattr(slave, &line);
		if (size && !(line.c_cflag & CSTOPB))
			write(master, reply, size);
	}
	return 0;
}
