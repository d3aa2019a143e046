using System;

namespace ValvaTec
{
    public struct sdlog_params_ca_t
    {
        public UInt16 usMode; // Breath support mode code (0=SPONT, 1=SIMV, 2=SO-SIMV, 3=CPAP-PSV, 4=BILEVEL-PSV, 5=ASSIST-CONTROL)
        public UInt16 usPi; // Inspiratory pressure control value [mmH2O]
        public UInt16 usPe; // Expiratory pressure control value [mmH2O]
        public UInt16 usTi; // Inspiratory time control value  [sec]
        public UInt16 usTe; // Expiratory time control value [sec]
        /// <summary>
        /// Stored in tenths of a second, unlike usTi and usTe: 15 means 1.5 s.
        /// </summary>
        public UInt16 usTp; // Plateau time value under pressure control [sec * 10]
        /// <summary>
        /// Ramp and pulse store milliseconds times ten, so 25 means 2.5 ms.
        /// </summary>
        public UInt16 usRamp; // Pressure ramp time value [msec * 10]
        public UInt16 usPuls; // Pressure pulse time value [msec * 10]
        public UInt16 usF; // Max flow control value [l/min]
        public UInt16 usAmp; // Pressure amplification percentage applied by assist control [%]
        public UInt16 usMaxCycles; // Max cycles for forced support stop (0 = no forced stop)
        public UInt16 usCycleEndMode; // Condition code to put ventilator in PAUSE mode (0=no end, 1=after elapsed time, 2=after delivered cycles)
    }
}
