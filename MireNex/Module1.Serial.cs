/*
 * Wraps Win32 serial-port I/O. serial_open opens a port by name, makes reads return immediately
 * and purges both queues. serial_rx and serial_tx then move bytes through the handle. serial_txt
 * builds a frame from serial_tx calls: STX (0x02), the data, ETX (0x03), then a checksum byte,
 * stopping at the first failed write. A handle equal to INVALID_HANDLE_VALUE stands for a closed
 * port throughout.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

    private const uint PURGE_TXCLEAR = 0x0004;
    private const uint PURGE_RXCLEAR = 0x0008;

    private const uint GENERIC_READ  = 0x80000000;
    private const uint GENERIC_WRITE = 0x40000000;
    private const uint OPEN_EXISTING = 3;
    private const uint MAXDWORD      = 0xffffffff;

    [StructLayout(LayoutKind.Sequential)]
    private struct COMMTIMEOUTS
    {
        public uint ReadIntervalTimeout;
        public uint ReadTotalTimeoutMultiplier;
        public uint ReadTotalTimeoutConstant;
        public uint WriteTotalTimeoutMultiplier;
        public uint WriteTotalTimeoutConstant;
    }

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
    private static extern unsafe void* CreateFileA(string lpFileName, uint dwDesiredAccess, uint dwShareMode, void* lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, void* hTemplateFile);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern unsafe int SetCommTimeouts(void* hFile, COMMTIMEOUTS* lpCommTimeouts);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern unsafe int ReadFile(void* hFile, byte* lpBuffer, uint nNumberOfBytesToRead, uint* lpNumberOfBytesRead, void* lpOverlapped);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern unsafe int WriteFile(void* hFile, byte* lpBuffer, uint nNumberOfBytesToWrite, uint* lpNumberOfBytesWritten, void* lpOverlapped);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern unsafe int CloseHandle(void* hObject);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern unsafe int PurgeComm(void* hFile, uint dwFlags);

    internal static unsafe void serial_close(void** h)
    {
        // Closing resets the caller's handle to INVALID_HANDLE_VALUE, so a second close, or a
        // close of a port that never opened, does nothing.
        if((IntPtr)(*h) != INVALID_HANDLE_VALUE)
        {
            CloseHandle(*h);
            *h = (void*)INVALID_HANDLE_VALUE;
        }
    }

    /// <summary>
    /// Opens the port so that reads return at once with what has arrived; returns
    /// INVALID_HANDLE_VALUE when it does not open.
    /// </summary>
    internal static unsafe void* serial_open(string name)
    {
        // Share mode 0 asks for exclusive access, and OPEN_EXISTING makes the call fail rather
        // than create anything when no such port exists.
        void* h = CreateFileA(name, GENERIC_READ | GENERIC_WRITE, 0, null, OPEN_EXISTING, 0, null);

        if((IntPtr)h != INVALID_HANDLE_VALUE)
        {
            COMMTIMEOUTS timeouts = new COMMTIMEOUTS();

            // With ReadIntervalTimeout at MAXDWORD and both read total timeouts left at zero,
            // ReadFile returns at once with only the bytes already received, possibly none.
            timeouts.ReadIntervalTimeout = MAXDWORD;
            SetCommTimeouts(h, &timeouts);
            serial_purge(h);
        }

        return h;
    }

    /// <summary>
    /// Returns the count of bytes read into buff, 0 when none has arrived or h is not valid.
    /// </summary>
    internal static unsafe int serial_rx(void* h, byte* buff, int len)
    {
        uint read = 0;

        // The short circuit keeps ReadFile from being called on a closed handle; a failed read is
        // reported as 0, the same as no data.
        if((IntPtr)h == INVALID_HANDLE_VALUE || ReadFile(h, buff, (uint)len, &read, null) == 0)
            return 0;

        return (int)read;
    }

    /// <summary>
    /// Writes one byte and returns whether it was written; start purges the port first so a frame
    /// begins clean.
    /// </summary>
    internal static unsafe bool serial_tx(void* h, byte data, bool start, bool reserved)
    {
        uint written = 0;

        if(start)
            serial_purge(h);

        // Success needs both a nonzero WriteFile result and exactly one byte written.
        return WriteFile(h, &data, 1, &written, null) != 0 && written == 1;
    }

    internal static unsafe void serial_purge(void* h)
    {
        PurgeComm(h, PURGE_TXCLEAR | PURGE_RXCLEAR);
    }

    internal static unsafe bool serial_txt(void* h, sbyte * buff, int len)
    {
        bool result = (IntPtr)h != INVALID_HANDLE_VALUE;

        if (result)
        {
            // The XOR of the data is XORed with 0x03, so the checksum also covers ETX but not STX.
            // For data {0x41, 0x42}: 0x41^0x42 = 0x03, then ^0x03 = 0x00.
            byte cks = (byte)(txbcrc8(buff, len) ^ 0x03);
            // Passing start as true purges the port before STX, so leftover bytes are dropped.
            result = serial_tx(h, 0x02, true, false);

            // The loop ends after the first failed write, leaving result false for the steps that
            // follow.
            while(len-- != 0 && result)
            {
                result = serial_tx(h, (byte)*buff, false, false);
                buff++;
            }

            if(result)
            {
                result = serial_tx(h, 0x03, false, false);

                if(result)
                {
                    result = serial_tx(h, cks, false, false);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// XORs all len bytes together. The first byte is read before len is checked, so len must be at
    /// least 1. For {0x10, 0x21, 0x05}: 0x10^0x21 = 0x31, then ^0x05 = 0x34.
    /// </summary>
    internal static unsafe byte txbcrc8(sbyte* buff, int len)
    {
        byte ret = (byte)*buff;

        buff++;
        len--;

        while(len-- != 0)
        {
            ret ^= (byte)*buff;
            buff++;
        }

        return ret;
    }
}
