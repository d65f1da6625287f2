using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

    private const uint PURGE_TXCLEAR = 0x0004;
    private const uint PURGE_RXCLEAR = 0x0008;

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern unsafe int CloseHandle(void* hObject);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern unsafe int PurgeComm(void* hFile, uint dwFlags);

    /// <summary>
    /// Closes the handle only when it is valid, then stores INVALID_HANDLE_VALUE so a second call
    /// does nothing.
    /// </summary>
    internal static unsafe void serial_close(void** h)
    {
        if((IntPtr)(*h) != INVALID_HANDLE_VALUE)
        {
            CloseHandle(*h);
            *h = (void*)INVALID_HANDLE_VALUE;
        }
    }

    internal static unsafe void serial_purge(void* h)
    {
        // Discards pending output and input in the driver buffers; nothing queued is sent.
        PurgeComm(h, PURGE_TXCLEAR | PURGE_RXCLEAR);
    }

    /// <summary>
    /// Sends a frame: 0x02, the payload bytes, 0x03, then the checksum byte. Stops at the first
    /// failed byte and returns false.
    /// </summary>
    internal static unsafe bool serial_txt(void* h, sbyte * buff, int len)
    {
        bool result = (IntPtr)h != INVALID_HANDLE_VALUE;

        if (result)
        {
            // The checksum is the XOR of the payload with 0x03 folded in, so the end marker is
            // covered too.
            byte cks = (byte)(txbcrc8(buff, len) ^ 0x03);
            result = serial_tx(h, 0x02, true, false);

            while(len-- != 0 && result)
            {
                byte b = (byte)(*buff);
                result = serial_tx(h, b, false, false);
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

    internal static unsafe byte txbcrc8(sbyte* buff, int len)
    {
        // Reads the first byte before checking len, so len must be at least 1; with len 0 the loop
        // counter goes negative and never stops.
        byte ret = (byte)(*buff);

        buff++;
        len--;

        while(len-- != 0)
        {
            ret ^= (byte)(*(buff));
            buff++;
        }

        return ret;
    }
}
