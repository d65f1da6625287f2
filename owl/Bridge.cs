/*
 * Keeps one static EnergyMonitor, created by the first init call, and exposes its status and
 * sensor readings as 1/0 codes and a text list; available and query return 0 or empty text until
 * init has run.
 */
using MireNex;

namespace owl
{
    public class Bridge
    {
        public static EnergyMonitor myOwl;
        public static bool hasOwl = false;

        public static int init2(string dummy)
        {
            return 5;
        }
        /// <summary>
        /// Returns 1 if Init succeeds and 0 otherwise; later calls reuse the same monitor and call
        /// Init on it again.
        /// </summary>
        public static int init(string dummy)
        {
            if (!hasOwl)
            {
                myOwl = new EnergyMonitor();
                hasOwl = true;
            }
            if (!myOwl.Init())
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        public int available()
        {
            if (hasOwl)
            {
                if (!myOwl.IsAvailable())
                {
                    return 0;
                }
                return 1;
            }
            else
            {
                return 0;
            }
        }

        public string query()
        {
            string result = "";
            if (hasOwl)
            {
                Sensor[] sensors = myOwl.Query();
                int count = 0;
                foreach (Sensor s in sensors)
                {
                    if (s.valid)
                    {
                        result += ",";
                        result += string.Format("{0},{1}", s.addr, s.currentAmps);
                        count++;
                    }
                }
                // The count goes in front, so two valid sensors give "2,addr1,amps1,addr2,amps2",
                // and no valid sensors give "0".
                result = count.ToString() + result;
            }
            return result;
        }
    }
}
