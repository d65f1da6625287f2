namespace MireNex
{
    public class Sensor
    {
        public Sensor()
        {
        }
        public bool valid;
        public int addr;
        public int model;
        public double currentAmps;
        public double accumulatedAmps;
    }
    public class History
    {
        public History()
        {
        }
        public bool valid;
        public int addr;
        public int model;
        public double currentAmps;
        public int tariffRate;
        public global::System.DateTime dateTime;
    }
    public class EnergyMonitor
    {
        public EnergyMonitor()
        {
        }
        /// <summary>
        /// Returns the native driver's result unchanged; false signals the device link did not
        /// start.
        /// </summary>
        public bool Init()
        {
            return Module1.energy_init();
        }
        /// <summary>
        /// Releases the native driver state taken by Init.
        /// </summary>
        public void Free()
        {
            Module1.energy_free();
        }
        /// <summary>
        /// Queries the native driver each call; the result is not cached here.
        /// </summary>
        public bool IsAvailable()
        {
            return Module1.energy_isavailable();
        }
        public void SetCollectHistory(bool enable)
        {
            Module1.energy_collecthistory(enable);
        }
    }
}
