internal partial class Module1
{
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
}
