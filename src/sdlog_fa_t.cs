using System;

namespace ValvaTec
{
    public struct sdlog_fa_t
    {
        /// <summary>
        /// 16-bit, so one entry counts at most 65535 activations.
        /// </summary>
        public UInt16 usCount; // # Flow activations counter
        public UInt32 uiTime; // Tot flow activations time
        public UInt32 uiSpare1; // Spare 1
        public UInt32 uiSpare2; // Spare 2
    }
}
