using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// One record that the monitor sends: kind 0 is a live reading, 1 a history record; current
    /// is in hundredths of an amp, little-endian; checksum is the sum of the ten bytes before it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal unsafe struct tseuart_rx_s
    {
        public byte kind;
        public byte addr;
        public byte model;
        public ushort current;
        public fixed byte reserved[5];
        public byte checksum;
    }

    // Handle of UART port 0, invalid while the port is closed.
    internal static unsafe void* tseuart_port0 = (void*)-1;

    // Bytes received and not yet taken off as records.
    private static byte[] tseuart_rxbuff = new byte[256];
    private static int tseuart_rxlen;

    internal static unsafe bool tseuart_isavailable(int port)
    {
        return port == 0 && (IntPtr)tseuart_port0 != INVALID_HANDLE_VALUE;
    }

    /* -------------------------------------------------------------------------- */
    internal static unsafe byte tseuart_rx_checksum(tseuart_rx_s * rx)
    {
        byte checksum;
        byte * data;
        int loop;

        checksum = 0;
        data     = (byte*)rx;

        // Sums exactly the first 10 bytes of the record, wrapping modulo 256.
        for(loop = 10; loop != 0; loop--)
        {
            checksum += *data;
            data++;
        }

        return checksum;
    }

    /// <summary>
    /// Reads what port 0 has and applies each record whose checksum holds. A bad record drops one
    /// byte so the next one lines up; a partial record waits for the next call.
    /// </summary>
    internal static unsafe void tseuart_receive()
    {
        int len;
        int pos;

        fixed(byte* buff = tseuart_rxbuff)
        {
            do
            {
                len = serial_rx(tseuart_port0, buff + tseuart_rxlen, tseuart_rxbuff.Length - tseuart_rxlen);
                tseuart_rxlen += len;

                pos = 0;

                while(tseuart_rxlen - pos >= sizeof(tseuart_rx_s))
                {
                    tseuart_rx_s* rx = (tseuart_rx_s*)(buff + pos);

                    if(tseuart_rx_checksum(rx) == rx->checksum)
                    {
                        energy_record(rx);
                        pos += sizeof(tseuart_rx_s);
                    }
                    else
                        pos++;
                }

                tseuart_rxlen -= pos;
                Buffer.MemoryCopy(buff + pos, buff, tseuart_rxbuff.Length, tseuart_rxlen);
            }
            while(len != 0);
        }
    }
}
