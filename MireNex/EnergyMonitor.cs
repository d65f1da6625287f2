namespace MireNex
{
    /// <summary>
    /// Plain copy of one slot of the native sensor table, filled field by field in Query.
    /// </summary>
    public class Sensor
    {
        /// <summary>
        /// False when the slot's native address is -1.
        /// </summary>
        public bool valid;
        public int addr;
        public int model;
        /// <summary>
        /// Set to 0 when the native current reading is flagged invalid.
        /// </summary>
        public double currentAmps;
        public double accumulatedAmps;
    }
    public class History
    {
        public bool valid;
        public int addr;
        public int model;
        public double currentAmps;
        public int tariffRate;
        public System.DateTime dateTime;
    }
    /// <summary>
    /// Each method forwards to a Module1 native call.
    /// </summary>
    public class EnergyMonitor
    {
        public bool Init()
        {
            return Module1.energy_init();
        }
        public void Free()
        {
            Module1.energy_free();
        }
        public bool IsAvailable()
        {
            return Module1.energy_isavailable();
        }
        /// <summary>
        /// Reads what the device has sent, then returns one Sensor for each slot of the native
        /// table; empty before Init and after Free.
        /// </summary>
        public unsafe Sensor[] Query()
        {
            // Takes in pending device data first, so the table read below is current.
            Module1.tseuart_receive();
            if (Module1.energy_sensors == null)
            {
                return new Sensor[0];
            }
            Sensor[] sensors = new Sensor[Module1.ENERGY_SENSORS];
            for (int i = 0; i < sensors.Length; i++)
            {
                // Fields are copied out here, so the returned Sensor objects do not point into
                // native memory.
                Module1.energy_sensor_s* s = &Module1.energy_sensors[i];
                sensors[i] = new Sensor();
                sensors[i].valid = s->addr != -1;
                sensors[i].addr = s->addr;
                sensors[i].model = s->model;
                // A reading whose flag is 0 becomes 0, whatever value the native field holds.
                sensors[i].currentAmps = s->currentvalid != 0 ? s->current : 0;
                sensors[i].accumulatedAmps = s->accumulatedvalid != 0 ? s->accumulated : 0;
            }
            return sensors;
        }
        public void SetCollectHistory(bool enable)
        {
            // Passes the flag straight to the native history-collection switch.
            Module1.energy_collecthistory(enable);
        }
    }
}
