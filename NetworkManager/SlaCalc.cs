using System.Collections.Generic;
using System.Linq;

namespace NetworkManager
{
    public static class SlaCalc
    {
        /// <summary>
        /// The average response time in ms.
        /// </summary>
        public static int CalculatePerformanceSla(List<int> times)
        {
            return (int)times.Average();
        }

        /// <summary>
        /// The share of checks lost, in percent, when up of total answered.
        /// </summary>
        public static float CalculateConnectSla(int up, int total)
        {
            return (total - up) * 100f / total;
        }
    }
}
