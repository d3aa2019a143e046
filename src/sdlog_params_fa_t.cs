using System;

namespace ValvaTec
{
    public struct sdlog_params_fa_t
    {
        /// <summary>
        /// Stored in hundredths: 250 means 2.5 l/min, and the UInt16 caps it at 655.35 l/min.
        /// </summary>
        public UInt16 usFlow; // Flow control value [l/min * 100]
        public UInt16 usMins; // Logic timer setting in minutes
        public UInt16 usSecs; // Logic timer setting in seconds
    }
}
