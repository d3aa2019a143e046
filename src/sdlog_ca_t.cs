using System;

namespace ValvaTec
{
    public struct sdlog_ca_t
    {
        public Byte ucType; // Cycle phase type (0 = inspiration, 1 = expiration)
        public UInt16 usCount; // Cycle counter
        public UInt32 uiTime; // Phase time [msec]
        public UInt32 uiPF; // Peak flow [l/min * 100]
        public UInt32 uiVC; // Tidal volume [l * 100]
        public UInt32 uiSpare1; // Spare 1
        public UInt32 uiSpare2; // Spare 2
    }
}
