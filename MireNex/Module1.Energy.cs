using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// The driver's record of one sensor; addr is -1 while the slot is free. The 40-byte entries
    /// from offset 8 are reserved. A value counts only while its flag is set.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 1728)]
    internal struct energy_sensor_s
    {
        [FieldOffset(0)]    public int    addr;
        [FieldOffset(4)]    public int    model;
        [FieldOffset(1648)] public byte   currentvalid;
        [FieldOffset(1656)] public double current;
        [FieldOffset(1688)] public byte   accumulatedvalid;
        [FieldOffset(1696)] public double accumulated;
    }

    internal const int ENERGY_SENSORS = 8;

    // The table of ENERGY_SENSORS sensors, null while the driver is not started.
    internal static unsafe energy_sensor_s* energy_sensors;

    internal static bool collectHistory;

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

        s->addr = -1;

        // Clears two bytes in each of 20 entries spaced 40 bytes apart, starting at offsets 8 and
        // 808.
        for(int i = 0; i < 20; i++)
        {
            raw[808 + i * 40] = 0;
            raw[8 + i * 40] = 0;
        }

        s->accumulatedvalid = 0;
        s->currentvalid = 0;
    }

    /// <summary>
    /// Releases what an earlier call took, clears a new table and opens port 0 on the name that
    /// ENERGY_PORT gives, COM1 when it is unset. Returns whether the port opened.
    /// </summary>
    internal static unsafe bool energy_init()
    {
        energy_free();

        energy_sensors = (energy_sensor_s*)Marshal.AllocHGlobal(ENERGY_SENSORS * sizeof(energy_sensor_s));

        for(int i = 0; i < ENERGY_SENSORS; i++)
            energy_clearsensor(&energy_sensors[i]);

        tseuart_port0 = serial_open(Environment.GetEnvironmentVariable("ENERGY_PORT") ?? "COM1");

        return tseuart_isavailable(0);
    }

    internal static unsafe void energy_free()
    {
        fixed(void** h = &tseuart_port0)
        {
            serial_close(h);
        }

        tseuart_rxlen = 0;

        if(energy_sensors != null)
        {
            Marshal.FreeHGlobal((IntPtr)energy_sensors);
            energy_sensors = null;
        }
    }

    /// <summary>
    /// Applies one record to the slot holding its addr, else to the first free slot; a new addr
    /// with no free slot, and a history record while history is not collected, are dropped.
    /// </summary>
    internal static unsafe void energy_record(tseuart_rx_s* rx)
    {
        energy_sensor_s* s = null;
        double amps = rx->current / 100.0;

        if(rx->kind == 1 && !collectHistory)
            return;

        for(int i = 0; i < ENERGY_SENSORS && s == null; i++)
        {
            if(energy_sensors[i].addr == rx->addr)
                s = &energy_sensors[i];
        }

        for(int i = 0; i < ENERGY_SENSORS && s == null; i++)
        {
            if(energy_sensors[i].addr == -1)
                s = &energy_sensors[i];
        }

        if(s == null)
            return;

        s->addr  = rx->addr;
        s->model = rx->model;

        if(rx->kind == 0)
        {
            s->current      = amps;
            s->currentvalid = 1;
        }

        if(s->accumulatedvalid == 0)
        {
            s->accumulated      = 0;
            s->accumulatedvalid = 1;
        }

        s->accumulated += amps;
    }
}
