/* Stand-in for a real UART's modem lines: an LD_PRELOAD shim that lets the modem-line ioctls
   (TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC) succeed on a pseudo-terminal, where Linux refuses them
   and Mono's SerialPort.Open would fail. It also hides the machine's own terminals (/dev/ttyS*,
   /dev/tty<n>: here ttyS0 is the machine's console) from directory listings, so that
   SerialPort.GetPortNames gives only the virtual ports and a port search never opens the
   console. A port opened by its Windows name \\.\COM<n> opens /dev/ttyUSB_COM<n>. A virtual
   port opens once at a time, as a COM port does on Windows: a second open fails with EBUSY
   until the first is closed; bytes written to it are on the wire at once, as on a UART at these
   speeds, so discarding its output buffer drops nothing. Every other call goes to the C library
   unchanged. */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <dlfcn.h>
#include <fcntl.h>
#include <stdio.h>
#include <string.h>
#include <stdarg.h>
#include <errno.h>
#include <pthread.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <unistd.h>
#include <termios.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result != 0 && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
        return 0;
    }
    return result;
}

int readdir_r(DIR *dir, struct dirent *entry, struct dirent **result)
{
    static int (*real_readdir_r)(DIR *, struct dirent *, struct dirent **);
    if (!real_readdir_r)
        real_readdir_r = (int (*)(DIR *, struct dirent *, struct dirent **))dlsym(RTLD_NEXT, "readdir_r");
    int r;
    while ((r = real_readdir_r(dir, entry, result)) == 0 && *result && strncmp((*result)->d_name, "tty", 3) == 0
           && ((*result)->d_name[3] == 'S' || isdigit((unsigned char)(*result)->d_name[3])))
        ;
    return r;
}

/* The virtual ports this process holds open, by descriptor (0: none). */
static dev_t held[1024];
static pthread_mutex_t held_lock = PTHREAD_MUTEX_INITIALIZER;

static int hold(int fd)
{
    struct stat st;
    fstat(fd, &st);
    pthread_mutex_lock(&held_lock);
    for (int i = 0; i < 1024; i++)
        if (held[i] == st.st_rdev) {
            pthread_mutex_unlock(&held_lock);
            ((int (*)(int))dlsym(RTLD_NEXT, "close"))(fd);
            errno = EBUSY;
            return -1;
        }
    held[fd] = st.st_rdev;
    pthread_mutex_unlock(&held_lock);
    return fd;
}

int close(int fd)
{
    if (fd >= 0 && fd < 1024) {
        pthread_mutex_lock(&held_lock);
        held[fd] = 0;
        pthread_mutex_unlock(&held_lock);
    }
    return ((int (*)(int))dlsym(RTLD_NEXT, "close"))(fd);
}

int tcflush(int fd, int queue)
{
    int (*real_tcflush)(int, int) = (int (*)(int, int))dlsym(RTLD_NEXT, "tcflush");
    if (fd >= 0 && fd < 1024 && held[fd] && queue != TCIFLUSH)
        return queue == TCOFLUSH ? 0 : real_tcflush(fd, TCIFLUSH);
    return real_tcflush(fd, queue);
}

/* Windows' device namespace: the MotionVR code opens its port as \\.\COM<n>, the virtual port
   /dev/ttyUSB_COM<n>. */
static int open_device(const char *name, const char *path, int flags, va_list ap)
{
    int (*real_open)(const char *, int, ...) = (int (*)(const char *, int, ...))dlsym(RTLD_NEXT, name);
    mode_t mode = flags & (O_CREAT | O_TMPFILE) ? va_arg(ap, mode_t) : 0;
    char device[64];
    if (path && strncmp(path, "\\\\.\\", 4) == 0) {
        snprintf(device, sizeof device, "/dev/ttyUSB_%s", path + 4);
        path = device;
    }
    int fd = real_open(path, flags, mode);
    return fd >= 0 && fd < 1024 && path && strncmp(path, "/dev/ttyUSB_COM", 15) == 0 ? hold(fd) : fd;
}

int open(const char *path, int flags, ...) { va_list ap; va_start(ap, flags); int r = open_device("open", path, flags, ap); va_end(ap); return r; }
int open64(const char *path, int flags, ...) { va_list ap; va_start(ap, flags); int r = open_device("open64", path, flags, ap); va_end(ap); return r; }
