/*
 * Tests the energy-monitor driver through both Bridge and EnergyMonitor. Each test points
 * ENERGY_PORT at its own temp file, appends encoded records to that file, then calls init or Init
 * and checks what available and query report. The monitor is shared static state, so Dispose frees
 * it and deletes the file before the next test starts.
 */
using System;
using System.IO;
using System.Linq;
using MireNex;
using owl;
using Xunit;

// The driver's state is static, so every test lives in this one class and none runs in parallel.
public class DriverTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test gets a fresh, empty port
    /// file.
    /// </summary>
    private readonly string port = Path.GetTempFileName();

    public DriverTests()
    {
        // This is set before any init, because the driver takes the port path from ENERGY_PORT.
        Environment.SetEnvironmentVariable("ENERGY_PORT", port);
    }

    public void Dispose()
    {
        // Freeing the monitor lets the next test's init open its own port.
        new EnergyMonitor().Free();
        File.Delete(port);
    }

    // A record as the monitor sends it: kind, addr, model, centiamps (little-endian), five
    // reserved bytes and the sum of the ten before it.
    private static byte[] Record(int kind, int addr, int model, int centiamps)
    {
        byte[] r = { (byte)kind, (byte)addr, (byte)model, (byte)centiamps, (byte)(centiamps >> 8), 0, 0, 0, 0, 0, 0 };
        // The cast keeps the sum modulo 256. For Record(0, 1, 3, 250) the sum is 0+1+3+250+0 =
        // 254.
        r[10] = (byte)r.Take(10).Sum(b => b);
        return r;
    }

    private void Send(params byte[][] records)
    {
        // Append mode keeps bytes that were already sent, so a later Send can finish a record that
        // an earlier Send began.
        using (FileStream f = new FileStream(port, FileMode.Append))
        {
            foreach (byte[] r in records)
            {
                f.Write(r, 0, r.Length);
            }
        }
    }

    [Fact]
    public void Init_available_and_query_report_the_sensors_on_the_port()
    {
        Send(Record(0, 1, 3, 250), Record(0, 2, 3, 75));

        Assert.Equal(1, Bridge.init(""));
        Bridge bridge = new Bridge();
        Assert.Equal(1, bridge.available());
        // The reply is the sensor count, then the address and amps of each sensor. 250 centiamps
        // reads as 2.5 and 75 as 0.75.
        Assert.Equal("2,1,2.5,2,0.75", bridge.query());
    }

    [Fact]
    public void Init2_returns_five()
    {
        Assert.Equal(5, Bridge.init2(""));
    }

    [Fact]
    public void A_port_that_does_not_open_fails_init_and_available()
    {
        Environment.SetEnvironmentVariable("ENERGY_PORT", port + ".missing");

        Assert.Equal(0, Bridge.init(""));
        Assert.Equal(0, new Bridge().available());
        Assert.Equal("0", new Bridge().query());
    }

    [Fact]
    public void A_damaged_record_is_skipped_and_a_partial_one_waits()
    {
        // Cutting off the checksum byte leaves ten bytes, and the test expects that record to be
        // dropped.
        byte[] damaged = Record(0, 1, 3, 250).Take(10).ToArray();
        byte[] partial = Record(0, 2, 3, 75);
        Send(damaged, Record(0, 3, 3, 100), partial.Take(5).ToArray());

        Assert.Equal(1, Bridge.init(""));
        Assert.Equal("1,3,1", new Bridge().query());
        // These six bytes join the five already sent, which completes the record for address 2.
        Send(partial.Skip(5).ToArray());
        Assert.Equal("2,3,1,2,0.75", new Bridge().query());
    }

    [Fact]
    public void History_counts_only_while_collected()
    {
        EnergyMonitor monitor = new EnergyMonitor();
        monitor.SetCollectHistory(false);
        // The kind-1 records arrive while history is off, so neither their 0.5 nor their 0.3 amps
        // count, and address 2 never becomes a sensor.
        Send(Record(0, 1, 3, 100), Record(1, 1, 3, 50), Record(1, 2, 3, 30));
        Assert.True(monitor.Init());

        Sensor[] sensors = monitor.Query().Where(s => s.valid).ToArray();
        Assert.Single(sensors);
        Assert.Equal(1.0, sensors[0].accumulatedAmps);

        monitor.SetCollectHistory(true);
        Send(Record(1, 1, 3, 50));
        Sensor sensor = monitor.Query().Single(s => s.valid);
        monitor.SetCollectHistory(false);
        Assert.Equal(1.0, sensor.currentAmps);
        // With history on, 1.0 + 0.5 gives 1.5, while the current reading stays at 1.0.
        Assert.Equal(1.5, sensor.accumulatedAmps);
    }

    [Fact]
    public void A_new_sensor_with_no_free_slot_is_dropped()
    {
        Send(Enumerable.Range(1, 9).Select(addr => Record(0, addr, 3, 100)).ToArray());
        EnergyMonitor monitor = new EnergyMonitor();
        Assert.True(monitor.Init());

        // Nine addresses are sent, but only addresses 1 to 8 get a slot.
        Assert.Equal(Enumerable.Range(1, 8), monitor.Query().Where(s => s.valid).Select(s => s.addr));
    }

    [Fact]
    public void Free_releases_the_monitor_and_init_takes_it_again()
    {
        Send(Record(0, 1, 3, 250));
        Assert.Equal(1, Bridge.init(""));
        Bridge.myOwl.Free();

        Assert.Equal(0, new Bridge().available());
        Assert.Empty(Bridge.myOwl.Query());
        Assert.Equal("0", new Bridge().query());
        Assert.Equal(1, Bridge.init(""));
        Assert.Equal(1, new Bridge().available());
    }
}
