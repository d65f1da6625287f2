internal partial class Module1
{
    internal static void energy_collecthistory(bool enable)
    {
        collectHistory = enable;
    }

    internal static bool energy_isavailable()
    {
        return tse_isavailable() || tseuart_isavailable(0);
    }

    internal static unsafe void energy_clearsensor(energy_sensor_s* s)
    {
        byte* raw = (byte*)s;

        *(int*)raw = -1;

        // Clears two bytes in each of 20 entries spaced 40 bytes apart, starting at offsets 8 and
        // 808.
        for(int i = 0; i < 20; i++)
        {
            raw[808 + i * 40] = 0;
            raw[8 + i * 40] = 0;
        }

        raw[1688] = 0;
        raw[1648] = 0;
    }
}
