/*
 * Stand-in for the modem lines and line settings of real serial hardware, for a pseudo
 * terminal (pty), such as the pair socat makes for the simulated drive.
 * - Mono's SerialPort.Open() always sets the DTR/RTS modem lines; a pty has none, so its
 *   TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC ioctls fail (ENOTTY) and Open() throws "Inappropriate
 *   ioctl for device". Here those four ioctls succeed on a pty, with the line state kept per
 *   descriptor.
 * - A pty has no parity bit: the kernel drops PARENB, and the C library's tcsetattr then
 *   reports EINVAL, so a port with parity even or odd cannot be opened. Here tcsetattr on a pty
 *   succeeds once the kernel has taken the settings it supports.
 * Loaded with LD_PRELOAD into the mono process. Everything else, and every call on a device that
 * is not a pty (real serial hardware), goes to the C library unchanged.
 *
 * Build: gcc -shared -fPIC -O2 -o ptyshim.so ptyshim.c -ldl
 * Use:   LD_PRELOAD=/path/to/ptyshim.so mono program.exe
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <termios.h>

#define MAX_FD 1024

static int modem_lines[MAX_FD];

/* Unix98 pty slaves (/dev/pts/N) have the character-device majors 136 to 143. */
static int is_pty(int fd)
{
	struct stat st;
	return fd >= 0 && fd < MAX_FD && fstat(fd, &st) == 0 && S_ISCHR(st.st_mode)
		&& major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list args;
	void *arg;
	int result, saved_errno, *bits;

	va_start(args, request);
	arg = va_arg(args, void *);
	va_end(args);

	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

	result = real_ioctl(fd, request, arg);
	saved_errno = errno;
	if (result == 0 || saved_errno != ENOTTY || !is_pty(fd))
	{
		errno = saved_errno;
		return result;
	}

	bits = (int *)arg;
	switch (request)
	{
	case TIOCMGET:
		*bits = modem_lines[fd] | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
		return 0;
	case TIOCMSET:
		modem_lines[fd] = *bits;
		return 0;
	case TIOCMBIS:
		modem_lines[fd] |= *bits;
		return 0;
	case TIOCMBIC:
		modem_lines[fd] &= ~*bits;
		return 0;
	default:
		errno = saved_errno;
		return result;
	}
}

int tcsetattr(int fd, int optional_actions, const struct termios *termios_p)
{
	static int (*real_tcsetattr)(int, int, const struct termios *);
	int result, saved_errno;

	if (!real_tcsetattr)
		real_tcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");

	result = real_tcsetattr(fd, optional_actions, termios_p);
	saved_errno = errno;
	if (result == 0 || saved_errno != EINVAL || !is_pty(fd)
		|| (optional_actions != TCSANOW && optional_actions != TCSADRAIN && optional_actions != TCSAFLUSH))
	{
		errno = saved_errno;
		return result;
	}
	return 0;
}
