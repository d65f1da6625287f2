/* Stands in for the Windows API (kernel32) off Windows, with only the calls that the serial link
 * makes. A handle is a file descriptor; -1 is INVALID_HANDLE_VALUE. */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <termios.h>
#include <unistd.h>

#define MAXDWORD      0xffffffffu
#define PURGE_TXCLEAR 0x0004
#define PURGE_RXCLEAR 0x0008

typedef struct
{
    uint32_t ReadIntervalTimeout;
    uint32_t ReadTotalTimeoutMultiplier;
    uint32_t ReadTotalTimeoutConstant;
    uint32_t WriteTotalTimeoutMultiplier;
    uint32_t WriteTotalTimeoutConstant;
} COMMTIMEOUTS;

intptr_t CreateFileA(const char *name, uint32_t access, uint32_t share, void *security,
                     uint32_t disposition, uint32_t flags, void *template_file)
{
    return open(name, O_RDWR | O_NOCTTY);
}

/* Reads return at once with what has arrived only in the MAXDWORD case with zero totals. */
int SetCommTimeouts(intptr_t h, const COMMTIMEOUTS *t)
{
    int fl = fcntl(h, F_GETFL);

    if(fl == -1)
        return 0;

    if(t->ReadIntervalTimeout == MAXDWORD && t->ReadTotalTimeoutMultiplier == 0 &&
       t->ReadTotalTimeoutConstant == 0)
        fl |= O_NONBLOCK;
    else
        fl &= ~O_NONBLOCK;

    return fcntl(h, F_SETFL, fl) == 0;
}

/* Nothing pending is 0 bytes moved, not a failure. */
static int transferred(ssize_t n, uint32_t *done)
{
    if(n < 0 && errno != EAGAIN && errno != EWOULDBLOCK)
        return 0;

    *done = n < 0 ? 0 : (uint32_t)n;
    return 1;
}

int ReadFile(intptr_t h, void *buff, uint32_t len, uint32_t *read_count, void *overlapped)
{
    return transferred(read(h, buff, len), read_count);
}

int WriteFile(intptr_t h, const void *buff, uint32_t len, uint32_t *written, void *overlapped)
{
    return transferred(write(h, buff, len), written);
}

int PurgeComm(intptr_t h, uint32_t flags)
{
    int tx = (flags & PURGE_TXCLEAR) != 0;
    int rx = (flags & PURGE_RXCLEAR) != 0;

    if(!tx && !rx)
        return 1;

    return tcflush(h, tx && rx ? TCIOFLUSH : tx ? TCOFLUSH : TCIFLUSH) == 0;
}

int CloseHandle(intptr_t h)
{
    return close(h) == 0;
}
