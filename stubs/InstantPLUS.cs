// Stand-in for the licence server's client library (InstantPLUS). There is no licence server here: every
// call is refused, so the monitor stops at its licence check.
namespace com.softwarekey.ClientLib.InstantPLUS
{
    public static class Ip2LibManaged
    {
        /// <summary>
        /// The licence server's answer to a licence check; 30946 would mean licensed.
        /// </summary>
        private const int Refused = 0;

        public static int CallInstantPLUS(int mode, string envelopeKey, string licenseFile)
        {
            return Refused;
        }
    }
}
